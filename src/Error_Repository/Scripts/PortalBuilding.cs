/*
 * Drives a portal's animator. It tracks the current player through the static PlayerChanged event
 * and each frame sets the Nearby flag when that player is within _nearbyAnimationTriggerRange.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar {
	public class PortalBuilding : BaseBuilding {
		[SerializeField]
		private float _nearbyAnimationTriggerRange = 7.5f;

		private IPlayer _player;

		protected override PermissionsType _requiredPermissionsForBuildingUI {
			get {
				return PermissionsType.VISIT | PermissionsType.OWN;
			}
		}

		private void Start() {
			if (_playerSpawner != null) {
				OnPlayerChanged(_playerSpawner.Player);
			}
			// The static subscription is removed in OnDestroy; without that, the destroyed
			// building would still receive player changes.
			PlayerSpawner.PlayerChanged += OnPlayerChanged;
		}

		private void Update() {
			if (_animator == null) {
				return;
			}

			if(_player == null) {
				return;
			}

			// Compares squared distances to avoid a square root; the default range of 7.5 compares
			// against 56.25.
			_animator.SetBool("Nearby", Vector3.SqrMagnitude(_player.transform.position - transform.position) <= _nearbyAnimationTriggerRange * _nearbyAnimationTriggerRange);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			PlayerSpawner.PlayerChanged -= OnPlayerChanged;
		}

		public void TriggerPortalEffect() {
			AnimatorUtils.SetTrigger(_animator, "PortalEffect");
		}

		private void OnPlayerChanged(IPlayer player) {
			_player = player;
		}

		protected override void HandleAdditionalInitialization(bool isNewBuilding) {
		}

		private void UNetVersion() {
		}

		/// <summary>
		/// Network serialization only delegates to the base building.
		/// </summary>
		override public bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
			bool wroteSyncVar = base.OnSerialize(writer, forceAll);
			return wroteSyncVar;
		}

		override public void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
			base.OnDeserialize(reader, initialState);
		}
	}
}
