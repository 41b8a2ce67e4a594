/*
 * Plays, stops, resets and emits particle effects chosen by index from a serialized list, where
 * each entry groups several particle systems. Every public call goes through GetEffectData, which
 * checks the index and that the entry has systems, and can stop and clear them first. The play and
 * emit helpers then act on the returned entry and return quietly when it is null. Null slots in an
 * entry's system array are skipped.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class AnimationEffectHandler : MonoBehaviour 
	{
		[SerializeField] private AnimationEffectData[] _effects;


		public void StartEffect(int effectIndex)
		{
			HandleEffectPlay(GetEffectData(effectIndex));
		}

		public void ResetAndStartEffect(int effectIndex)
		{
			HandleEffectPlay(GetEffectData(effectIndex, true));
		}

		public void StopEffect(int effectIndex)
		{
			var effectData = GetEffectData(effectIndex);
			if (effectData == null)
				return;

			foreach (var particleSystem in effectData.ParticleSystems)
			{
				if (particleSystem == null)
					continue;

				particleSystem.Stop();
			}
		}

		public void StopAndResetEffect(int effectIndex)
		{
			// Only the reset side effect of GetEffectData is wanted here; the returned entry is
			// discarded, leaving its systems stopped and cleared.
			GetEffectData(effectIndex, true);
		}

		public void EmitEffect(int effectIndex)
		{
			HandleEffectEmit(GetEffectData(effectIndex));
		}

		public void ResetAndEmitEffect(int effectIndex)
		{
			HandleEffectEmit(GetEffectData(effectIndex, true));
		}

		private AnimationEffectData GetEffectData(int effectIndex, bool resetParticleSystems = false)
		{
			// Out-of-range indexes and entries without systems are logged and yield null, which
			// every caller treats as "do nothing".
			if (_effects == null || effectIndex < 0 || effectIndex >= _effects.Length)
			{
				Debug.LogError(string.Format("AnimationEffectHandler -- Unable to get an effect with index {0}", effectIndex), gameObject);
				return null;
			}

			var effectData = _effects[effectIndex];

			if (effectData.ParticleSystems == null || effectData.ParticleSystems.Length == 0)
			{
				Debug.LogError(string.Format("AnimationEffectHandle -- No Particle System found for an effect with index {0}", effectIndex), gameObject);
				return null;
			}

			if (resetParticleSystems)
			{
				foreach (var particleSystem in effectData.ParticleSystems)
				{
					if (particleSystem == null)
						continue;

					particleSystem.Stop();
					particleSystem.Clear();
				}
			}

			return effectData;
		}

		private void HandleEffectPlay(AnimationEffectData effectData)
		{
			if (effectData == null)
				return;

			foreach (var particleSystem in effectData.ParticleSystems)
			{
				// Only systems that are not already playing get Play.
				if (particleSystem == null || particleSystem.isPlaying)
					continue;

				particleSystem.Play();
			}
		}

		private void HandleEffectEmit(AnimationEffectData effectData)
		{
			if (effectData == null)
				return;

			int emitCount = 0;

			for (int i = 0; i < effectData.ParticleSystems.Length; i++)
			{
				if (effectData.ParticleSystems[i] == null)
					continue;

				// A positive per-system count wins, otherwise DefaultEmitCount applies; e.g.
				// counts {0, 25} with default 10 over three systems emit 10, 25 and 10.
				if (effectData.EmitCountPerSystem != null
					&& i < effectData.EmitCountPerSystem.Length
					&& effectData.EmitCountPerSystem[i] > 0)
				{
					emitCount = effectData.EmitCountPerSystem[i];
				}
				else
				{
					emitCount = effectData.DefaultEmitCount;
				}

				effectData.ParticleSystems[i].Emit(emitCount);
			}
		}

		[Serializable]
		private class AnimationEffectData
		{
			public ParticleSystem[] ParticleSystems;
			public int[] EmitCountPerSystem;
			public int DefaultEmitCount = 10;
		}
	}
}
