/*
 * Describes an onboarding quest: its giver, its trigger type, the conditions that require or skip
 * it, its delay, rewards, experience settings and scripted events. Its Name is reported as
 * InternalName.
 */
using System.Collections.Generic;
using System;


namespace DraroZo.Avatar
{
	[Serializable]
	public class OnboardingQuestConfigData : BaseConfigData
	{
		public string Name;
		public List<OnboardingQuestCondition> Requirements;
		public List<OnboardingQuestCondition> SkipConditions;
		public CharacterIdentifier GiverId;
		public OnboardingQuestTriggerTypeIdentifier TriggerType;
		public bool RequirePlayerIdle;
		public int Delay;
		public List<KeyValueTuple> Rewards;
		public int ExperienceSourceId;
		public int ExperienceMultiplier;
		public List<OnboardingQuestEventTuple> Events;

		public override string InternalName					{ get { return Name; } }
	}
}
