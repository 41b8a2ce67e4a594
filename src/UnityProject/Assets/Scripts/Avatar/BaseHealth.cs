/*
 * Keeps networked current and maximum health and shows them in a floating healthbar on clients.
 * Init sets both values and stores damage and death callbacks. Client setup spawns the healthbar
 * from the prefab under its parent, and the current-health SyncVar hook pushes later changes into
 * it. The healthbar is destroyed along with this component.
 */
using DraroZo.Avatar.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	public class BaseHealth : NetworkedAvatarMonoBehaviour
	{
		[SerializeField]
		private FloatingHealthbar _healthbarPrefab;
		[SerializeField]
		private Transform _healthbarParent;
		private FloatingHealthbar _healthbar;
		/// <summary>
		/// A SyncVar hook replaces the automatic assignment on clients, so OnCurrentHealthUpdated
		/// must store the value itself.
		/// </summary>
		[SyncVar(hook = "OnCurrentHealthUpdated")]
		private int _currentHealth;
		public int CurrentHealth
		{
			get
			{
				return _currentHealth;
			}
		}
		[SyncVar]
		private int _maxHealth;
		public int MaxHealth
		{
			get
			{
				return _maxHealth;
			}
		}
		private HealthEventHandler _onDamageCallback;
		private HealthEventHandler _onDeathCallback;

		protected override void SetupAsClient(bool localClientReady)
		{
			this.Setup();
		}
		protected override void SetupAsLocalClient()
		{
		}
		protected override void SetupAsServer()
		{
		}

		protected override void OnClientUpdate()
		{
		}
		protected override void OnServerUpdate()
		{
		}

		private void OnDestroy()
		{
			if (_healthbar != null)
			{
				Object.Destroy(_healthbar.gameObject);
			}
		}

		public void Init(int maxHealth, HealthEventHandler onDamageCallback, HealthEventHandler onDeathCallback)
		{
			// Without both references Init returns before setting anything, so both health values
			// stay at zero and no callbacks are stored.
			if (_healthbarParent == null || _healthbarPrefab == null)
			{
				Debug.LogError("BaseHealth -- Missing references");
				return;
			}
			_maxHealth = maxHealth;
			_currentHealth = maxHealth;
			_onDamageCallback = onDamageCallback;
			_onDeathCallback = onDeathCallback;
		}

		private void Setup()
		{
			_healthbar = Object.Instantiate(_healthbarPrefab, _healthbarParent.position, Quaternion.identity, _healthbarParent);
			_healthbar.Setup(_healthbarParent, false);
			_healthbar.SetHealth(_maxHealth, _currentHealth);
		}
		private void OnCurrentHealthUpdated(int currentHealth)
		{
			_currentHealth = currentHealth;
			// Before Setup creates the healthbar, only the field changes; Setup then shows the
			// latest value.
			if (_healthbar != null)
			{
				_healthbar.UpdateHealth(_currentHealth);
			}
		}
	}
}
