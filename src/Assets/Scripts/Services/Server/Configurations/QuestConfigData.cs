/*
 * Describes a quest with a start and end time, duration, priority, events and parameters. Each
 * QuestParameterTuple groups key/value pairs with a type and a SkipQuestIfTrue flag.
 */
using System;
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class QuestConfigData : BaseConfigData
	{
		public string Name;
		public int Category;
		public int ExperienceSourceId;
		public DateTime StartTime;
		public DateTime EndTime;
		public int Duration;
		public int Priority;
		public List<QuestEventTuple> Events;
		public List<QuestParameterTuple> Parameters;

		public override string InternalName					{ get { return Name; } }
	}

	public class QuestParameterTuple
	{
		public int Type;
		public bool SkipQuestIfTrue;
		public List<KeyValueTuple> Keys;
	}
}
