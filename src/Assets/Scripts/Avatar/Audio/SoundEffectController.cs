/*
 * Maps sound effect identifiers set in the inspector to audio events and plays them at a given
 * transform through the inherited audio controller. Init must run first to build the lookup; until
 * then every play request is silently ignored.
 */
using System.Collections.Generic;

using UnityEngine;

using DraroZo.Avatar.Audio;

namespace DraroZo.Avatar
{
	public class SoundEffectController : AvatarMonoBehaviour
	{
		[SerializeField] SoundEffect[] _soundEffects = new SoundEffect[0];

		Dictionary<SoundEffectIdentifier, SoundEffect> _soundEffectLookup = new Dictionary<SoundEffectIdentifier, SoundEffect>();

		public void Init()
		{
			for (int i = 0; i < _soundEffects.Length; i++)
			{
				// When two entries share an id, the first one is kept and later ones are skipped.
				if (_soundEffectLookup.ContainsKey(_soundEffects[i].Id))
				{
					continue;
				}

				_soundEffectLookup.Add(_soundEffects[i].Id, _soundEffects[i]);
			}
		}

		public void PlaySoundEffect(SoundEffectIdentifier id, Transform source)
		{
			SoundEffect soundEffectAudio;
			if (!_soundEffectLookup.TryGetValue(id, out soundEffectAudio))
			{
				return;
			}

			_audioController.PlayAudio(source, soundEffectAudio.Event);
		}

		[System.Serializable]
		class SoundEffect
		{
			public SoundEffectIdentifier Id;
			public AudioEventTuple Event;
		}
	}
}
