/*
 * Holds one NPC's configuration as public fields, with lists of two small serializable tuple
 * classes for level-bounded dialogue ranges and per-stage quest wait durations.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class NPCConfigData : BaseConfigData
	{
		public string Name;
		public string Description;
		public string PrefabPath;
		public int IntroductionDialogueId;
		public List<float> QuestPrewarmTimes;
		public List<int> QuestDialogues;
		public List<DialogRangeTuple> DialogRanges;
		public List<NPCQuestWaitDurationTuple> QuestWaitDurations;
		public string Hint;

		/// <summary>
		/// Returns an empty string, so every NPC entry reports the same InternalName.
		/// </summary>
		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything
	}

	[Serializable]
	public class DialogRangeTuple
	{
		public int MinLevel;
		public int MaxLevel;
		public int RequiredOnboardingQuest;
		public int Start;
		public int End;
	}

	[Serializable]
	public class NPCQuestWaitDurationTuple
	{
		public int StageId;
		public float Duration;
	}
}
