/*
 * Drives an animal's idle, roaming and eating cycle through its NPCMotor and mirrors the eating
 * flag to clients' animators. ChangeState sets a motor action and random timers for the new state,
 * sends the state to clients by RPC, then writes the motor destination and current position into
 * the shared CharacterStateData. Setup first runs the base version, which stores the state data,
 * then places the motor and points it at the stored target.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(NPCMotor))]
	public class AnimalWandering : BaseAnimalBehaviour
	{
		[SerializeField]
		[Header("Wandering")]
		private float _stoppingDistance = 1;
		[SerializeField]
		private float _minStandTime = 3;
		[SerializeField]
		private float _maxStandTime = 6;
		[SerializeField]
		private float _minRange = 6;
		[SerializeField]
		private float _maxRange = 15;
		[SerializeField]
		private bool _eatAtRandom = true;
		[SerializeField]
		private float _minEatingInterval = 5;
		[SerializeField]
		private float _maxEatingInterval = 15;

		private NPCMotor _motor;
		[SerializeField]
		private Animator _animator;
		private AnimalState _animalState;
		/// <summary>
		/// With the defaults, _animalStateTimer gets a stand time between 3 and 6 seconds and
		/// _eatingTimer an interval between 5 and 15 seconds.
		/// </summary>
		private float _animalStateTimer;
		private float _eatingTimer;
		private Vector3 _centerPosition;

		[ClientRpc]
		private void RpcHandleAnimalStateChange(int animalState, Vector3 targetPosition)
		{
			// IsEating is true only for EATING; IDLE and ROAMING both clear it.
			AnimatorUtils.SetBool(_animator, "IsEating", animalState == (int)AnimalState.EATING);
		}

		private void Awake()
		{
			if (_animator == null)
			{
				_animator = this.GetComponentInChildren<Animator>();
			}
			AnimatorUtils.SetBool(_animator, "IsIdle", true);
			_motor = this.GetComponent<NPCMotor>();
		}

		private void OnDestroy()
		{
		}

		public override void Setup(CharacterStateData stateData)
		{
			base.Setup(stateData);
			// base.Setup has already overwritten CurrentPosition with this transform's position,
			// so the warp uses that value before heading to the stored target.
			_motor.WarpTo(stateData.CurrentPosition);
			_motor.SetDestination(stateData.TargetPosition);
		}
		protected override void SetupAsServer()
		{
			Debug.LogError("AnimalWandering.SetupAsServer called on client.");
		}
		protected override void OnServerUpdate()
		{
			Debug.LogError("AnimalWandering.OnServerUpdate called on client.");
		}

		private void ChangeState(AnimalState state)
		{
			_animalState = state;
			switch (state)
			{
				case AnimalState.EATING:
					_motor.Stop();
					_animalStateTimer = Random.Range(_minStandTime, _maxStandTime);
					_eatingTimer = Random.Range(_minEatingInterval, _maxEatingInterval);
					break;
				case AnimalState.IDLE:
					_motor.Stop();
					_animalStateTimer = Random.Range(_minStandTime, _maxStandTime);
					break;
				case AnimalState.ROAMING:
					// ROAMING sets no timer; the motor gets _centerPosition and the range limits,
					// 6 and 15 with the defaults, to choose its destination.
					_motor.SetRandomDestination(_centerPosition, _minRange, _maxRange);
					break;
			}
			RpcHandleAnimalStateChange((int)_animalState, _motor.CurrentDestination);
			// Runs after the motor call so the stored target matches the destination chosen above.
			UpdateNPCPositionData();
		}

		private void UpdateNPCPositionData()
		{
			// _stateData stays null until Setup runs, and without it nothing is recorded.
			if (_stateData != null)
			{
				_stateData.TargetPosition = _motor.CurrentDestination;
				_stateData.CurrentPosition = this.transform.position;
			}
		}

		private enum AnimalState
		{
			IDLE,
			ROAMING,
			EATING
		}
	}
}
