/*
 * Spawns the local player as a networked object and keeps the rest of the client informed about
 * it. On clients, Awake subscribes to the multiplayer service's object status events and starts a
 * coroutine. The coroutine waits for an active session, picks a spawn point from the level
 * permissions and asks the service to spawn the player, which returns a tracking id. When a
 * SPAWNED status arrives for that id, the IPlayer component becomes Player and the static
 * PlayerChanged event fires. Each frame the player's position and facing are then pushed into
 * global shader vectors.
 */
using System.Collections;
using DraroZo.Services;
using UnityEngine;
using UnityEngine.AI;

namespace DraroZo.Avatar
{
	public class PlayerSpawner : AvatarMonoBehaviour 
	{
		/// <summary>
		/// Polling period, in seconds, of SpawnPlayerRoutine while it waits for an active session.
		/// </summary>
		private const float PLAYER_DATA_UPDATE_INTERVAL = .2F;

		[SerializeField]
		private Transform _playerStartPoint;

		[SerializeField]
		private Transform _visitorEntryPoint;

		/// <summary>
		/// Side length of the square around _visitorEntryPoint where visitors are scattered; 0 puts
		/// every visitor exactly on the entry point.
		/// </summary>
		[SerializeField]
		private float _visitorSpawnRange;

		[SerializeField]
		private Vector3 _playerInitialRotation;

		/// <summary>
		/// Holds -1 until SpawnNetworkedPlayer writes the real id through its out parameter; status
		/// events are matched against it.
		/// </summary>
		private int _playerObjectTrackingId;
		private bool _localOnlyPlayerSpawned;
		
		private IPlayer _player;

		public delegate void PlayerEventHandler(IPlayer player);
		/// <summary>
		/// Static, so listeners need no reference to the spawner; raised on every assignment to
		/// Player.
		/// </summary>
		public static event PlayerEventHandler PlayerChanged;

		public IPlayer Player
		{
			get { return _player; }
			private set { 
				_player = value;

				if(PlayerChanged != null)
				{
					PlayerChanged(_player);
				}
			}
		}

		public PlayerSpawner()
		{
			// Defaults for a new component; serialized values from the scene replace the rotation.
			_playerInitialRotation = new Vector3(0.0F, -120.0F, 0.0F);
			_playerObjectTrackingId = -1;
		}

		private void Awake()
		{
			// Server instances neither subscribe nor spawn a player.
			if(_isServer)
			{
				return;
			}

			if(_multiplayerService == null)
			{
				Debug.LogError("No LevelInstanceService and/or PhotonService available, aborting player spawning. If this happens multiple times on single run, we have a problem");
				return;
			}
		
			// Subscribed before the spawn request is made, so the handler is in place when the
			// SPAWNED status for our id is reported.
			_multiplayerService.NetworkedObjectStatusChanged += OnNetworkedObjectStatusChanged;

			StartCoroutine(SpawnPlayerRoutine());
		}

		private void Update()
		{
			try
			{
				if(Player != null)
				{
					// Published every frame so shaders can react to the player's position and view
					// direction.
					Shader.SetGlobalVector("_PlayerWorldPosition", Player.transform.position);
					Shader.SetGlobalVector("_PlayerViewDirection", Player.transform.forward);
				}
			}
			catch(MissingReferenceException)
			{
				//Happens if player leaves and entering the same frame, yup.
			}
		}

		private void OnDestroy()
		{
			if(_multiplayerService != null)
			{
				_multiplayerService.NetworkedObjectStatusChanged -= OnNetworkedObjectStatusChanged;
			}
		}

		/// <summary>
		/// Owners get _playerStartPoint and visitors get a point near _visitorEntryPoint; the
		/// result stays Vector3.zero when the level service or the needed transform is absent.
		/// </summary>
		private Vector3 GetPlayerSpawnPoint()
		{
			Vector3 spawnPosition = Vector3.zero;

			if(_levelInstanceService != null)
			{
				if((_levelInstanceService.CurrentPermissions & PermissionsType.OWN) == PermissionsType.OWN)
				{
					if(_playerStartPoint != null)
					{
						spawnPosition = _playerStartPoint.position;
					}
				}
				else
				{
					if(_visitorEntryPoint != null)
					{
						if(_visitorSpawnRange == 0.0F)
						{
							spawnPosition = _visitorEntryPoint.position;
						}
						else
						{
							NavMeshHit navMeshHit;
							// Up to 64 random tries, offset by ±range/2 on x and z: with range 4
							// each try lands within 2 units of the entry point on both axes.
							for(int gx = 64; gx > 0; gx--)
							{
								Vector3 spawnPos = new Vector3(_visitorEntryPoint.position.x + Random.Range(-_visitorSpawnRange, _visitorSpawnRange) / 2.0F, _visitorEntryPoint.position.y, _visitorEntryPoint.position.z + Random.Range(-_visitorSpawnRange, _visitorSpawnRange) / 2.0F);

								// Snaps the try to the nearest NavMesh point within 2 units, in
								// any area (mask -1).
								if(NavMesh.SamplePosition(spawnPos, out navMeshHit, 2.0F, -1))
								{
									spawnPosition = navMeshHit.position;
									break;
								}
							}

							// No try hit the NavMesh, so the visitor falls back to the entry point
							// itself.
							if(spawnPosition == Vector3.zero)
							{
								spawnPosition = _visitorEntryPoint.position;
							}
						}
					}
				}
			}

			return spawnPosition;
		}

		/// <summary>
		/// Handed to the multiplayer service as a callback; while Player is null the passed values
		/// are left unchanged.
		/// </summary>
		private void UpdatePlayerData(ref Vector3 updatedPosition, ref Quaternion updatedRotation)
		{
			if(Player != null)
			{
				updatedPosition = Player.transform.position;
				updatedRotation = Player.transform.rotation;
			}
		}

		private void OnNetworkedObjectStatusChanged(int trackingId, NetworkedObjectTrackingInfo trackingInfo, NetworkedObjectStatusIdentifier status)
		{
			// Only status changes for this spawner's own player matter.
			if(trackingId == _playerObjectTrackingId)
			{
				if(status == NetworkedObjectStatusIdentifier.SPAWNED)
				{
					if(trackingInfo != null && trackingInfo.TrackedObject != null)
					{
						Player = trackingInfo.TrackedObject.GetComponent<IPlayer>();
					}
				}
			}
		}

		private IEnumerator SpawnPlayerRoutine()
		{
			// Re-checks every PLAYER_DATA_UPDATE_INTERVAL seconds, so spawning starts at most that
			// long after the session becomes active.
			while(_multiplayerService == null || _multiplayerService.SessionActive == false)
			{
				yield return new WaitForSeconds(PLAYER_DATA_UPDATE_INTERVAL);
			}

			Vector3 spawnPosition = GetPlayerSpawnPoint();
			Quaternion spawnRotation = Quaternion.Euler(_playerInitialRotation);

			// Player is not set here; it is set later in OnNetworkedObjectStatusChanged once the
			// object reports SPAWNED.
			_multiplayerService.SpawnNetworkedPlayer("NetworkedPrefabs/Characters/UNETPlayer", spawnPosition, spawnRotation, out _playerObjectTrackingId, UpdatePlayerData);
		}

		private void OnDrawGizmos()
		{
			if(_visitorEntryPoint != null)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawCube(_visitorEntryPoint.position, Vector3.one * 0.5F);

				if(_visitorSpawnRange > 0.0F)
				{
					// The wire square matches the area GetPlayerSpawnPoint samples, range wide on
					// x and z.
					Gizmos.DrawWireCube(_visitorEntryPoint.position, new Vector3(_visitorSpawnRange, 0.0F, _visitorSpawnRange));
				}
			}

			if(_playerStartPoint != null)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawCube(_playerStartPoint.position, Vector3.one * 0.5F);
			}
		}
	}
}
