/*
 * Drives the screen-space effects of the avatar UI: icons that fly from a source to a target
 * label, a vignette and warning flash kept sized to the camera view, an edge indicator for an
 * off-screen player, the level-up sequence and the town-battle indicator button. Fly requests turn
 * a source position and an item into a pending spawn entry, and LateUpdate drains those entries a
 * few icons at a time through a pool of reusable ItemTranslator objects. The player reference
 * arrives through the PlayerSpawner event, and the town-battle handlers are subscribed in Awake
 * and again once the scene has finished loading, then removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DraroZo.Avatar;
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Events;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using System.Linq;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	public class UIFXManager : AvatarMonoBehaviour
	{
		/// <summary>
		/// Inspector entry for one fly target: where icons land and, through HasAudio, whether a
		/// sound is tied to that target.
		/// </summary>
		[System.Serializable]
		class ItemEffectData
		{
			public ItemFlyTargetIdentifier TargetId;
			public string TargetTag;
			public GameObject TargetObject;
			public AnimationCurve MovementCurve;
			public AnimationCurve AlphaCurve;
			public AnimationCurve SizeCurve;
			public AnimationCurve FlyPathOffsetCurve;

			public bool HasAudio;
			public AudioEventTuple AudioEventOnItemReceive;
		}

		/// <summary>
		/// Inspector entry for one fly source; InWorldSpace decides whether its position must be
		/// projected through the camera before use.
		/// </summary>
		[System.Serializable]
		class ItemEffectSourceData
		{
			public ItemFlySourceIdentifier SourceId;
			public string SourceTag;
			public GameObject SourceObject;
			public bool InWorldSpace;
		}

		/// <summary>
		/// One pending fly request; SpawnCount is how many icons are still to be launched, and the
		/// entry leaves the queue when it reaches zero.
		/// </summary>
		class ItemEffectSpawnData
		{
			public ItemFlyTargetIdentifier TargetId;
			public Vector2 SpawnPosition;
			public Vector2 TargetPosition;
			public int SpawnCount;
			public string ItemIconPath;
		}

		/// <summary>
		/// With SPAWN_DELAY at 0.1 and MAX_OBJECTS_PER_EFFECT at 15, one request shows at most 15
		/// icons, launched over about 1.4 seconds after the first; at most 100 icons exist in the
		/// pool at once.
		/// </summary>
		const int PREWARM_OBJECT_COUNT = 5;
		const int DEFULT_POOL_INCREMENT = 1;
		const int MAX_EFFECT_POOL_SIZE = 100;
		const float SPAWN_DELAY = 0.1f;
		const int MAX_OBJECTS_PER_EFFECT = 15;

		[SerializeField]
		RectTransform _vignetteObject;
		[SerializeField]
		ItemTranslator _itemFlyEffectPrefab;

		[SerializeField]
		List<ItemEffectSourceData> _effectSourceData = new List<ItemEffectSourceData>();
		[SerializeField]
		List<ItemEffectData> _effectSpawnData = new List<ItemEffectData>();

		[SerializeField]
		LabelShaker _builderShaker;
		[SerializeField]
		AudioEventTuple _audioEventOnItemReceive;
		[SerializeField]
		RectTransform _playerTownBattleIndicatorButton;

		[Header("Warning Flash")]
		[SerializeField]
		RectTransform _warningFlashObject;
		[SerializeField]
		Animator _warningFlashAnimator;

		[SerializeField]
		float _initialLevelUpDelay = 1.5f;
		[SerializeField]
		float _levelUpPanelDelay = 1.5f;
		[SerializeField]
		Vector3 _floatingIndicatorOffset;

		[Header("Player Position Indicator")]
		[SerializeField]
		RectTransform _playerPositionIndicator;
		[SerializeField]
		Button _centerOnPlayerButton;
		[SerializeField]
		float _playerPositionIndicatorEdgePadding;

		/// <summary>
		/// Counts down between spawn ticks; it is set to zero when a request is queued so the first
		/// icon appears on the next LateUpdate.
		/// </summary>
		float _spawnTimer;

		IPlayer _player = null;
		List<ItemTranslator> _itemFlyEffectPool = null;
		List<ItemEffectSpawnData> _effectsToSpawn = null;


		public UIFXManager()
		{
			// Default lift for the level-up indicator above the player, used whenever no
			// serialized value replaces it.
			_floatingIndicatorOffset = Vector3.up;
		}

		void Awake()
		{
			// The queue must exist before any fly request can be added, and the pool is filled
			// here so the first effect does not pay for five instantiations.
			_effectsToSpawn = new List<ItemEffectSpawnData>();

			RegisterEventListeners();
			PrewarmEffectPool();
		}

		void Start()
		{
			if (_floatingUIManager != null)
			{
				GameObjectUtils.SetParent(_vignetteObject, _floatingUIManager.transform, false);
				GameObjectUtils.SetParent(_warningFlashObject, _floatingUIManager.transform, false);
			}

			UIUtils.RemoveAllActions(_centerOnPlayerButton);
			// The button pulls the camera back to the player, and does nothing until both a player
			// and a camera manager are known.
			UIUtils.AddAction(_centerOnPlayerButton, () =>
				{
					if(_player != null && _cameraManager != null)
					{
						_cameraManager.SetFocusTarget(_player.transform);
					}
				});

			ToggleVignette(false);

			// Startup the player town battle effect subsystem
			StartCoroutine(PlayerTownBattleEffectSetupRoutine());
		}

		void LateUpdate()
		{
			// Each tick launches one icon per pending request, so several requests run side by
			// side instead of one after another.
			if (_effectsToSpawn != null && _effectsToSpawn.Count > 0)
			{
				_spawnTimer -= Time.deltaTime;
				if (_spawnTimer <= 0)
				{
					_spawnTimer = SPAWN_DELAY;
					// Iterating a copy lets finished entries be removed from the queue inside the
					// loop.
					ItemEffectSpawnData[] toRemove = _effectsToSpawn.ToArray();
					ItemTranslator item;

					for (int i = 0; i < toRemove.Length; i++)
					{
						item = GetFreeItemEffect();
						// With no free pooled icon the tick stops early, and the remaining entries
						// keep their counts and are retried on the next tick.
						if (item == null) { break; }
						item.Setup(toRemove[i].ItemIconPath,
							toRemove[i].SpawnPosition, toRemove[i].TargetPosition);
						toRemove[i].SpawnCount--;
						// A request made with a value of zero or less still launches one icon: its
						// count drops below zero on that first pass and it is then removed.
						if (toRemove[i].SpawnCount <= 0) { _effectsToSpawn.Remove(toRemove[i]); }
					}
				}
			}

			// The overlays are recomputed every frame so they follow any change to the camera view
			// rect.
			UpdateVignetteMargins();
			UpdateWarningFlashMargins();
			UpdatePlayerPositionIndicator();
		}

		void OnDestroy()
		{
			UnregisterEventListeners();
		}

		public void TriggerWarningFlash()
		{
			// The flash is only played in the home instance, whichever caller asks for it.
			if(_levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
			{
				AnimatorUtils.SetTrigger(_warningFlashAnimator, "Active");
			}
		}

		private void UpdateWarningFlashMargins()
		{
			if (_warningFlashObject != null && _cameraManager != null && _cameraManager.RectSizeHandler != null && _inputController != null)
			{
				// The position is in screen pixels while sizeDelta is in canvas units, which is
				// why only the size goes through the canvas scaler conversion.
				_warningFlashObject.position = new Vector2 (_cameraManager.RectSizeHandler.ScreenSpaceViewRect.x, _cameraManager.RectSizeHandler.ScreenSpaceViewRect.y);
				_warningFlashObject.sizeDelta = CoordUtils.ScreenToCanvasSpace(_inputController.MainCanvasScaler, new Vector2(
					_cameraManager.RectSizeHandler.ScreenSpaceViewRect.width, _cameraManager.RectSizeHandler.ScreenSpaceViewRect.height));
			}
		}

		private void UpdatePlayerPositionIndicator()
		{
			if(_playerPositionIndicator == null) { return; }

			Vector2 playerPositionOnScreen;
			// The indicator is hidden when the player is unknown or on screen;
			// playerPositionOnScreen is only read in the else branch, where the containment check
			// has already run and filled it.
			if(_player == null || _cameraManager == null || _cameraManager.ScreenSpaceViewRectContainsWorldPosition(_player.transform.position, out playerPositionOnScreen))
			{
				GameObjectUtils.SetGameObjectActive(_playerPositionIndicator, false);
			}
			else
			{
				GameObjectUtils.SetGameObjectActive(_playerPositionIndicator, true);

				Rect screenRect = _cameraManager.RectSizeHandler.ScreenSpaceViewRect;
				// The padding is multiplied by the canvas scale so it keeps the same visual size
				// at any resolution.
				float padding = CoordUtils.CanvasScalingFactor(_inputController.MainCanvasScaler) * _playerPositionIndicatorEdgePadding;

				// The indicator is clamped to the view rect inset by the padding; for a rect at x
				// 0 with width 1080 and a padding of 30, a player at x 1400 places the indicator
				// at x 1050.
				_playerPositionIndicator.transform.position = new Vector3(
					Mathf.Clamp(playerPositionOnScreen.x, screenRect.x + padding, screenRect.x + screenRect.width - padding),
					Mathf.Clamp(playerPositionOnScreen.y, screenRect.y + padding, screenRect.y + screenRect.height - padding),
					_playerPositionIndicator.transform.position.z);
			}
		}

		/// <summary>
		/// Sets up and initiates the item fly fx
		/// </summary>
		/// <param name="source">The source gameobject</param>
		/// <param name="item">The item to be flown</param>
		/// <param name="targetId">The target identifier</param>
		/// <param name="inWorldSpace">if set to <c>true</c> [in world space]</param>
		public void InitiateItemFlyFX(Transform source,
			ItemTuple item, ItemFlyTargetIdentifier targetId = ItemFlyTargetIdentifier.COIN_LABEL, bool inWorldSpace = true)
		{
			if(source != null)
			{
				// A null source transform quietly drops the request.
				InitiateItemFlyFX(source.position, item, targetId, inWorldSpace);
			}
		}

		public void InitiateItemFlyFX(ItemFlySourceIdentifier sourceId,
			ItemTuple item, ItemFlyTargetIdentifier targetId = ItemFlyTargetIdentifier.COIN_LABEL)
		{
			if (_config == null)
			{
				return;
			}
			
			Vector2 sourcePosition;
			bool inWorldSpace;
			// The source's own InWorldSpace flag overrides the default that the other overloads
			// assume.
			if(!GetSourcePosition(sourceId, out sourcePosition, out inWorldSpace))
			{
				return;
			}

			InitiateItemFlyFX(sourcePosition, item, targetId, inWorldSpace);
		}

		/// <summary>
		/// Sets up and initiates the item fly fx
		/// </summary>
		/// <param name="source">Source world space position</param>
		/// <param name="item">The item to be flown</param>
		/// <param name="targetId">The target identifier</param>
		/// <param name="inWorldSpace">Whether the source position is in world space</param>
		public void InitiateItemFlyFX(Vector3 source,
			ItemTuple item, ItemFlyTargetIdentifier targetId = ItemFlyTargetIdentifier.COIN_LABEL, bool inWorldSpace = true)
		{
			if (_cameraManager == null || _cameraManager.Camera == null)
			{
				Debug.LogError("Unable to access Render Camera");
				return;
			}

			// Convert from World space to UI space
			Vector2 p = inWorldSpace ? _cameraManager.Camera.WorldToScreenPoint(source) : source;

			// The item value sets the icon count, so coins worth 40 produce a request for 15 icons
			// after the cap is applied.
			var data = CreateEffectSpawnData(item, item.Value, p, targetId);
			if (data != null)
			{
				_effectsToSpawn.Add(data);
				// Resetting the timer makes the next LateUpdate start spawning at once, without
				// waiting out the current delay.
				_spawnTimer = 0;
			}
		}

		public void NoBuildersFeedback()
		{
			if (_builderShaker != null) { _builderShaker.ShakeIt(); }
		}

		public void HandlePlayerLevelUp(int playerLevel)
		{
			StartCoroutine(PlayerLevelUpRoutine(playerLevel));
		}

		public void ToggleVignette(bool active)
		{
			GameObjectUtils.SetGameObjectActive(_vignetteObject, active);
			UpdateVignetteMargins();
		}

		IEnumerator PlayerLevelUpRoutine(int playerLevel)
		{
			if (_inputController != null)
			{
				// This component is passed as the key for blocking world input, and the routine
				// releases the same key at its end.
				_inputController.BlockWorldInput(this);
			}

			var delay = _initialLevelUpDelay;

			if (_player != null)
			{
				_player.StopMovement();
				if (_cameraManager != null)
				{
					_cameraManager.PanCameraTowardsPoint(_player.transform.position, 1);
				}
			}

			var cameraTransform = GameObjectUtils.GetComponentFromSceneObject<Transform>("RenderCamera");
			// The do-while runs at least one frame and keeps turning the player toward the camera
			// until the initial delay has elapsed.
			do
			{
				if(cameraTransform != null && _player != null)
				{
					_player.HandleLookTowards(cameraTransform.position);
				}

				delay -= Time.deltaTime;
				yield return null;
			} while (delay > 0.0f);

			if(_player != null)
			{
				if (cameraTransform != null)
				{
					// A final snap leaves the player facing the camera exactly when the level-up
					// animation starts.
					_player.HandleLookTowards(cameraTransform.position, snap: true);
				}

				_player.TriggerAnimation("LevelUp");

				if (_floatingUIManager != null)
				{
					_floatingUIManager.SpawnLevelUpIndicator(_player.transform.position + _floatingIndicatorOffset);
					if(_soundEffectController != null)
					{
						_soundEffectController.PlaySoundEffect(
							SoundEffectIdentifier.ITEM_COLLECTION, transform);
					}

					// The panel wait only happens when the floating indicator is shown, so without
					// a floating UI manager the panel follows immediately.
					yield return new WaitForSeconds(_levelUpPanelDelay);
				}
			}

			// We have new unlocks, show the panel
			if (_panelManager != null && _playerDataService != null && _playerDataService.HasLevelUpUnlocks(playerLevel))
			{
				var result = _panelManager.ShowPanel(
					PanelViewIdentifier.LEVEL_UP, true, true) as LevelUpPanel;
				if (result != null)
				{
					result.ShowLevelUpInfo(playerLevel);
				}
			}

			if (_inputController != null)
			{
				_inputController.UnblockWorldInput(this);
			}

			yield break;
		}

		/// <summary>
		/// Wait for objects to be initialized before initializing the player town battle effect subsystem
		/// </summary>
		IEnumerator PlayerTownBattleEffectSetupRoutine()
		{
			// The rest of the setup waits while a level is loading or there is no event manager
			// yet, because the battle state is read from the event manager.
			yield return new WaitWhile(()=>{ return (_sceneController != null && _sceneController.LoadingLevel) || _eventManager == null; });

			// We only display the UI if we are in the home instance
			if(_levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
			{
				// Check if the event is active
				GameObjectUtils.SetGameObjectActive(_playerTownBattleIndicatorButton, _eventManager.IsEventActive(Events.AvatarEventType.PLAYER_TOWN_BATTLE));

				if (_eventManager.IsEventActive(Events.AvatarEventType.PLAYER_TOWN_BATTLE))
				{
					TriggerWarningFlash();
				}
				
				// Awake has already added this handler, so it is removed first to keep a single
				// subscription; the ended handler is only subscribed here.
				PlayerTownBattleEventHandler.PlayerTownBattleBegan -= OnPlayerTownBattleBegan;
				PlayerTownBattleEventHandler.PlayerTownBattleBegan += OnPlayerTownBattleBegan;
				PlayerTownBattleEventHandler.PlayerTownBattleEnded += OnPlayerTownBattleEnded;
			}
			else
			{
				GameObjectUtils.SetGameObjectActive(_playerTownBattleIndicatorButton, false);
			}
		}

		void RegisterEventListeners()
		{
			// We steal the player from the PlayerSpawner event because the player isn't setup yet
			if (_playerSpawner != null)
			{
				// The current player is read directly because the spawner may have produced it
				// before this listener was subscribed.
				OnPlayerChanged(_playerSpawner.Player);
			}
			PlayerSpawner.PlayerChanged += OnPlayerChanged;

			PlayerTownBattleEventHandler.PlayerTownBattleBegan += OnPlayerTownBattleBegan;
		}

		void UnregisterEventListeners()
		{
			PlayerSpawner.PlayerChanged -= OnPlayerChanged;
			PlayerTownBattleEventHandler.PlayerTownBattleBegan -= OnPlayerTownBattleBegan;
			PlayerTownBattleEventHandler.PlayerTownBattleEnded -= OnPlayerTownBattleEnded;
		}

		void OnPlayerChanged(IPlayer player)
		{
			_player = player;
		}

		void OnPlayerTownBattleBegan()
		{
			if (_levelInstanceService != null && _levelInstanceService.CurrentInstanceType == InstanceType.HOME)
			{
				GameObjectUtils.SetGameObjectActive(_playerTownBattleIndicatorButton, true);
				TriggerWarningFlash();
			}
		}

		void OnPlayerTownBattleEnded()
		{
			GameObjectUtils.SetGameObjectActive(_playerTownBattleIndicatorButton, false);
		}

		void OnDestinationReached(ItemFlyTargetIdentifier targetId)
		{
			// Check if the item icon has an audio action
            var data = _effectSpawnData.FirstOrDefault(d => d.TargetId == targetId);

			if (data != null && _audioController != null && data.HasAudio)
			{
				_audioController.PlayAudio(null, data.AudioEventOnItemReceive);
			}
		}

		ItemTranslator GetFreeItemEffect()
		{
			if (_itemFlyEffectPool == null)
			{
				ExpandEffectPool(DEFULT_POOL_INCREMENT);
			}

			int i = 0;
			// A pooled icon counts as free while its GameObject is inactive in the hierarchy.
			for (; i < _itemFlyEffectPool.Count; i++)
			{
				if (!_itemFlyEffectPool[i].gameObject.activeInHierarchy)
				{
					return _itemFlyEffectPool[i];
				}
			}

			// None free, so try to expand
			if (ExpandEffectPool (DEFULT_POOL_INCREMENT))
			{
				if (i < _itemFlyEffectPool.Count)
				{
					return _itemFlyEffectPool [i];
				}
			}

			Debug.LogError("No Free Item Effect available, recommend increasing the maximum pool size");

			return null;
		}

		void PrewarmEffectPool()
		{
			ExpandEffectPool(PREWARM_OBJECT_COUNT);
		}

		bool ExpandEffectPool(int count)
		{
			if (_itemFlyEffectPool == null)
			{
				// The list is created before the prefab check so callers can always iterate it,
				// even when no icons can be made.
				_itemFlyEffectPool = new List<ItemTranslator>();
			}

			if (_itemFlyEffectPrefab == null)
			{
				Debug.LogError("Unable to Expand Effect pool -- Prewarm Effect is null");
				return false;
			}

			ItemTranslator spawn;

			for (var i = 0; i < count; i++)
			{
				// Once the pool reaches the maximum size, expansion stops and reports failure even
				// if some of the requested icons were already added.
				if (_itemFlyEffectPool.Count >= MAX_EFFECT_POOL_SIZE)
				{
					Debug.LogWarning("Effect Pool is maxed out");
					return false;
				}

				spawn = Instantiate(_itemFlyEffectPrefab, transform);

				if (spawn != null)
				{
					// New icons start inactive so that GetFreeItemEffect treats them as free.
					GameObjectUtils.SetGameObjectActive(spawn, false);
					_itemFlyEffectPool.Add(spawn);
				}
			}

			return true;
		}

        /// <summary>
        /// Creates the effect spawn data.
        /// </summary>
        /// <returns>The effect spawn data.</returns>
        /// <param name="item">Item.</param>
        /// <param name="targetId">Target identifier.</param>
        ItemEffectSpawnData CreateEffectSpawnData(ItemTuple item, int spawnCount, Vector2 spawnPosition, ItemFlyTargetIdentifier targetId)
		{
            Vector2 targetPosition;
            // A request is dropped, returning null, when the target, config or item config is
            // missing, and the caller then queues nothing.
            if (!GetTargetPosition(targetId, out targetPosition))
            {
                return null;
            }
            if (_config == null)
            {
				return null;
            }

			// Get item icon data from item identifier
            var itemConfig = _config.GetItem(item.Id);
			if (itemConfig == null)
			{
				return null;
			}

			return new ItemEffectSpawnData()
			{
				TargetId = targetId,
				SpawnPosition = spawnPosition,
				TargetPosition = targetPosition,
                SpawnCount = System.Math.Min(spawnCount, MAX_OBJECTS_PER_EFFECT),
                ItemIconPath = itemConfig.IconPath
			};
		}

		bool GetSourcePosition(ItemFlySourceIdentifier sourceId, out Vector2 sourcePosition, out bool inWorldSpace)
		{
			sourcePosition = Vector2.zero;
			inWorldSpace = false;

			// The first entry with a matching id wins.
			var data = _effectSourceData.FirstOrDefault(d => d.SourceId == sourceId);
			if(data == null)
			{
				Debug.LogErrorFormat("No Item Effect Source Data found with Tag {0}", sourceId);
				return false;
			}

			// The flag is set before the object lookup so that a successful return always carries
			// the entry's own space setting.
			inWorldSpace = data.InWorldSpace;

			var gameObject = data.SourceObject;
			if(gameObject != null)
			{
				sourcePosition = gameObject.transform.position;
				return true;
			}
			// An entry with neither an object nor a tag fails without logging.
			if(string.IsNullOrEmpty(data.SourceTag))
			{
				return false;
			}

			gameObject = GameObject.FindWithTag(data.SourceTag);
			if(gameObject == null)
			{
				Debug.LogErrorFormat("No Item Effect Source Object found with Tag {0}", data.SourceTag);
				return false;
			}

			// The object found by tag is stored on the entry, so later calls skip FindWithTag.
			data.SourceObject = gameObject;
			sourcePosition = gameObject.transform.position;
			return true;
		}
		
		bool GetTargetPosition(ItemFlyTargetIdentifier targetId, out Vector2 targetPosition)
		{
			targetPosition = Vector2.zero;
			
			var data = _effectSpawnData.FirstOrDefault(d => d.TargetId == targetId);
			if (data == null)
			{
				Debug.LogErrorFormat("No Item Effect Data found with Tag {0}", targetId);
				return false;
			}

			var gameObject = data.TargetObject;
			if (gameObject != null)
			{
				// The target position is the transform's x and y; its z is dropped in the
				// conversion to Vector2.
				targetPosition = gameObject.transform.position;
				return true;
			}
			if (string.IsNullOrEmpty(data.TargetTag))
			{
				return false;
			}

			gameObject = GameObject.FindWithTag(data.TargetTag);
			if (gameObject == null)
			{
				Debug.LogErrorFormat("No Item Effect Target Object found with Tag {0}", data.TargetTag);
				return false;
			}

			// The object is cached here for the same reason as in GetSourcePosition.
			data.TargetObject = gameObject;
            targetPosition = gameObject.transform.position;
			return true;
		}

		void UpdateVignetteMargins()
		{
			if (_vignetteObject != null && _cameraManager != null && _cameraManager.RectSizeHandler != null && _inputController != null)
			{
				// This uses the same placement rule as the warning flash: screen-pixel origin,
				// with the size converted to canvas units.
				_vignetteObject.position = new Vector2(_cameraManager.RectSizeHandler.ScreenSpaceViewRect.x, _cameraManager.RectSizeHandler.ScreenSpaceViewRect.y);
				_vignetteObject.sizeDelta = CoordUtils.ScreenToCanvasSpace(_inputController.MainCanvasScaler, new Vector2(
					_cameraManager.RectSizeHandler.ScreenSpaceViewRect.width, _cameraManager.RectSizeHandler.ScreenSpaceViewRect.height));
			}
		}
    }
}
