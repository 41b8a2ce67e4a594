/*
 * Base component for animals: it holds the animal's CharacterStateData, exposes interaction
 * settings and points to the interaction system, and shows item collection feedback on one client.
 * Init stores the state data, copies its unique id into a SyncVar and passes it to the required
 * AnimalTracker. SetupAsClient later uses that synced id to fetch the same animal's data from the
 * level instance service. Setup is virtual so subclasses such as AnimalWandering can add motor
 * placement after the base stores the data.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(AnimalTracker))]
	public class BaseAnimalBehaviour : NetworkedAvatarMonoBehaviour, INetworkInteractable, IRequireServerOperation, IInteractable
	{
		//Interaction
		#region Interaction
		[SerializeField]
		[Header("State Handling")]
		private CharacterIdentifier _id;
		[SerializeField]
		[Header("Interaction")]
		private bool _allowCollection;
		[SerializeField]
		private ItemIdentifier _collectionItem;
		[SerializeField]
		private int _interactionPriority = 0;
		/*
		 * Means that the interactable interaction DOES require the player to move.
		 */
		[SerializeField]
		private bool _requireMovement;
		#endregion
		//General
		#region General
		protected CharacterStateData _stateData;
		/// <summary>
		/// Copied from the state data in Init; clients read it in SetupAsClient to look up the same
		/// animal.
		/// </summary>
		[SyncVar]
		private long _uniqueId;
		#endregion

		public CharacterIdentifier Id
		{
			get
			{
				return _id;
			}
		}
		public CharacterStateData StateData
		{
			get
			{
				return _stateData;
			}
		}
		public NetworkIdentity NetworkIdentity
		{
			get
			{
				return _networkIdentity;
			}
		}
		public int Priority
		{
			get
			{
				return _interactionPriority;
			}
		}
		public bool RequireMovement
		{
			get
			{
				return _requireMovement;
			}
		}
		public bool AllowChainedInteractions
		{
			// Both chaining flags return a fixed true for every animal, and they are not virtual,
			// so subclasses cannot change them.
			get
			{
				return true;
			}
		}
		public bool EndPreviousInteractionOnChainedInteractions
		{
			get
			{
				return true;
			}
		}

		#region INetworkInteractable
		#region Client Implementation
		public void EndInteraction()
		{
		}

		/// <summary>
		/// Interaction and panning both use the animal's current position, so they follow it as it
		/// moves.
		/// </summary>
		public Vector3 GetInteractionPoint()
		{
			return this.transform.position;
		}
		public Vector3 GetPanningPoint()
		{
			return this.transform.position;
		}

		public virtual void Interact(PermissionsType permissions)
		{
		}
		#endregion
		#endregion

		protected override void SetupAsClient(bool localClientReady)
		{
			if (_levelInstanceService != null)
			{
				// Depends on _uniqueId having already synced; the result goes through the virtual
				// Setup so subclass placement runs too.
				this.Setup(_levelInstanceService.GetAnimal(_uniqueId));
			}
			else
			{
				Debug.LogError("LIS is null when setting up animal as client.");
			}
		}
		protected override void SetupAsLocalClient()
		{
		}
		protected override void OnClientUpdate()
		{
		}
		/// <summary>
		/// Runs only on the client of the given connection: it spawns a floating indicator with the
		/// item id and amount, then removes the animal from that client's level instance data.
		/// </summary>
		[TargetRpc]
		private void TargetHandleAnimalCollection(NetworkConnection connection, int collectionId, int amount)
		{
			if (_floatingUIManager != null)
			{
				_floatingUIManager.SpawnItemCollectionIndicator(this.transform.position, new ItemTuple
				{
					Id = collectionId,
					Value = amount
				});
			}
			if (_levelInstanceService != null)
			{
				// Reads _stateData, so Setup must have run on this client first.
				_levelInstanceService.RemoveAnimal(_stateData.UniqueId);
			}
		}

		public void Init(CharacterStateData stateData)
		{
			this.Setup(stateData);
			// Taken from _stateData after Setup, which holds the same stateData passed in.
			_uniqueId = _stateData.UniqueId;
			this.GetComponent<AnimalTracker>().SetData(stateData.UniqueId);
		}

		public virtual void Setup(CharacterStateData stateData)
		{
			_stateData = stateData;
			_stateData.CurrentPosition = this.transform.position;
		}

		#region Server Event Subscriptions
		/// <summary>
		/// Caches the AnimalTracker on first read so GetComponent runs only once.
		/// </summary>
		private AnimalTracker _animalTracker
		{
			get
			{
				if (_animalTrackerReference == null)
				{
					_animalTrackerReference = this.GetComponent<AnimalTracker>();
				}
				return _animalTrackerReference;
			}
		}
		private AnimalTracker _animalTrackerReference;
		#endregion

		#region Interactable
		public void Interact(PermissionsType permissions, NetworkIdentity sender)
		{
			Debug.LogError("BaseAnimalBehaviour.Server.Interact called on client.");
		}
		public void EndInteraction(NetworkIdentity sender)
		{
		}
		#endregion

		protected override void SetupAsServer()
		{
		}
		protected override void OnServerUpdate()
		{
		}

	}
}
