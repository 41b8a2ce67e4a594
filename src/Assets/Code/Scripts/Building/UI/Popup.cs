/*
 * Defines three popups. Popup is filled directly from a PopupDataTuple: it sets the texts and
 * icon, rebinds both buttons so each runs its callback and then deactivates the popup, and finally
 * shows itself. DiscardQuestPopup and QuestInfoPopup receive PopupArgs through ParseArgs; on
 * invalid input they log an error and ask the panel manager to close them. QuestInfoPopup builds
 * one row per item, building and level triple, reusing row instances kept from earlier calls and
 * hiding any left over.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class Popup : AvatarMonoBehaviour
    {
        [SerializeField]
        TMPro.TextMeshProUGUI _headerLabel;
        [SerializeField]
        TMPro.TextMeshProUGUI _infoLabel;

        [SerializeField]
        GameObject _iconGroup;
        [SerializeField]
        Image _icon;

        [SerializeField]
        Button _confirmButton;
        [SerializeField]
        TMPro.TextMeshProUGUI _confirmButtonLabel;
        [SerializeField]
        Button _cancelButton;
        [SerializeField]
        TMPro.TextMeshProUGUI _cancelButtonLabel;

        public void Setup(PopupDataTuple data)
        {
            UIUtils.SetText(_headerLabel, data.PopupHeader);
            UIUtils.SetText(_infoLabel, data.PopupInfo);

            UIUtils.SetSprite(_icon, data.PopupIconPath);
            // The icon group is shown only when a path is given, so a null or empty path hides it.
            GameObjectUtils.SetGameObjectActive(_iconGroup, !string.IsNullOrEmpty(data.PopupIconPath));

            // Listeners are cleared first because Setup can run again on the same popup; without
            // this, one click would also run the callbacks of earlier setups.
            UIUtils.RemoveAllActions(_cancelButton);
            UIUtils.RemoveAllActions(_confirmButton);

            UIUtils.AddAction(_cancelButton, () => { HandleCallback(data.CancelCallback); });
            UIUtils.AddAction(_confirmButton, () => { HandleCallback(data.ConfirmCallback); });

            UIUtils.SetText(_cancelButtonLabel, data.CancelText);
            UIUtils.SetText(_confirmButtonLabel, data.ConfirmText);

            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs the callback if one is given and then hides the popup, so both buttons close it
        /// whether or not a callback was supplied.
        /// </summary>
        void HandleCallback(System.Action callback)
        {
            if(callback != null)
            {
                callback();
            }

            this.gameObject.SetActive(false);
        }
    }

    public class DiscardQuestPopup : BasePopup
    {
        static readonly LanroraLogger _logger = new LanroraLogger(typeof(DiscardQuestPopup));

        [SerializeField]
        Button _confirmDiscardButton;
        [SerializeField]
        Button _cancelDiscardButton;

        protected override void ParseArgs(PopupArgs args)
        {
            // Remove old actions
            UIUtils.RemoveAllActions(_confirmDiscardButton);
            UIUtils.RemoveAllActions(_cancelDiscardButton);

            // Old listeners are removed before the argument check, so on invalid args both buttons
            // are left with no actions.
            base.ParseArgs(args);

            if (args == null || args.CallbackArgs.Count == 0)
            {
                _logger.Error("Invalid Args");

                if(_panelManager != null)
                {
                    _panelManager.ClosePopup(PopupIdentifier.DISCARD_QUEST);
                }

                return;
            }

            // Apply new actions
            UIUtils.AddAction(_confirmDiscardButton, args.CallbackArgs[0]);
            // Cancel only closes this popup; the confirm action is the first callback argument,
            // bound just above.
            UIUtils.AddAction(_cancelDiscardButton, () => {
                if (_panelManager != null)
                {
                    _panelManager.ClosePopup(PopupIdentifier.DISCARD_QUEST);
                }
            });
        }
    }

    public class QuestInfoPopup : BasePopup
    {
        static readonly LanroraLogger _logger = new LanroraLogger(typeof(QuestInfoPopup));

        [SerializeField]
        QuestItemInfoItem _questItemInfoItemPrefab;
        [SerializeField]
        Transform _questItemInfoItemParent;

        List<QuestItemInfoItem> _cachedQuestItemInfoItems;

        protected override void ParseArgs(PopupArgs args)
        {
            base.ParseArgs(args);

            // At least one level and two objects are required here; the stricter per-type count
            // check follows once the objects are sorted.
            if(args == null || args.IntArgs.Count == 0 || args.ObjectArgs.Count < 2)
            {
                _logger.Error("Invalid Popup args");
                if(_panelManager != null)
                {
                    _panelManager.ClosePopup(PopupIdentifier.QUEST_INFO);
                }

                return;
            }

            if (_questItemInfoItemPrefab == null || _questItemInfoItemParent == null)
            {
                _logger.Error("Missing references for ParseArgs");
                if (_panelManager != null)
                {
                    _panelManager.ClosePopup(PopupIdentifier.QUEST_INFO);
                }

                return;
            }

            if (_cachedQuestItemInfoItems == null)
            {
                _cachedQuestItemInfoItems = new List<QuestItemInfoItem>();
            }

            List<BuildingConfigData> availableBuildings = new List<BuildingConfigData>();
            List<ItemConfigData> availableItems = new List<ItemConfigData>();

            // Objects are split by type and keep their order, so the i-th item, i-th building and
            // i-th level form one row; an object of any other type is logged and skipped.
            foreach(object rewardObject in args.ObjectArgs)
            {
                if(rewardObject is BuildingConfigData)
                {
                    availableBuildings.Add(rewardObject as BuildingConfigData);
                }
                else if(rewardObject is ItemConfigData)
                {
                    availableItems.Add(rewardObject as ItemConfigData);
                }
                else
                {
                    _logger.Error("Object Args contained an invalid object type");
                }
            }

            int itemsCount = availableItems.Count;
            int buildingsCount = availableBuildings.Count;
            int levelsCount = args.IntArgs.Count;

            // All three lists must be non-empty and the same length. For example, objects
            // [building A, item X, building B, item Y] with levels [3, 5] give two rows, X/A at
            // level 3 and Y/B at level 5, while levels [3] alone fail here.
            if(itemsCount == 0 ||
                buildingsCount == 0 ||
                levelsCount == 0 ||
                itemsCount != buildingsCount ||
                itemsCount != levelsCount)
            {
                _logger.ErrorFormat("Invalid amount of Config Data available (Item Data available {0}, Building Data available {1}, Minimum Levels available {2})", itemsCount, buildingsCount, levelsCount);

                if(_panelManager != null)
                {
                    _panelManager.ClosePopup(PopupIdentifier.QUEST_INFO);
                }

                return;
            }

            QuestItemInfoItem currentItem;
            // itemsAmount counts only rows actually filled and indexes the cache apart from i, so
            // a failed Instantiate leaves no gap among the shown rows.
            int itemsAmount = 0;
            for(int i = 0; i < itemsCount; ++i)
            {
                // A cached row is reused when one exists beyond the rows filled so far; otherwise
                // a new one is instantiated, parented and added to the cache.
                if(itemsAmount < _cachedQuestItemInfoItems.Count)
                {
                    currentItem = _cachedQuestItemInfoItems[itemsAmount];
                }
                else
                {
                    currentItem = GameObject.Instantiate(_questItemInfoItemPrefab);
                    if(currentItem != null)
                    {
                        GameObjectUtils.SetParent(currentItem, _questItemInfoItemParent, false);
                        _cachedQuestItemInfoItems.Add(currentItem);
                    }
                }

                if(currentItem != null)
                {
                    GameObjectUtils.SetGameObjectActive(currentItem, true);
                    currentItem.Setup(availableItems[i].Name, availableItems[i].IconPath, availableBuildings[i].Name, availableBuildings[i].IconPath, args.IntArgs[i]);
                    ++itemsAmount;
                }
            }

            // Rows cached from an earlier, longer list are hidden; with 5 cached rows and 2
            // filled, rows 2 to 4 become inactive.
            for (; itemsAmount < _cachedQuestItemInfoItems.Count; ++itemsAmount)
            {
                GameObjectUtils.SetGameObjectActive(_cachedQuestItemInfoItems[itemsAmount], false);
            }
        }
    }
}
