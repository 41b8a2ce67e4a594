using System;
using DraroZo.Avatar.Events;
using UnityEngine;
using UnityEngine.Networking;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Represents a can mine building configuration as available on the server side.
	/// </summary>
	public class CanMineBuilding : ProductionBuilding
	{
		public delegate void CanMineBoostEventHandler(bool boostActive);
		public event CanMineBoostEventHandler BoostStateUpdated;

		#region Private Variables
		private static readonly BuildingStateIdentifier[] _allowedCollectionStates = new BuildingStateIdentifier[]
		{
			BuildingStateIdentifier.PRODUCTION_COMPLETED,
			BuildingStateIdentifier.COLLECTABLES_AVAILABLE,
			BuildingStateIdentifier.OPERATING
		};

		private int _boostGemPrice;

		private DateTime _boostStartTime;
		private DateTime _boostEndTime;

		[SyncVar] private float _boostDuration;
		[SyncVar] private long _boostTimeLeftTicks;

		[SyncVar(hook = "HandleBoostActiveUpdated")] private bool _boostActive;

		/// <summary>
		/// A cached reference to the linked can inventory, i.e. the can inventory within the same program.
		/// </summary>
		private CanInventoryBuilding _canInventory;
		#endregion

		#region Properties
		/// <summary>
		/// The total duration of the boost in seconds.
		/// </summary>
		public float BoostDuration { get { return _boostDuration; } }

		/// <summary>
		/// The time left until the boost is over.
		/// </summary>
		public TimeSpan BoostTimeLeft { get { return new TimeSpan(_boostTimeLeftTicks); } }

		/// <summary>
		/// Indicates if a boost is currently running.
		/// </summary>
		public bool BoostActive { get { return _boostActive; } } 

		#endregion

		#region Overrides
		protected override int _productsRequiredForQuickCollect { get { return 1; } }

		protected override bool AllowUpgrading
		{
			get { return true; }
		}

		/// <summary>
		/// We want the building UI to be visible in this case because
		/// it is an instance to collect the cans that have been mined
		/// </summary>
		protected override bool _showBuildingUIWhenProductsAvailable
		{
			get { return true; }
		}

		protected override void HandleAdditionalInitialization (bool isNewBuilding) 
		{
		}

		protected override void UpdateAnimators () 
		{
			base.UpdateAnimators();
			
			if(_playerDataService != null)
			{
				AnimatorUtils.SetFloat(_buildingMeshAnimator, "Capacity", _currentProgress);
			}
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

		public void StartBoost (NetworkConnection sender)
		{
		}

		private void HandleBoostStartTime(DateTime time)
		{
			_boostStartTime = time;
			_boostEndTime = _boostStartTime;

			if (time.Ticks > 0)
			{
				_boostEndTime = _boostEndTime.AddSeconds(_boostDuration);
			}

			HandleBoostState();
		}

		private void HandleBoostState()
		{
			_boostTimeLeftTicks = (_boostEndTime - DateTime.UtcNow).Ticks;
			_boostActive = _boostTimeLeftTicks > 0;
		}

		private void HandleBoostActiveUpdated(bool boostActive)
		{
			_boostActive = boostActive;

			AnimatorUtils.SetBool(_animator, "BoostActive", _boostActive);

			if (BoostStateUpdated != null)
			{
				BoostStateUpdated(boostActive);
			}

		}
	}
	#endregion
}
