/*
 * Runs a wave-based battle. StartBattle resets the player's HP, the kill count and the loot, locks
 * the panel fullscreen and requests the first wave. Enemies are requested from the level instance
 * service, and each requested identifier stays pending until a matching minion arrives through
 * MinionAdded and joins the enemy lookup. Enemies leave through RemoveNPC, either directly or
 * through MinionDied. Once no enemy is present or pending, the next wave is requested. EndBattle,
 * which is called directly or set as the death callback, teleports a defeated player, grants loot
 * on a win, clears the enemies, shows the results and records an event.
 */
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using System.Collections.Generic;
using UnityEngine;


namespace DraroZo.Avatar {
    public class BattleManager : AvatarMonoBehaviour {
        /// <summary>
        /// Exit points; on defeat, the player is moved to whichever one is nearest.
        /// </summary>
        [SerializeField]
        private Transform[] _playerTeleports;

        /// <summary>
        /// Spawn positions, indexed by each wave entry's SpawnPoint value.
        /// </summary>
        [SerializeField]
        private Transform[] _spawnPoints;

        /// <summary>
        /// Inspector fallback value. Start overwrites it when the common area battle config
        /// supplies an initial health.
        /// </summary>
        [SerializeField]
        private int _playerMaxHP = 3;

        [SerializeField]
        private float _battleInfoTickerDuration = 3.0f;

        [SerializeField]
        private string _battleStartTextFormat = "Battle started!\nENEMY WAVE: {0}";

        [SerializeField]
        private string _battleNewWaveTextFormat = "ENEMY WAVE: {0}";

        [SerializeField]
        private string _battleWonTextFormat = "BATTLE WON!";

        [SerializeField]
        private string _battleLostTextFormat = "BATTLE LOST!";

        /// <summary>
        /// Seconds since StartBattle. It advances only while battle mode is on, so after EndBattle
        /// it holds the final duration.
        /// </summary>
        private float _battleTimer = 0.0f;
        private bool _battleModeEnabled = false;

        /// <summary>
        /// Loot picked up during the current battle. It is granted to the player only on a win and
        /// is cleared near the end of EndBattle.
        /// </summary>
        private List<ItemTuple> _collectedItems = null;

        private int _enemyWave = 0;
        private int _killCount = 0;

        /// <summary>
        /// Enemies that have arrived, keyed by character identifier. It is created by the first
        /// AddEnemy, so it stays null until a wave has been generated.
        /// </summary>
        private Dictionary<CharacterIdentifier, NPC> _enemyLookup = null;

        // Enemies that a wave asked the server for and that have not arrived yet
        private HashSet<CharacterIdentifier> _requestedEnemies = new HashSet<CharacterIdentifier>();

        private IPlayer _player;
        private HealthController _playerHealthController = null;

        public float BattleTimer {
            get { return _battleTimer; }
        }

        public BattleStatsTuple BattleStats {
            get {
                // Victory is read from the current HP, so it is false whenever there is no health
                // controller.
                bool victory = false;
                if (_playerHealthController != null) {
                    victory = _playerHealthController.HP > 0 ? true : false;
                }

                BattleStatsTuple data = new BattleStatsTuple() {
                    Victory = victory,
                    TotalTime = _battleTimer,
                    KillCount = _killCount,
                    Loot = _collectedItems
                };

                return data;
            }
        }

        public bool BattleModeEnabled { get { return _battleModeEnabled; } }

        private void Start() {
            // Picks up the spawned player and health controller if they already exist;
            // PlayerChanged keeps them current afterwards.
            if (_playerSpawner != null) {
                if (_playerSpawner.Player != null) {
                    _player = _playerSpawner.Player;
                    if (_player.HealthController != null) {
                        _playerHealthController = _player.HealthController;
                    }
                }
            }

            if (_config.CommonAreaConfig != null && _config.CommonAreaConfig.PlayerBattleConfig != null) {
                _playerMaxHP = _config.CommonAreaConfig.PlayerBattleConfig.InitialHealth;
            } else {
                Debug.LogWarning("Battle health not found from config - fallback");
            }

            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            BaseMinion.MinionAdded += OnMinionAdded;
            BaseMinion.MinionDied += OnMinionDied;
        }

        private void OnDestroy() {
            BaseMinion.MinionAdded -= OnMinionAdded;
            BaseMinion.MinionDied -= OnMinionDied;
        }

        private void Update() {
            if (_battleModeEnabled) {
                _battleTimer += Time.deltaTime;
            }
        }

        public void StartBattle() {
            // Does nothing while a battle is running. Otherwise it resets the timer and HP and
            // points the health controller's death callback at EndBattle.
            if (!_battleModeEnabled) {
                _battleModeEnabled = true;
                _battleTimer = 0.0f;

                if (_playerHealthController != null) {
                    _playerHealthController.HP = _playerMaxHP;
                    _playerHealthController.DeathCallback = EndBattle;
                }

                _enemyWave = 0;
                _killCount = 0;
                _requestedEnemies.Clear();

                _collectedItems = new List<ItemTuple>();

                if (_panelManager != null) {
                    _panelManager.PanelFullscreenHandler.SetFullscreen(true);
                    _panelManager.PanelFullscreenHandler.FullscreenLocked = true;
                }

                if (_panelManager != null && _panelManager.BattleOverlayHandler != null) {
                    // The start message always shows wave 1, which is _enemyWave 0 plus one.
                    // GenerateWave then shows its own wave message with the same duration.
                    _panelManager.BattleOverlayHandler.DisplayMessage(string.Format(_battleStartTextFormat, 1), _battleInfoTickerDuration);
                }

                GenerateWave(_enemyWave);
            }
        }

        public void EndBattle() {
            // Does nothing unless a battle is running, so a second end request, from a direct call
            // or from the death callback, is ignored.
            if (_battleModeEnabled) {
                _battleModeEnabled = false;

                if (_panelManager != null && _panelManager.BattleOverlayHandler != null) {
                    _panelManager.BattleOverlayHandler.Hide();
                }

                // HP at or below zero counts as a loss. Without a health controller the battle is
                // treated as won and the loot is granted.
                if (_playerHealthController != null && _playerHealthController.HP <= 0) {
                    if (_playerTeleports != null && _playerTeleports.Length > 0 && _player != null) {
                        // Picks the teleport with the smallest squared distance. With squared
                        // distances 25, 9 and 16, index 1 is chosen. Squared distances keep the
                        // same order as real distances without needing a square root.
                        int closestGate = 0;
                        float compareDist = (_player.transform.position - _playerTeleports[0].position).sqrMagnitude;
                        for (int i = 0; i < _playerTeleports.Length; i++) {
                            float gateDist = (_player.transform.position - _playerTeleports[i].position).sqrMagnitude;
                            if (gateDist < compareDist) {
                                compareDist = gateDist;
                                closestGate = i;
                            }
                        }

                        _player.TeleportTo(_playerTeleports[closestGate].position);
                    }

                    if (_panelManager != null && _panelManager.BattleOverlayHandler != null) {
                        _panelManager.BattleOverlayHandler.DisplayMessage(_battleLostTextFormat, _battleInfoTickerDuration);
                    }
                } else {
                    if (_collectedItems != null && _collectedItems.Count > 0 && _playerDataService != null) {
                        for (int i = 0; i < _collectedItems.Count; i++) {
                            _playerDataService.AddItem(_collectedItems[i].ItemId, _collectedItems[i].Value, true);
                        }
                    }

                    if (_panelManager != null && _panelManager.BattleOverlayHandler != null) {
                        _panelManager.BattleOverlayHandler.DisplayMessage(_battleWonTextFormat, _battleInfoTickerDuration);
                    }
                }

                if (_enemyLookup != null) {
                    // Keys are copied first because RemoveNPC removes from _enemyLookup. Battle
                    // mode is already off, so these removals add no kills and CheckWave starts no
                    // new wave.
                    List<CharacterIdentifier> enemyIdList = new List<CharacterIdentifier>();
                    foreach (var entry in _enemyLookup.Keys) {
                        enemyIdList.Add(entry);
                    }

                    foreach (var entry in enemyIdList) {
                        RemoveNPC(entry);
                    }
                }

                if (_playerHealthController != null) {
                    _playerHealthController.HideHealth();
                }

                var stats = BattleStats;
                // Reports one loot type to the event: the type of the first item and the summed
                // Value of all items of that type. For loot (A,5), (B,2), (A,3), the result is
                // type A with count 8.
                int durableLootType = 0;
                int durableLootCount = 0;

                if (stats.Loot != null && stats.Loot.Count > 0) {
                    durableLootType = stats.Loot[0].Id;
                    for (int i = 0; i < stats.Loot.Count; i++) {
                        if (stats.Loot[i].Id == durableLootType) {
                            durableLootCount += stats.Loot[i].Value;
                        }
                    }
                }

                if (_panelManager != null) {
                    // Fullscreen is unlocked but not switched off, and the results panel is then
                    // set up with the final stats.
                    _panelManager.PanelFullscreenHandler.FullscreenLocked = false;

                    BattleResultsPanel panel = _panelManager.ShowPanel(PanelViewIdentifier.BATTLE_SCORE) as BattleResultsPanel;
                    if (panel != null) {
                        panel.Setup(stats);
                    }
                }

                if (_collectedItems != null) {
                    _collectedItems.Clear();
                }

                // Event record after battle 
                if( _events == null ) {
                    Debug.LogWarning("BattleManager -- Unabel to log Common Town Battle results, no access to Game Event Service");
                } else {
                    _events.RecordCommonTownBattleEnd(stats.TotalTime, stats.Victory, stats.KillCount, durableLootType, durableLootCount);
                }
            }
        }

        public void RemoveNPC(CharacterIdentifier npcId) {
            // An entry whose NPC is null stays in the lookup and is not counted as a kill.
            if (!_enemyLookup.ContainsKey(npcId)) {
                return;
            }

            NPC removedNPC = _enemyLookup[npcId];
            if (removedNPC == null) {
                return;
            }

            _enemyLookup.Remove(npcId);
            if (_battleModeEnabled) {
                _killCount++;
            }

            // Safe to destroy here because this scene is separate from the "home" scene
            if (_levelInstanceService != null && removedNPC.StateData != null) {
                // With a level service and state data, the object is destroyed only outside the
                // home instance. Otherwise it is destroyed in every case.
                if (_levelInstanceService.CurrentInstanceType != InstanceType.HOME) {
                    Destroy(removedNPC.gameObject);
                }
            } else {
                Destroy(removedNPC.gameObject);
            }

            // Each removal may start the next wave once nothing is present or pending.
            CheckWave();
        }

        /// <summary>
        /// Can run outside a battle, creating the list when needed.
        /// </summary>
        public void CollectLoot(ItemTuple loot) {
            if (_collectedItems == null) {
                _collectedItems = new List<ItemTuple>();
            }

            _collectedItems.Add(loot);

            UpdateCoinCounter();
        }

        /// <summary>
        /// Sums the Value of COINS items only, so pickups of 10 and 5 coins show 15. The overlay is
        /// not updated while the list is empty.
        /// </summary>
        private void UpdateCoinCounter() {
            if (_collectedItems != null && _collectedItems.Count > 0) {
                int coinCount = 0;
                for (int i = 0; i < _collectedItems.Count; i++) {
                    if (_collectedItems[i].ItemId == ItemIdentifier.COINS) {
                        coinCount += _collectedItems[i].Value;
                    }
                }

                if (_panelManager != null && _panelManager.BattleOverlayHandler != null) {
                    _panelManager.BattleOverlayHandler.UpdateCoinCount(coinCount);
                }
            }
        }

        private void GenerateWave(int wave) {
            // The wave index is zero-based. When the config has no data for a wave, no enemies are
            // requested, but the wave message still shows.
            BattleWaveTuple waveData = _config.CommonAreaConfig.GetBattleWave(wave);
            EnemyConfigTuple enemyConfig = null;

            if (waveData != null) {
                enemyConfig = _config.CommonAreaConfig.GetEnemyConfig(waveData.EnemyConfigId);
            }

            if (waveData != null && _spawnPoints != null && _spawnPoints.Length > 7) {
                int count = 0;
                foreach (var entry in waveData.Enemies) {
                    // Enemies in a wave get consecutive character identifiers starting at 14, so a
                    // three-enemy wave uses 14, 15 and 16, and each wave reuses the same range.
                    CharacterIdentifier charId = (CharacterIdentifier)(14 + count);
                    AddEnemy(charId, enemyConfig, _spawnPoints[entry.SpawnPoint].position);
                    count++;
                }
            }

            if (_panelManager != null && _panelManager.BattleOverlayHandler != null) {
                _panelManager.BattleOverlayHandler.DisplayMessage(string.Format(_battleNewWaveTextFormat, wave + 1), _battleInfoTickerDuration);
            }
        }

        private void AddEnemy(CharacterIdentifier npcId, EnemyConfigTuple enemyConfig, Vector3 position) {
            if (_enemyLookup == null) {
                _enemyLookup = new Dictionary<CharacterIdentifier, NPC>();
            }

            // The NPC manager must exist, but the spawn request itself goes to the level instance
            // service. Each pending identifier holds CheckWave back until its minion arrives.
            if (_npcManager != null) {
                // The server spawns the enemy; it joins the battle as it arrives
                _requestedEnemies.Add(npcId);
                _levelInstanceService.AddMinion((int)npcId, position);
            } else if (GameConfig.DebugAllFlag) {
                Debug.LogWarning("BATTLE MODE: NPCManager not found, can't spawn enemies!");
            }
        }

        private void CheckWave() {
            if (_battleModeEnabled) {
                if ((_enemyLookup == null || _enemyLookup.Count == 0) && _requestedEnemies.Count == 0) {
                    _enemyWave++;
                    GenerateWave(_enemyWave);
                }
            }
        }

        private void OnMinionAdded(long uniqueId, BaseMinion minion) {
            // Only a pending identifier is accepted, and only while a battle runs. Remove
            // returning true also clears the pending entry, so a second minion with the same
            // identifier is ignored.
            if (_battleModeEnabled && _requestedEnemies.Remove(minion.CharacterIdentifier)) {
                _enemyLookup[minion.CharacterIdentifier] = minion;
            }
        }

        private void OnMinionDied(long uniqueId, BaseMinion minion) {
            // Matches by the minion object, so a different minion that shares a tracked identifier
            // does not remove the tracked enemy.
            if (_enemyLookup != null && _enemyLookup.ContainsValue(minion)) {
                RemoveNPC(minion.CharacterIdentifier);
            }
        }

        private void OnPlayerChanged(IPlayer player) {
            _player = player;
            // Keeps the previous health controller when the new player has none.
            if (player.HealthController != null) {
                _playerHealthController = player.HealthController;
            }
        }
    }
}
