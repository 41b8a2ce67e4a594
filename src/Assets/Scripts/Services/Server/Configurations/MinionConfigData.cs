/*
 * Describes a minion type with its stats, loot and experience source, and looks up a float stat by
 * identifier through the tuple's cast StatId.
 */
using DraroZo.Avatar;

using Newtonsoft.Json;
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class MinionConfigData : BaseConfigData
	{
		public int MinionId;
		public string PrefabPath;
		public List<MinionStatTuple> Stats;
		public int ExperienceSourceId;
		public ItemTuple Loot;

		/// <summary>
		/// Returns the first match. On null, empty or missing stats, value stays -1 and the result
		/// is false.
		/// </summary>
		public bool GetStat(MinionStatIdentifier statId, out float value)
		{
			value = -1.0f;
			if (Stats == null || Stats.Count == 0)
				return false;

			for (int i = 0; i < Stats.Count; ++i)
			{
				if (Stats[i].StatId == statId)
				{
					value = Stats[i].Value;
					return true;
				}
			}

			return false;
		}
	}

	public struct MinionStatTuple
	{
		public int Id;
		public string StatName;
		public float Value;

		[JsonIgnore]
		public MinionStatIdentifier StatId { get { return (MinionStatIdentifier)Id; } }
	}
}
