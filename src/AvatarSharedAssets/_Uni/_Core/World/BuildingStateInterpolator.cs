/*
 * Tracks the progress of a building state, either from a fixed start time and duration or, when a
 * building with the given id is found, from the progress updates that building pushes.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class BuildingStateInterpolator
	{
		public long BuildingUniqueId { get; private set; }
		public BuildingStateIdentifier StateId { get; private set; }
		public float StateDuration { get; private set; }
		public DateTime StateStartTime { get; private set; }
		public TimeSpan TimeLeft { get; private set; }
		public float Progress
		{
			get
			{
				if (StateDuration <= 0)
				{
					return 0;
				}
				
				// For example, a duration of 100 s with 25 s left gives 1 - 0.25 = 0.75.
				return 1 - Mathf.Clamp01((float) TimeLeft.TotalSeconds / StateDuration);
			}
		}
		
		private BaseBuilding _buildingReference;
		
		private DateTime _stateEndTime;
		
		public BuildingStateInterpolator(long uniqueId, BuildingStateIdentifier stateId, DateTime stateStartTime, float stateDuration)
		{
			StateId = stateId;
			StateStartTime = stateStartTime;
			StateDuration = stateDuration;
			_stateEndTime = StateStartTime.AddSeconds(StateDuration);
			BuildingUniqueId = uniqueId;

			_buildingReference = BaseBuilding.GetBuildingWithUniqueId(uniqueId);
			
			if (_buildingReference != null)
			{
				_buildingReference.BuildingProgressUpdate += OnBuildingProgressUpdate;
				// A duration of -1 keeps UpdateState returning false and Progress returning 0
				// until the first progress update supplies real timing.
				StateDuration = -1;
			}
		}

		public bool UpdateState()
		{
			if (StateDuration <= 0)
			{
				return false;
			}

			// Compared against UTC time, so the start time must be in UTC; returns true once the
			// end time has passed.
			TimeLeft = _stateEndTime - DateTime.UtcNow;
			return TimeLeft.TotalSeconds <= 0;
		}

		private void OnBuildingProgressUpdate(float currentProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
		{
			TimeLeft = timeRemaining;
			StateStartTime = DateTime.UtcNow.Subtract(timeElapsed);
			_stateEndTime = DateTime.UtcNow.Add(timeRemaining);
			// Rebuilds start, end and duration from the reported elapsed and remaining times.
			StateDuration = (float) (_stateEndTime - StateStartTime).TotalSeconds;
		}

		~BuildingStateInterpolator()
		{
			if (_buildingReference != null)
			{
				_buildingReference.BuildingProgressUpdate -= OnBuildingProgressUpdate;
			}
		}
	}
}
