/*
 * Makes an NPC appear as another player. It registers only the behaviours configured for the
 * current level instance type. When targeted, it opens the social interaction popup with a synced
 * player profile. It also shows or hides a typing indicator from a synced flag. The profile and
 * the indicator state reach clients through SyncVars, and the indicator hook updates the UI when
 * the flag changes.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Networking;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class FakePlayerNPC : NPC
    {
        [Header("Per-Instance Behaviours")]
        [SerializeField]
        private FakePlayerInstanceBehaviour[] _instanceBehaviours;

        [Header("Fake Player Chat")]
        [SerializeField]
        private RectTransform _typingIndicatorGroup;

        [SerializeField]
        [Header("Chat UI Parameters")]
        private float _responseCooldown = 7f;

        [SerializeField] private float _responseReactionTime = 0.4f;
        [SerializeField] private float _chatResponseTypingDelay = 2f;
        [SerializeField] private float _chatResponseAfterSendDelay = 0.4f;
        
        [SyncVar(hook = "OnTypingIndicatorVisibilityUpdated")]
        private bool _typingIndicatorVisible;

        [SyncVar]
        private SyncedPlayerProfile _fakePlayerProfile;

        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(FakePlayerNPC));

        protected override void SetupBehaviours()
        {
            // The lookup may already exist, so entries are added to it rather than replacing it.
            if (_behaviourLookup == null)
            {
                _behaviourLookup = new Dictionary<NPCBehaviourIdentifier, NPCBehaviour>();
            }

            for (int i = 0; i < _instanceBehaviours.Length; i++)
            {
                var instanceBehaviour = _instanceBehaviours[i];
                // Entries for other instance types are ignored, so each level instance only gets
                // its own behaviours.
                if (_levelInstanceService.CurrentInstanceType != instanceBehaviour.Instance) continue;

                // The first entry with a given ID wins; later duplicates are logged and dropped.
                if (_behaviourLookup.ContainsKey(instanceBehaviour.Id))
                {
                    _logger.ErrorFormat("Attempted to add behaviour with duplicate ID {0} on index {1}. Skipping.",
                        instanceBehaviour.Id, i);
                    continue;
                }

                _behaviourLookup[instanceBehaviour.Id] = instanceBehaviour.Behaviour;
            }
        }

        protected override void HandleTargetInteract()
        {
            base.HandleTargetInteract();

            if (_panelManager == null) return;
            if (_playerRelationshipService == null)
            {
                Debug.LogError("Unable to Show SocialInteractionPopup, no access to PlayerRelationshipService");
                return;
            }
            // Popup arguments are positional: the name and then the tag as strings, the level as
            // an int, and whether the local player follows this tag as an object.
            PopupArgs popupArgs = new PopupArgs();
            popupArgs.StringArgs.Add(_fakePlayerProfile.Name);
            popupArgs.StringArgs.Add(_fakePlayerProfile.LanroraTag);
            popupArgs.IntArgs.Add(_fakePlayerProfile.PlayerLevel);
            popupArgs.ObjectArgs.Add(_playerRelationshipService.IsFollowingPlayer(_fakePlayerProfile.LanroraTag));

            _panelManager.ShowDefaultPanel(true, true);
            _panelManager.ShowPopup(PopupIdentifier.SOCIAL_INTERACTION, null, popupArgs);
        }

        private void OnTypingIndicatorVisibilityUpdated(bool visible)
        {
            // With a SyncVar hook the field is not assigned automatically, so the hook stores the
            // value before showing or hiding the indicator.
            _typingIndicatorVisible = visible;
            GameObjectUtils.SetGameObjectActive(_typingIndicatorGroup, visible);
        }

        /// <summary>
        /// One inspector row: the behaviour to register under Id when the current instance type
        /// matches Instance.
        /// </summary>
        [System.Serializable]
        private class FakePlayerInstanceBehaviour
        {
            public InstanceType Instance;
            public NPCBehaviourIdentifier Id;
            public NPCBehaviour Behaviour;
        }
    }
}
