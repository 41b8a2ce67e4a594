/*
 * Shows a debug readout of frame rate, frame time, heap use and network latency. Update adds up
 * every frame's time. Each _debugLabelUpdateInterval seconds it rewrites the label and colors it
 * against limits derived from Application.targetFrameRate. Those limits are recomputed whenever
 * the target changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;

namespace DraroZo.Avatar.UI
{
	using DraroZo.Avatar.Utils;

	public class DebugHUD : AvatarMonoBehaviour
	{
		[SerializeField]
		private float _debugLabelUpdateInterval = 0.5f;
		/// <summary>
		/// Both thresholds are fractions of the target frame rate. With a target of 60, rates at or
		/// below 30 show the low color, rates at or below 51 the medium color, and anything higher
		/// the high color.
		/// </summary>
		[SerializeField]
		[Range(0,1)]
		private float _lowFPSThreshold          = 0.5f;
		[Range(0,1)]
		[SerializeField]
		private float _mediumFPSThreshold       = 0.85f;
		[SerializeField]
		private Color _highFPSColor				= Color.green;
		[SerializeField]
		private Color _mediumFPSColor			= Color.yellow;
		[SerializeField]
		private Color _lowFPSColor              = Color.red;
		
		[SerializeField]
		private TextMeshProUGUI _debugLabel;

		const string DEBUG_TEXT_FORMAT			= "{0:0}fps / {1:0}fps\n{2:0.0}ms (Average {3:0.0} ms)\n{4:0.0}MB\nLatency {5:0.0}ms";
		private float _totalRefreshTime;
		/// <summary>
		/// The sum and count are never reset, so the reported average covers every frame since
		/// Start, not just the last interval.
		/// </summary>
		private int _averageRefreshTimeCounter;
		private Color _originalColor;
		private float _debugLabelUpdateTimer;

		private float _applicationTargetFrameRate;
		private float _lowFPSLimit;
		private float _mediumFPSLimit;
		private float _currentRefreshTime;
		private float _averageRefreshTime;
		private float _currentFPS;

		void Start()
		{
			if(_debugLabel == null)
			{
				_debugLabel = gameObject.GetComponentInChildren<TextMeshProUGUI>();	
			}

			if(_debugLabel != null)
			{
				_originalColor = _debugLabel.color;
			}

			_averageRefreshTimeCounter = 0;
			_totalRefreshTime = 0.0f;

			// A target of -1 makes both limits negative, so every frame rate shows the high color.
			_applicationTargetFrameRate = Application.targetFrameRate;
			_lowFPSLimit = _applicationTargetFrameRate * _lowFPSThreshold;
			_mediumFPSLimit = _applicationTargetFrameRate * _mediumFPSThreshold;	
		}

		private void Update()
		{
			if(_applicationTargetFrameRate != Application.targetFrameRate)
			{
				_applicationTargetFrameRate = Application.targetFrameRate;
				_lowFPSLimit = _applicationTargetFrameRate * _lowFPSThreshold;
				_mediumFPSLimit = _applicationTargetFrameRate * _mediumFPSThreshold;	
			}

			_debugLabelUpdateTimer -= Time.deltaTime;
			
			_currentRefreshTime = Time.deltaTime * 1000.0f;	
			_currentRefreshTime = Mathf.Max(_currentRefreshTime, 0);
			
			#region Averaging refresh time
			_totalRefreshTime += _currentRefreshTime;
			_averageRefreshTimeCounter++;
			#endregion

			// The timer starts at 0, so the first frame writes the label at once.
			if (_debugLabelUpdateTimer <= 0)
			{
				// FPS comes from the single frame on which the label refreshes, not from an
				// average over the interval.
				_currentFPS = 1.0f / Time.deltaTime;
				_currentFPS = Mathf.Max(_currentFPS, 0);

				#region Average refresh time calculation
				_averageRefreshTime = _totalRefreshTime / _averageRefreshTimeCounter;
				_averageRefreshTime = Mathf.Max(_averageRefreshTime, 0);
				#endregion				
				
				// Heap bytes divided by 1024 twice give megabytes; latency shows -1 when there is
				// no multiplayer service.
				UIUtils.SetText(_debugLabel, string.Format(DEBUG_TEXT_FORMAT, 
				_currentFPS, 
				_applicationTargetFrameRate,
				_currentRefreshTime, 
				_averageRefreshTime, 
				(float)Profiler.usedHeapSize / 1024.0f / 1024.0f, 
				_multiplayerService != null ? _multiplayerService.Latency : -1));				
				_debugLabelUpdateTimer = _debugLabelUpdateInterval;
				#region Update debug color label
				Color newColor = _highFPSColor;
				if (_currentFPS <= _mediumFPSLimit)
				{
					if(_currentFPS <= _lowFPSLimit)
					{
						newColor = _lowFPSColor;
					}
					else
					{
						newColor = _mediumFPSColor;
					}
				}
				
				UIUtils.SetColor(_debugLabel, newColor);
				#endregion				
			}
		}		
	}
}
