/*
 * Extends a production building with animals. The accepted animal item, the capacity and the
 * current count are networked SyncVars. One cached animal object per animal slot is shown or
 * hidden to match the count. Visuals refresh when a state change is reported, or on clients
 * through RpcUpdateAnimalVisuals, which derives the state from _stateData. For ANIMALS, a
 * dedicated missing-animals popup replaces the base missing-materials popup, and AnimalItemAllowed
 * decides which drops the building accepts.
 */
using UnityEngine;
using UnityEngine.Networking;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar 
{
	public class AnimalFarmBuilding : ProductionBuilding, IDragAndDropTarget 
	{
		#region Unity Inspector Fields

		[SerializeField]
		private CachedAnimalObject[] _cachedAnimalObjects;

		#endregion Unity Inspector Fields

		#region Nested Classes

		[System.Serializable]
		private class CachedAnimalObject
		{
			public GameObject AnimalObject;
			public Animator Animator;
		}

		#endregion Nested Classes

		#region Events

		public delegate void AnimalAmountEventHandler(int updatedAnimalAmount, int remainingCapacity);

		[SyncEvent]
		public event AnimalAmountEventHandler EventAnimalAmountUpdated;

		#endregion Events

		#region Getters

		public ItemIdentifier AcceptedAnimalItem
		{
			get { return (ItemIdentifier)_acceptedAnimalItem; }
		}

		public int AnimalCapacity
		{
			get { return _animalCapacity; }
		}

		public int AnimalAmount
		{
			get { return _animalAmount; }
		}

		public int RemainingAnimalCapacity
		{
			// Clamped at zero, so 7 animals in a capacity of 5 report 0 remaining rather than -2.
			get { return Mathf.Max(0, AnimalCapacity - AnimalAmount); }
		}

		#endregion Getters

		#region Public Methods

		/// <summary>
		/// Updates the animal visuals whenever the building state changes
		/// </summary>
		/// <param name="oldState"></param>
		/// <param name="newState"></param>
		/// <param name="timeElapsed"></param>
		protected  override void HandleBuildingStateChange(BuildingStateIdentifier oldState, BuildingStateIdentifier newState, System.TimeSpan timeElapsed)
		{
			base.HandleBuildingStateChange(oldState, newState, timeElapsed);

			UpdateAnimalVisuals(newState, AnimalAmount);
		}

		public override void HandleShowMissingMaterialsPopup(MissingMaterialsIdentifier identifier, int[] missingMaterialsParameters, int[] missingItemAmounts, string[] missingItemIconPaths)
		{
			if (identifier == MissingMaterialsIdentifier.ANIMALS)
			{
				// The missing-animals popup needs the first two integers; any further parameters,
				// along with the item amount and icon arrays, are ignored.
				if (missingMaterialsParameters.Length < 2)
				{
					Debug.LogError("Unable to Show Missing Animals Popup, not enough parameters");
					return;
				}
				PopupArgs args = new PopupArgs();
				args.IntArgs.Add(missingMaterialsParameters[0]);
				args.IntArgs.Add(missingMaterialsParameters[1]);
				_buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.MISSING_ANIMALS, args, false);
			}
			else
			{
				base.HandleShowMissingMaterialsPopup(identifier, missingMaterialsParameters, missingItemAmounts, missingItemIconPaths);
			}
		}

		#endregion Public Methods

		#region Private Methods

		[ClientRpc]
		private void RpcUpdateAnimalVisuals(int animalAmount)
		{
			BuildingStateIdentifier state = BuildingStateIdentifier.IDLE;
			// PRODUCTION_COMPLETED takes precedence over OPERATING when both are active. IDLE is
			// used when neither is active.
			if (_stateData.IsStateActive(BuildingStateIdentifier.PRODUCTION_COMPLETED))
			{
				state = BuildingStateIdentifier.PRODUCTION_COMPLETED;
			}
			else if (_stateData.IsStateActive(BuildingStateIdentifier.OPERATING))
			{
				state = BuildingStateIdentifier.OPERATING;
			}
			UpdateAnimalVisuals(state, animalAmount);
		}

		/// <summary>
		/// Updates animal object activity based on the animal amount
		/// </summary>
		private void UpdateAnimalVisuals(BuildingStateIdentifier state, int animalAmount)
		{
			// True means hidden: while the building is under construction or upgrading, every
			// animal object is deactivated whatever the count.
			bool inVisibleState = _stateData.IsStateActive(BuildingStateIdentifier.UNDER_CONSTRUCTION) || _stateData.IsStateActive(BuildingStateIdentifier.UPGRADING);
			for (int i = 0; i < _cachedAnimalObjects.Length; ++i)
			{
				// Only the first animalAmount objects are shown. With 5 cached objects and an
				// amount of 3, indices 0 to 2 are activated and animated, while 3 and 4 are
				// deactivated. An amount above the array length simply shows all of them.
				if (!inVisibleState && i < animalAmount)
				{
					GameObjectUtils.SetGameObjectActive(_cachedAnimalObjects[i].AnimalObject, true);
					switch (state)
					{
						// Each branch sets the other two flags false before setting its own flag
						// true.
						case BuildingStateIdentifier.PRODUCTION_COMPLETED:
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsEating", false);
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsIdle", false);
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsReady", true);
							AnimatorUtils.SetTrigger(_cachedAnimalObjects[i].Animator, "Ready");
							break;

						case BuildingStateIdentifier.OPERATING:
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsReady", false);
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsIdle", false);
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsEating", true);
							break;

						default:
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsReady", false);
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsEating", false);
							AnimatorUtils.SetBool(_cachedAnimalObjects[i].Animator, "IsIdle", true);
							break;
					}
				}
				else
				{
					GameObjectUtils.SetGameObjectActive(_cachedAnimalObjects[i].AnimalObject, false);
				}
			}
		}

		#endregion Private Methods

		#region IDragAndDropTarget Methods

		public bool AnimalItemAllowed(ItemIdentifier item)
		{
			// A drop is accepted only while there is room, the item matches the accepted animal,
			// and the building is idle.
			return AnimalAmount < AnimalCapacity && AcceptedAnimalItem == item && _stateData.IsStateActive(BuildingStateIdentifier.IDLE);
		}

		#endregion IDragAndDropTarget Methods


		#region Private Members

		/// <summary>
		/// Stored as an int and cast to ItemIdentifier by AcceptedAnimalItem.
		/// </summary>
		[SyncVar]
		private int _acceptedAnimalItem;

		[SyncVar]
		private int _animalCapacity;

		[SyncVar]
		private int _animalAmount;

		#endregion
	}
}
