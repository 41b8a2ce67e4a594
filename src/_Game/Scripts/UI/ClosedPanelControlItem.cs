/*
 * Sets up the handle shown for a panel while it is closed. Setup clears any earlier button
 * actions, then binds the given callback and label. When an onboarding clickable object is
 * attached and the panel id has an entry in a fixed table, it also registers that object under the
 * matching onboarding id.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// This componenets handles the control handle of a panel while it's closed
    /// Touching it triggers the panel to open
    /// </summary>
    public class ClosedPanelControlItem : AvatarMonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private OnboardingClickableObject _clickableObject;

        /// <summary>
        /// Maps closed-panel ids to the onboarding ids used when registering _clickableObject; ids
        /// without an entry are not registered.
        /// </summary>
        private static readonly Dictionary<ClosedPanelControlIdentifier, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<ClosedPanelControlIdentifier, OnboardingClickableObjectIdentifier>
        {
            { ClosedPanelControlIdentifier.INFO, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_INFO },
            { ClosedPanelControlIdentifier.CHAT, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_CHAT },
            { ClosedPanelControlIdentifier.ITEM_COLLECT, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_ITEM_COLLECT },
            { ClosedPanelControlIdentifier.BUILDING_UPGRADE_TAB, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_UPGRADE_TAB },
            { ClosedPanelControlIdentifier.BUILDING_PRODUCTION_TAB, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_PRODUCTION_TAB },
            { ClosedPanelControlIdentifier.BUILDING_INFO_TAB, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_INFO_TAB },
            { ClosedPanelControlIdentifier.BUILDING_CUSTOMIZE, OnboardingClickableObjectIdentifier.UI_PANEL_CONTROL_CUSTOMIZE },
        };

        /// <summary>
        /// Returns false for a null callback, after the old actions have already been removed. The
        /// button is then left with no action, and its label and registration stay unchanged. Can
        /// be called again to rebind.
        /// </summary>
        public bool Setup(ClosedPanelControlIdentifier id, string name, Action callback)
        {
            UIUtils.RemoveAllActions(_button);
            if (callback == null) return false;

            UIUtils.AddAction(_button, callback);
            UIUtils.SetText(_label, name);

            if (_clickableObject != null && CLICKABLE_OBJECT_LOOKUP.TryGetValue(id, out var clickableObjectId))
            {
                _clickableObject.RegisterObject(clickableObjectId);
            }

            return true;
        }
    }
}
