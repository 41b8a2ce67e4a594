/*
 * A floating health bar drawn as one block per health point. SetHealth sizes the pool of blocks
 * and UpdateHealth fades them, so SetHealth must be called first.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class FloatingHealthbar : BaseFloatingUIItem
	{
		[SerializeField]
		private Image _healthBlockPrefab = null;
		[SerializeField]
		private Transform _healthBlockParent = null;

		private List<Image> _spawnedHealthBlocks;

		public void SetHealth(int maxHealth, int currentHealth)
		{
			if (_spawnedHealthBlocks == null)
			{
				_spawnedHealthBlocks = new List<Image>();
			}

			// The pool only grows. A later, smaller maxHealth keeps the existing blocks, and
			// UpdateHealth still runs over all of them.
			while (_spawnedHealthBlocks.Count < maxHealth)
			{
				Image block = Instantiate(_healthBlockPrefab);
				if (block != null)
				{
					block.SetParent(_healthBlockParent, false);
					_spawnedHealthBlocks.Add(block);
				}
				else
				{
					Debug.LogError("FloatingHealthbar -- Failed to Spawn Health Block");
					// Stops on a failed spawn, so the bar may have fewer blocks than maxHealth.
					break;
				}
			}

			UpdateHealth(currentHealth);
		}

		public void UpdateHealth(int health)
		{
			if (_spawnedHealthBlocks == null)
			{
				Debug.LogError("FloatingHealthbar -- Failed to Update Health. Did you call SetHealth before calling UpdateHealth?");
				return;
			}

			for (int i = 0; i < _spawnedHealthBlocks.Count; i++)
			{
				// With 5 blocks and health 3, blocks 0–2 are opaque and 3–4 are transparent.
				// Health of 0 or less hides all of them.
				_spawnedHealthBlocks[i].SetAlpha(i < health ? 1.0f : 0.0f);
			}
		}
	}
}
