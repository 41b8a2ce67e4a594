/*
 * Registers itself with the nearest AreaHandler up the hierarchy and answers spawn requests by
 * picking a slot transform that lies near the navigation mesh. GetSpawnPosition starts at a random
 * slot and walks the slots in wrap-around order. It returns the first slot position that
 * NavMesh.SamplePosition accepts within a 2 unit radius.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

namespace DraroZo.Avatar
{
	public class Spawnpoint : AvatarMonoBehaviour
	{
		[SerializeField] List<int> _spawnTypes;
		[SerializeField] Transform[] _spawnSlots;

		void Start()
		{
			AreaHandler areaHandler = GetComponentInParent<AreaHandler>();
			if (areaHandler == null)
			{
				Debug.LogWarning("Spawnpoint -- Could not find Area Handler");
				return;
			}

			areaHandler.RegisterSpawnpoint(this);
		}

		public bool GetSpawnPosition(int spawnType, out Vector3 spawnPosition)
		{
			spawnPosition = Vector3.zero;

			// First see if our area supports this spawn type
			if (!SpawnTypeSupported(spawnType))
			{
				return false;
			}

			if (_spawnSlots == null || _spawnSlots.Length == 0)
			{
				return false;
			}

			NavMeshHit hit;
			int resolution = 32;
			int startIndex = Random.Range(0, _spawnSlots.Length);
			int targetIndex = startIndex;

			Transform currentSlot = _spawnSlots[startIndex];

			do
			{
				currentSlot = _spawnSlots[startIndex];

				// Take 32 samples within our area, find a valid navmesh spot
				for (int i = resolution; i > 0; i--)
				{
					if (NavMesh.SamplePosition(currentSlot.position, out hit, 2f, NavMesh.AllAreas))
					{
						spawnPosition = currentSlot.position;

						return true;
					}
				}

				// Wraps past the last slot, so with 3 slots and a start of 2 the order is 2, 0, 1,
				// and the loop stops on coming back to 2.
				startIndex = (startIndex + 1) % _spawnSlots.Length;
			}
			while (startIndex != targetIndex);

			return false;
		}

		bool SpawnTypeSupported(int spawnType)
		{
			return _spawnTypes != null && _spawnTypes.Contains(spawnType);
		}
	}
}
