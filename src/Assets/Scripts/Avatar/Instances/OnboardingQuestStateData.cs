using System;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Tracks the level of completion of the onboarding for the user (id and current step).
    /// The manager handling the onboarding provides content for the user according to this state.
    /// Can only progress through the steps sequentially.
    /// </summary>
    [Serializable]
    public class OnboardingQuestStateData
    {
        // Serialization        
        private int _id;
	    public int CurrentStep;

        public OnboardingQuestStateData(int id, int currentStep)
        {
            _id = id;
            CurrentStep = currentStep;
        }

        public int Id => _id;
    }
}
