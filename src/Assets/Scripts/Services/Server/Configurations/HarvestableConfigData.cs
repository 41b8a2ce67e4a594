/*
 * Describes a harvestable object type and looks up one of its stats by identifier. Each stat tuple
 * stores its identifier as a raw int, which StatId casts back to the enum.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class HarvestableConfigData : BaseConfigData
	{
		public string Name;
		public string PrefabPath;
		public List<HarvestableStatTuple> Stats;
		public bool Replenishable;

		/// <summary>
		/// Returns the first matching stat. When Stats is null, empty or lacks the id, value stays
		/// -1 and the result is false.
		/// </summary>
		public bool GetStat(HarvestableStatIdentifier statId, out int value)
		{
			value = -1;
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

	public struct HarvestableStatTuple
	{
		public int Id;
		public string StatName;
		public int Value;

		[JsonIgnore]
		public HarvestableStatIdentifier StatId { get { return (HarvestableStatIdentifier)Id; } }
	}
}
