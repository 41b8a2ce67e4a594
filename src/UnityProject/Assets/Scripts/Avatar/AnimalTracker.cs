/*
 * Links an animal's synced unique id to its BaseAnimalBehaviour in the NPC manager during client
 * setup, and removes that entry when the object is destroyed. SetData must run before the id
 * syncs, or registration uses the default id.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(BaseAnimalBehaviour))]
	public class AnimalTracker : NetworkedAvatarMonoBehaviour
	{
		/// <summary>
		/// Set through SetData and synced to clients, who use it as the key both when registering
		/// and when unregistering.
		/// </summary>
		[SyncVar]
		private long _uniqueId;

		protected override void OnClientUpdate()
		{
		}
		protected override void OnServerUpdate()
		{
		}
		protected override void SetupAsClient(bool localClientReady)
		{
			if (_npcManager != null)
			{
				_npcManager.RegisterTrackedAnimal(_uniqueId, this.GetComponent<BaseAnimalBehaviour>());
			}
		}
		protected override void SetupAsLocalClient()
		{
		}
		protected override void SetupAsServer()
		{
		}

		public void SetData(long uniqueId)
		{
			_uniqueId = uniqueId;
		}

		private void OnDestroy()
		{
			if (_npcManager != null)
			{
				_npcManager.UnregisterTrackedAnimal(_uniqueId);
			}
		}
	}
}
