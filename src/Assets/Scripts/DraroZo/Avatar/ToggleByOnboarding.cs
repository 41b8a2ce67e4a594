/*
 * Hides its GameObject once a chosen onboarding quest is complete, either in Awake or when the
 * completion event for that quest arrives. Without a player data service the object stays active
 * and does not listen.
 */
using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;
using UnityEngine;
using Serialization = UnityEngine.Serialization;

namespace DraroZo.Avatar
{
    public class ToggleByOnboarding : AvatarMonoBehaviour
    {
        #region *** Editor Exposed ***
        [SerializeField]
        [Serialization.FormerlySerializedAs("OnboardingPhase")]
        private OnboardingQuestIdentifier _onboardingPhaseId;
        #endregion

        #region *** Monobehaviour ***

        private void Awake ()
        {
            if (_playerDataService != null)
            {
                if (_playerDataService.IsQuestComplete((int)_onboardingPhaseId))
                {
                    gameObject.SetGameObjectActive(false);
                }
                else
                {
                    // Listens only while the quest is outstanding; the handler unsubscribes itself
                    // after the matching completion.
                    PlayerDataService.OnboardingQuestCompleted += OnOnboardingQuestComplete;
                }
            }
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added has no effect in C#, so this runs whichever
            // path Awake took.
            PlayerDataService.OnboardingQuestCompleted -= OnOnboardingQuestComplete;
        }

        #endregion

        #region *** Private Methods ***
        private void OnOnboardingQuestComplete(OnboardingQuestStateData stateData)
        {
            if (stateData.Id == (int)_onboardingPhaseId)
            {
                PlayerDataService.OnboardingQuestCompleted -= OnOnboardingQuestComplete;
                gameObject.SetGameObjectActive(false);
            }
        }
        #endregion
    }
}
