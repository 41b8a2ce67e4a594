/*
 * Switches a button between its available and unavailable groups from onboarding progress, and
 * tracks through the feature manager whether its feature is unlocked. Start registers with the
 * manager, subscribes to onboarding quest updates and evaluates once immediately; OnDestroy undoes
 * both.
 */
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using DraroZo.Services.FeatureManager;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar{
    public class ActivityFeedButtonUpdater : AvatarMonoBehaviour, IProgressionControlled {
		[SerializeField]
		private GameObject _buttonAvailableGroup = null;
		[SerializeField]
		private GameObject _buttonUnavailableGroup = null;
		[SerializeField]
		private FeatureUnlockIdentifier _requiredProgressionId = 0;
		[SerializeField]
		private GameObject _notificationGroup = null;
		[SerializeField]
		private GameObject _questNotificationGroup = null;
		[SerializeField]
		private TextMeshProUGUI _unreadMessagesLabel = null;
		[SerializeField]
		private List<ActivityFeedDataTypeIdentifier> _activityFeedObjectTypesToIgnore;

		[Header("Onboarding Controls")]
		[SerializeField]
		private OnboardingQuestStageTuple _onboardingRequirement = null;
		/// <summary>
		/// Latches: once true, OnOnboardingQuestUpdated no longer re-evaluates anything.
		/// </summary>
		private bool _onboardingAvailable = false;    

		private bool _featureAvailable;
		
		public FeatureUnlockIdentifier RequiredProgressionId { get { return _requiredProgressionId; } }
		
		private void Start()
		{
			Register();
			PlayerDataService.OnboardingQuestUpdated += OnOnboardingQuestUpdated;
			// Passes null to compute the initial state; the handler never reads its argument.
			OnOnboardingQuestUpdated (null);
		}
		
		private void OnDestroy()
		{
			PlayerDataService.OnboardingQuestUpdated -= OnOnboardingQuestUpdated;
			Unregister();
		}

		private void HandleOnboardingAvailability(bool available)
		{
			_onboardingAvailable = available;
			_buttonAvailableGroup.SetGameObjectActive (available);
			_buttonUnavailableGroup.SetGameObjectActive (!available);
		}


		private void OnOnboardingQuestUpdated (OnboardingQuestStateData stateData)
		{
			if (_onboardingAvailable == false) {
				// Any instance type other than HOME makes the button available without checking
				// the quest stage; with neither service present, nothing changes.
				if (_levelInstanceService != null && _levelInstanceService.CurrentInstanceType != InstanceType.HOME) {
					HandleOnboardingAvailability(true);
				} else if (_onboardingManager != null) {
					HandleOnboardingAvailability(_onboardingManager.IsQuestStageValid (_onboardingRequirement));
				}
			}
		}
		
		public void Register()
		{
			if (_featureManager == null)
			{
				Debug.LogError("BaseButton -- No access to Feature Manager");
				// Without a feature manager, the feature is treated as unlocked.
				_featureAvailable = true;
				return;
			}

			_featureManager.Register(this);
			// Checked against the player's current level; OnFeatureUnlocked can later set the flag
			// to true but never clears it.
			_featureAvailable = _featureManager.IsFeatureUnlocked(_requiredProgressionId, _playerDataService.PlayerLevel);
		}
		
		public void Unregister()
		{
			if (_featureManager != null)
			{
				_featureManager.Unregister(this);
			}
		}
		
		public void OnFeatureUnlocked(FeatureUnlockIdentifier unlockedFeature)
		{
			if (unlockedFeature == _requiredProgressionId)
			{
				_featureAvailable = true;
			}
		}
	}
}
