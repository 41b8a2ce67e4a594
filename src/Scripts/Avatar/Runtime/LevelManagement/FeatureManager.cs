/*
 * Maps features to the player level that unlocks them, using the level config once it becomes
 * available, and notifies registered progression-controlled objects as levels are gained. Init
 * must succeed first: it creates the registration list, subscribes to level updates and starts a
 * coroutine that polls every 0.1 seconds until the config is available, then calls Setup. Until
 * Setup has run, IsFeatureUnlocked returns false and GetRequiredLevel returns 0. Each level update
 * raises FeatureUnlocked once for every feature of every level from just above the last known
 * level up to the new one.
 */
using System.Collections;
using System.Collections.Generic;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using UnityEngine;

namespace DraroZo.Avatar {
    public class FeatureManager : AvatarMonoBehaviour {
        private delegate void FeatureUnlockHandler(FeatureUnlockIdentifier unlockedFeature);

        private event FeatureUnlockHandler FeatureUnlocked;

        private Dictionary<int, List<FeatureUnlockIdentifier>> _featuresPerLevelLookup = null;
        private Dictionary<FeatureUnlockIdentifier, int> _featureLevelRequirementLookup = null;

        private List<IProgressionControlled> _registeredObjects = null;

        /// <summary>
        /// Highest level already announced. HandleResetData sets it back to 1, so the features of
        /// level 2 and above are announced again as the player regains those levels.
        /// </summary>
        private int _lastKnownPlayerLevel = 0;

        public void Init() {
            if (_config == null || _playerDataService == null) {
                Debug.LogErrorFormat("FeatureManager -- Failed to initialize. Config null? {0}, PDS null? {1}",
                    _config == null, _playerDataService == null);
                return;
            }

            _registeredObjects = new List<IProgressionControlled>();
            PlayerDataService.PlayerLevelUpdated += OnPlayerLevelUpdated;
            StartCoroutine(InitializationRoutine());
        }

        private void OnDestroy() {
            PlayerDataService.PlayerLevelUpdated -= OnPlayerLevelUpdated;
        }

        public void HandleResetData() {
            _lastKnownPlayerLevel = 1;
        }

        public void Register(IProgressionControlled controlledObj) {
            // Duplicate registrations are ignored, so each object's handler is attached only once.
            if (_registeredObjects.Contains(controlledObj)) {
                return;
            }

            _registeredObjects.Add(controlledObj);
            FeatureUnlocked += controlledObj.OnFeatureUnlocked;
        }

        public void Unregister(IProgressionControlled controlledObj) {
            if (!_registeredObjects.Contains(controlledObj)) {
                return;
            }

            _registeredObjects.Remove(controlledObj);
            FeatureUnlocked -= controlledObj.OnFeatureUnlocked;
        }

        public bool IsFeatureUnlocked(FeatureUnlockIdentifier featureId, int playerLevel) {
            if (_featureLevelRequirementLookup == null) {
                if (GameConfig.DebugAllFlag) {
                    Debug.LogError(
                        "FeatureManager -- Attempted to check for Feature Unlock before Setup had been called");
                }

                return false;
            }

            // A feature missing from the config has no requirement and counts as unlocked at any
            // level.
            if (_featureLevelRequirementLookup.ContainsKey(featureId)) {
                return playerLevel >= _featureLevelRequirementLookup[featureId];
            }

            return true;
        }

        public int GetRequiredLevel(FeatureUnlockIdentifier featureId) {
            if (_featureLevelRequirementLookup == null) {
                if (GameConfig.DebugAllFlag) {
                    Debug.LogError(
                        "FeatureManager -- Attempted to fetch Required Level information before Setup had been called");
                }

                return 0;
            }

            int ret = 0;
            // An unknown feature leaves ret at 0, the same value returned before Setup.
            _featureLevelRequirementLookup.TryGetValue(featureId, out ret);
            return ret;
        }

        private void Setup() {
            if (_featuresPerLevelLookup == null) {
                _featuresPerLevelLookup = new Dictionary<int, List<FeatureUnlockIdentifier>>();
            }

            if (_featureLevelRequirementLookup == null) {
                _featureLevelRequirementLookup = new Dictionary<FeatureUnlockIdentifier, int>();
            }

            _featuresPerLevelLookup.Clear();
            _featureLevelRequirementLookup.Clear();
            _lastKnownPlayerLevel = _playerDataService.PlayerLevel;

            List<PlayerLevelConfigData> levels = _config.GetAllPlayerLevels();
            foreach (var level in levels) {
                List<UnlockTuple> unlocks;
                if (!level.GetUnlockEntriesOfCategory(UnlockCategoryIdentifier.FEATURE, out unlocks, false)) {
                    continue;
                }

                List<FeatureUnlockIdentifier> features = new List<FeatureUnlockIdentifier>();
                for (int i = 0, size = unlocks.Count; i < size; i++) {
                    UnlockTuple unlockData = unlocks[i];
                    // If several levels list the same feature, the last level read sets the
                    // requirement, while each of those levels still lists the feature in its own
                    // per-level entry.
                    _featureLevelRequirementLookup[(FeatureUnlockIdentifier) unlockData.UnlockId] = level.Level;

                    if (!features.Contains((FeatureUnlockIdentifier) unlockData.UnlockId)) {
                        features.Add((FeatureUnlockIdentifier) unlockData.UnlockId);
                    }
                }

                _featuresPerLevelLookup[level.Level] = features;
            }
        }

        private void OnPlayerLevelUpdated(PlayerProfile profile) {
            // A jump from level 3 to 5 announces the features of levels 4 and 5. An equal level
            // announces nothing, and a lower level is ignored without lowering the stored level.
            if (profile.PlayerLevel >= _lastKnownPlayerLevel) {
                int prevPlayerLevel = _lastKnownPlayerLevel + 1;
                _lastKnownPlayerLevel = profile.PlayerLevel;
                for (; prevPlayerLevel <= _lastKnownPlayerLevel; prevPlayerLevel++) {
                    if (_featuresPerLevelLookup.ContainsKey(prevPlayerLevel)) {
                        List<FeatureUnlockIdentifier> featureIds = _featuresPerLevelLookup[prevPlayerLevel];
                        for (int i = featureIds.Count, j = 0; j < i; j++) {
                            if (FeatureUnlocked != null) {
                                FeatureUnlocked(featureIds[j]);
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator InitializationRoutine() {
            WaitForSeconds wfs = new WaitForSeconds(0.1f);
            while (_config == null || !_config.ConfigAvailable) {
                yield return wfs;
            }

            Setup();
        }
    }
}
