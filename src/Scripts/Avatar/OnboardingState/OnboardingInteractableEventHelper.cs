/*
 * Drives onboarding by showing one configured group of clickable objects at a time and rewarding
 * the player when one is clicked. Awake hides every configured object, subscribes to its
 * Interacted event and indexes the groups by id. EnableInteractableGroup swaps the visible group
 * and stores the callback to run on clicks. OnObjectInteracted matches a click only against the
 * current group and passes it to HandleInteractableInteracted, which tops up the inventory, shows
 * feedback, calls the callback and can destroy the object.
 */
using DraroZo.Avatar.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar {
    public class OnboardingInteractableEventHelper : AvatarMonoBehaviour {
        private const float FLOATING_COLLECTION_INDICATOR_OFFSET = 2.5f;

        [System.Serializable]
        private class EventInteractable {
            public OnboardingInteractableObject Object;
            public ItemTuple[] TargetInventoryValues;
            public bool DestroyOnInteract;
        }

        [System.Serializable]
        private class EventInteractableGroup {
            [SerializeField]
            private string _name = null;
            public int Id;
            public int ClickGuideId;
            public EventInteractable[] Interactables;
        }

        #region Vars
        [SerializeField]
        private int _id = -1;

        [SerializeField]
        private EventInteractableGroup[] _interactableGroups = null;

        private EventInteractableGroup _currentInteractableGroup = null;
        private Dictionary<int, EventInteractableGroup> _interactableGroupLookup = null;

        private System.Action<OnboardingInteractableObject> _objectInteractCallback = null;
        #endregion

        #region Main Methods
        private void Awake() {
            _interactableGroupLookup = new Dictionary<int, EventInteractableGroup>();
            for(int i = 0; i < _interactableGroups.Length; ++i) {
                // hide interactables by default first
                for(int j = 0; j < _interactableGroups[i].Interactables.Length; ++j) {
                    _interactableGroups[i].Interactables[j].Object.SetGameObjectActive(false);

                    if(_interactableGroups[i].Interactables[j].Object != null) {
                        _interactableGroups[i].Interactables[j].Object.Interacted += OnObjectInteracted;
                    }
                }

                // For a duplicate id, the first group stays in the lookup. The later group's
                // objects are still hidden and subscribed, but that group can never be enabled.
                if(_interactableGroupLookup.ContainsKey(_interactableGroups[i].Id)) {
                    Debug.LogErrorFormat("Attempting to register an onboarding event interactable group with duplicate id {0}. Skipping.", _interactableGroups[i].Id);
                } else {
                    _interactableGroupLookup[_interactableGroups[i].Id] = _interactableGroups[i];
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the number of non-null objects shown. It returns 0 and logs an error when the id
        /// is unknown or is already the current group, and in that case the previous group stays
        /// active with its callback.
        /// </summary>
        public int EnableInteractableGroup(int id, System.Action<OnboardingInteractableObject> interactCallback) {
            EventInteractableGroup group;
            if(_interactableGroupLookup.TryGetValue(id, out group) && group != _currentInteractableGroup) {
                SetInteractableGroupObjectsActive(_currentInteractableGroup, false);
                _currentInteractableGroup = group;
                _objectInteractCallback = interactCallback;

                // A negative ClickGuideId means the group has no click guide.
                if(group.ClickGuideId >= 0 && _onboardingManager != null && _onboardingManager.ClickGuideController != null) {
                    _onboardingManager.ClickGuideController.BeginClickGuideSet(group.ClickGuideId);
                }

                return SetInteractableGroupObjectsActive(_currentInteractableGroup, true);
            } else {
                Debug.LogErrorFormat("Could not enable interactable group with id {0}.", id);
            }

            return 0;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// A null group, which is the case before any group is enabled, returns 0.
        /// </summary>
        private int SetInteractableGroupObjectsActive(EventInteractableGroup group, bool active) {
            if(group != null) {
                int num = 0;
                for(int i = 0; i < group.Interactables.Length; ++i) {
                    group.Interactables[i].Object.SetGameObjectActive(active);

                    if(group.Interactables[i].Object != null) {
                        ++num;
                    }
                }

                return num;
            }

            return 0;
        }

        private void HandleInteractableInteracted(EventInteractable interactable) {
            if(interactable == null || interactable.Object == null || _playerDataService == null) {
                return;
            }

            // Each entry adds only the shortfall: a target of 5 with 3 held adds 2, and with 7
            // held it adds 0 because Mathf.Max clamps the result at zero.
            for(int i = 0; i < interactable.TargetInventoryValues.Length; ++i) {
                ItemTuple delta = new ItemTuple() {
                    Id = interactable.TargetInventoryValues[i].Id,
                    Value = Mathf.Max(0, interactable.TargetInventoryValues[i].Value - _playerDataService.GetItemCount(interactable.TargetInventoryValues[i].Id))
                };

                if(_floatingUIManager != null) {
                    // Indicators stack upward by 2.5 units per entry so they don't overlap, and
                    // the sound plays once for each entry.
                    _floatingUIManager.SpawnItemCollectionIndicator(interactable.Object.transform.position + Vector3.up * i * FLOATING_COLLECTION_INDICATOR_OFFSET, delta);
                }
                if(_soundEffectController != null) {
                    _soundEffectController.PlaySoundEffect(SoundEffectIdentifier.ITEM_COLLECTION, transform);
                }
                _playerDataService.AddItem(delta.Id, delta.Value, true);
            }

            // The callback runs before the destroy step, so it still receives a live object.
            if(_objectInteractCallback != null) {
                _objectInteractCallback(interactable.Object);
            }

            if(interactable.DestroyOnInteract) {
                Destroy(interactable.Object.gameObject);
            }
        }
        #endregion

        #region Callbacks
        private void OnObjectInteracted(OnboardingInteractableObject interactable) {
            // Clicks on objects outside the current group are ignored, so only the enabled group
            // can grant items.
            if(_currentInteractableGroup != null) {
                for(int i = 0; i < _currentInteractableGroup.Interactables.Length; ++i) {
                    if(_currentInteractableGroup.Interactables[i].Object == interactable) {
                        HandleInteractableInteracted(_currentInteractableGroup.Interactables[i]);
                    }
                }
            }
        }
        #endregion
    }
}
