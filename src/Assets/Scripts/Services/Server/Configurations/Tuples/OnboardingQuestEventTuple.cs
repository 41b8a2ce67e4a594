/*
 * Describes one onboarding quest event as a type, an id, a target and an action value.
 */
using System;


namespace DraroZo.Avatar
{
	[Serializable]
	public class OnboardingQuestEventTuple
	{
		public OnboardingQuestEventTypeIdentifier Type;
		public int Id;
		public int Target;
		public int Action;
	}
}
