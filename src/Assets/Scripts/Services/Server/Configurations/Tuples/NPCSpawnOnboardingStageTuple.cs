/*
 * Links an NPC spawn entry id to the onboarding quest stages for its visit and its leave.
 */
using System;


namespace DraroZo.Avatar
{
	[Serializable]
	public class NPCSpawnOnboardingStageTuple
	{
		public int Id;
		public OnboardingQuestStageTuple VisitStage;
		public OnboardingQuestStageTuple LeaveStage;
	}
}
