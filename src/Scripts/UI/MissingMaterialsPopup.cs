/*
 * Sets up a popup listing missing materials, with a gem price and a purchase button that runs the
 * caller's callbacks. Setup validates the args, binds the button, then fills a pool of row
 * instances kept across openings: rows are reused by index, extra ones are instantiated, and any
 * left over are hidden.
 */
using System;
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class MissingMaterialsPopup : BaseBuildingPopup
    {
        #region Private Member Variables

        private static LanroraLogger _logger = new LanroraLogger(typeof(MissingMaterialsPopup));
        [SerializeField]
        private Button _purchaseMaterialsButton;
        [SerializeField]
        private TextMeshProUGUI _gemAmountLabel;
        [SerializeField]
        private IconWithText _missingMaterialItemPrefab;
        [SerializeField]
        private Transform _missingMaterialItemParent;
        /// <summary>
        /// Rows created so far; reused on later Setup calls and never destroyed here.
        /// </summary>
        private List<IconWithText> _cachedMissingMaterialItems;
        [SerializeField]
        private string _missingItemAmountFormat = "x{0}";

        #endregion


        #region Private Functions

        protected override bool Setup(PopupArgs args)
        {
            // This runs before validation, so a rejected setup leaves the button with no action.
            _purchaseMaterialsButton.RemoveAllActions();

            // IntArgs[0] is the gem cost and IntArgs[i + 1] the amount for StringArgs[i], so
            // IntArgs must be exactly one longer: IntArgs {40, 3, 5} with two strings shows 40
            // gems and rows x3 and x5.
            if(args.IntArgs.Count == 0 || args.IntArgs.Count != args.StringArgs.Count + 1 || args.CallbackArgs.Count == 0)
            {
                _logger.Error("Invalid Popup args");
                return false;
            }

            if(_missingMaterialItemPrefab == null || _missingMaterialItemParent == null)
            {
                _logger.Error("Missing References for Setup");
                return false;
            }

            _gemAmountLabel.SetText(args.IntArgs[0].ToString());

            // The closure keeps this call's args, so the button invokes the callbacks from the
            // latest Setup, in order, skipping nulls.
            _purchaseMaterialsButton.AddAction(() =>
            {
                for(int i = 0; i < args.CallbackArgs.Count; i++)
                {
                    if(args.CallbackArgs[i] != null)
                    {
                        args.CallbackArgs[i].Invoke();
                    }
                }
            });

            if(_cachedMissingMaterialItems == null)
            {
                _cachedMissingMaterialItems = new List<IconWithText>();
            }

            // Counts the rows filled so far; it advances only when an instance exists, so it also
            // marks where the hiding loop starts.
            int cachedMissingItemStartIndex = 0;
            for(int i = 0; i < args.StringArgs.Count; i++)
            {
                IconWithText instance;
                if(cachedMissingItemStartIndex < _cachedMissingMaterialItems.Count)
                {
                    instance = _cachedMissingMaterialItems[cachedMissingItemStartIndex];
                }
                else
                {
                    instance = Instantiate(_missingMaterialItemPrefab);
                    if(instance != null)
                    {
                        instance.SetParent(_missingMaterialItemParent, false);
                        _cachedMissingMaterialItems.Add(instance);
                    }
                }

                if(instance != null)
                {
                    instance.SetGameObjectActive(true);
                    instance.SetTextAndIcon(args.StringArgs[i], string.Format(_missingItemAmountFormat, args.IntArgs[i + 1]));
                    cachedMissingItemStartIndex++;
                }
            }

            for(; cachedMissingItemStartIndex < _cachedMissingMaterialItems.Count; cachedMissingItemStartIndex++)
            {
                GameObjectUtils.SetGameObjectActive(_cachedMissingMaterialItems[cachedMissingItemStartIndex], false);
            }

            // Hides the whole list area when there are no material entries.
            GameObjectUtils.SetGameObjectActive(_missingMaterialItemParent, (args.StringArgs.Count > 0));

            return true;
        }

        #endregion
    }
}
