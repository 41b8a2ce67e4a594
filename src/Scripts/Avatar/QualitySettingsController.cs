/*
 * Applies one of a set of inspector-configured graphics presets and remembers the choice in
 * PlayerPrefs under "GraphicsQuality". Init builds an Id lookup, restores the saved preset or
 * falls back to the first configured one, and applies it. Applying a preset swaps shader keywords,
 * optionally switches the Unity quality level, sets frame rate and shadows, and raises a static
 * event. The current preset's keywords are disabled again when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar 
{
	public class QualitySettingsController : AvatarMonoBehaviour 
	{
		public delegate void QualitySettingEventHandler(QualitySettingIdentifier setting);
		public static event QualitySettingEventHandler CurrentQualityChanged;

		[Serializable]
		private class QualitySetting
		{
			public QualitySettingIdentifier Id;
			public int TargetFramerate;
			public ShadowQuality ShadowQuality;
			/// <summary>
			/// Global shader keywords enabled while this preset is current.
			/// </summary>
			public string[] ShaderKeywords = new string[] { };

			/// <summary>
			/// A negative index leaves Unity's quality level unchanged.
			/// </summary>
			public int QualityLevelIndex = -1;

			public void RegisterShaderKeywords()
			{
				for(int gx = 0; gx < ShaderKeywords.Length; gx++)
				{
					Shader.EnableKeyword(ShaderKeywords[gx]);
				}
			}

			public void UnregisterShaderKeywords()
			{
				for(int gx = 0; gx < ShaderKeywords.Length; gx++)
				{
					Shader.DisableKeyword(ShaderKeywords[gx]);
				}
			}
		}

		[SerializeField]
		private QualitySetting[] _qualitySettings = new QualitySetting[] { };
		/// <summary>
		/// Filled by Init; when two presets share an Id, the later one wins.
		/// </summary>
		private Dictionary<QualitySettingIdentifier, QualitySetting> _qualitySettingLookup = new Dictionary<QualitySettingIdentifier, QualitySetting>();

		private QualitySetting _currentQualitySetting;
		public QualitySettingIdentifier CurrentQualitySetting
		{
			get { return (_currentQualitySetting != null) ? _currentQualitySetting.Id : QualitySettingIdentifier.NONE; }
		}

		/// <summary>
		/// Must run before SetQualitySetting, which ignores every id missing from the lookup.
		/// </summary>
		public void Init()
		{
			if(_qualitySettingLookup == null)
			{
				_qualitySettingLookup = new Dictionary<QualitySettingIdentifier, QualitySetting>();
			}

			int defaultQualitySetting = -1;
			for(int gx = 0; gx < _qualitySettings.Length; gx++)
			{
				// The default is the first preset whose Id is non-negative; with no presets it
				// stays -1 and nothing gets applied.
				if(defaultQualitySetting < 0)
				{
					defaultQualitySetting = (int)_qualitySettings[gx].Id;
				}

				_qualitySettingLookup[_qualitySettings[gx].Id] = _qualitySettings[gx];
			}

			// A saved id that is no longer configured is passed on, and SetQualitySetting then
			// leaves everything unchanged.
			QualitySettingIdentifier currentQualityId = (QualitySettingIdentifier)PlayerPrefs.GetInt("GraphicsQuality", defaultQualitySetting);
			if(currentQualityId == QualitySettingIdentifier.NONE)
			{
				currentQualityId = (QualitySettingIdentifier)defaultQualitySetting;
			}

			SetQualitySetting(currentQualityId);
		}

		private void OnDestroy()
		{
			if(_currentQualitySetting != null)
			{
				_currentQualitySetting.UnregisterShaderKeywords();
			}
		}

		public void SetQualitySetting(QualitySettingIdentifier qualitySettingId)
		{
			QualitySetting qualitySetting;

			if(!_qualitySettingLookup.TryGetValue(qualitySettingId, out qualitySetting))
			{
				return;
			}
			
			if(_currentQualitySetting != null)
			{
				// Re-selecting the current preset does nothing and raises no event.
				if(_currentQualitySetting.Id == qualitySetting.Id)
				{
					return;
				}

				// Old keywords are disabled before new ones are enabled, so keywords shared by
				// both presets end up enabled.
				_currentQualitySetting.UnregisterShaderKeywords();
			}

			if(qualitySetting.QualityLevelIndex >= 0)
			{
				QualitySettings.SetQualityLevel(qualitySetting.QualityLevelIndex);
			}

			Application.targetFrameRate = qualitySetting.TargetFramerate;
			QualitySettings.shadows = qualitySetting.ShadowQuality;

			qualitySetting.RegisterShaderKeywords();

			_currentQualitySetting = qualitySetting;
			// Saved so the next Init restores this preset.
			PlayerPrefs.SetInt("GraphicsQuality", (int)qualitySetting.Id);

			if(CurrentQualityChanged != null)
			{
				CurrentQualityChanged(qualitySetting.Id);
			}
		}
	}
}
