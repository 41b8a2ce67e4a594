/*
 * Identifies a point in onboarding by a quest number and a stage number.
 */
using System;


namespace DraroZo.Avatar
{
	[Serializable]
	public class OnboardingQuestStageTuple
	{
		public int Quest;
		public int Stage;
	}
}
