/*
 * Spawns minions at the configured points, in array order, until the player's current experience
 * plus the experience those minions award reaches a target, and returns how many were spawned.
 */
using UnityEngine;

namespace DraroZo.Avatar {
    public class OnboardingSaveNpcHelper : AvatarMonoBehaviour {
        [System.Serializable]
        private struct NPCSpawnData {
            public Transform Origin;
            public int Id;
        }

        #region Vars
        [SerializeField]
        private NPCSpawnData[] _enemySpawns = null;

        /// <summary>
        /// Spawning stops once the experience total reaches this; if the player already has this
        /// much, nothing spawns.
        /// </summary>
        [SerializeField]
        private int _playerExperienceTarget = 0;
        #endregion

        #region Main Methods
        public int SpawnMinions() {
            // Without config or player data nothing is spawned and the count is 0.
            if(_config == null || _playerDataService == null) {
                return 0;
            }

            int exp = _playerDataService.CurrentExperience;
            MinionConfigData data;
            int spawns = 0;
            for(int i = 0; i < _enemySpawns.Length; ++i) {
                // Checked before each spawn, so the last minion may overshoot: at 80 experience
                // with target 100, a minion worth 50 still spawns, giving 130.
                if(exp >= _playerExperienceTarget) {
                    break;
                }

                if(_enemySpawns[i].Origin == null) {
                    continue;
                }

                data = _config.GetMinionData(_enemySpawns[i].Id);

                // Entries with no origin or unknown minion data are skipped without counting
                // toward the total.
                if(data == null) {
                    continue;
                }

                exp += _config.GetExperienceSource(data.ExperienceSourceId).ExperienceAmount;
                _levelInstanceService.AddMinion(_enemySpawns[i].Id, _enemySpawns[i].Origin.position);

                ++spawns;
            }

            return spawns;
        }
        #endregion
    }
}
