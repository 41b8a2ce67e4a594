/*
 * Drives the can storage mesh animation from a fill fraction that the server writes into a synced
 * field. A client applies the value once when it is set up and again through the sync hook on each
 * change, and both paths end in the same animator call on the "Capacity" float.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Represents a can storage building configuration as available on the server side.
	/// </summary>
	public class CanInventoryBuilding : BaseBuilding
	{
		#region Private Variables

		private int _itemCapacity;

		[SyncVar(hook = "HandleCapacityPercentageUpdated")]
		private float _capacityPercentage;

		#endregion

		#region Overrides

		protected override bool AllowUpgrading
		{
			get { return true; }
		}

		protected override void SetupAsClient(bool localClientReady)
		{
			base.SetupAsClient(localClientReady);

			// Applies the value that arrived with the initial state, because the hook only reacts
			// to later updates.
			HandleCanStorageStateAnimation();
		}

		protected override void HandleAdditionalInitialization(bool isNewBuilding)
		{
		}
		
		protected override void UpdateVisuals()
		{
			base.UpdateVisuals();

			//HACK: this way the progress bar is not shown
			if (_buildingCanvas != null && _stateData != null && !_stateData.IsStateActive(BuildingStateIdentifier.UPGRADING))
			{
				_buildingCanvas.ToggleProgressBar(false);
				_buildingCanvas.ToggleTimer(false);
			}
		}

		#endregion

		#region Methods

		private void HandleCanStorageStateAnimation()
		{			
			AnimatorUtils.SetFloat(_buildingMeshAnimator, "Capacity", _capacityPercentage);
		}

		private void HandleCapacityPercentageUpdated(float capacityPercentage)
		{
			// With a hook set, the new value is handed to this method instead of being written to
			// the field, so it has to be stored here before the animator reads it.
			_capacityPercentage = capacityPercentage;

			HandleCanStorageStateAnimation();
		}

		#endregion
	}
}
