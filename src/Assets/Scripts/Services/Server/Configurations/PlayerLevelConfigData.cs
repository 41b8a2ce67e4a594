/*
 * Describes one player level: its rewards, its own UnlockData, and the cumulative experience and
 * unlock lists it receives through setter proxies on deserialization. The lookup methods choose
 * between UnlockData and CumulativeUnlockData and scan the chosen list linearly by category and
 * id. Levels sort by Level through CompareTo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace DraroZo.Avatar
{
	public class PlayerLevelConfigData : BaseConfigData, IComparable<PlayerLevelConfigData>
	{
		public int Level;
		public List<ItemTuple> LevelUpRewards;
		public List<UnlockTuple> UnlockData;
		public int RequiredExperience;
		/// <summary>
		/// JsonIgnore keeps this property out of the output. The JSON key of the same name is still
		/// read, through the write-only CumulativeExperienceSetter, and having no getter that proxy
		/// is not written back out.
		/// </summary>
		[JsonIgnore]
		public int CumulativeExperience { get; set; }
		[JsonIgnore]
		public List<UnlockTuple> CumulativeUnlockData;

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything

		// Newtonsoft.Json has a problem deserializing a *Get-Only* field that is uninitialized.
		// As a result, we need this small proxy to deserialize CumulativeExperience, without making it non-JsonIgnored
		[JsonProperty("CumulativeExperience")]
		public int CumulativeExperienceSetter { set { CumulativeExperience = value; } }

		/// <summary>
		/// Same write-only proxy as above, so CumulativeUnlockData is filled on deserialization
		/// while the field itself stays JsonIgnored.
		/// </summary>
		[JsonProperty("CumulativeUnlockData")]
		public List<UnlockTuple> CumulativeUnlockDataSetter { set { CumulativeUnlockData = value; } }

		/// <summary>
		/// Defaults to the cumulative list, unlike GetUnlockEntriesOfCategory, which defaults to
		/// the per-level list.
		/// </summary>
		public bool GetUnlockAmount(UnlockCategoryIdentifier unlockCategory, int unlockId, out int count, bool cumulative = true)
		{
			return GetUnlockAmount((int)unlockCategory, unlockId, out count, cumulative);
		}

		/// <summary>
		/// Returns the amount of the first entry matching both category and id. For example,
		/// category 2 and id 5 against an entry (2, 5, amount 3) gives count 3. count is 0 and the
		/// result is false when the chosen list is null (logged as an error) or has no match.
		/// </summary>
		public bool GetUnlockAmount(int unlockCategory, int unlockId, out int count, bool cumulative)
		{
			count = 0;
			List<UnlockTuple> unlockData = cumulative ? CumulativeUnlockData : UnlockData;
			if (unlockData == null)
			{
				Debug.LogErrorFormat("No {0} Unlock Data found for Player Level {1}", cumulative ? "cumulative" : "non-cumulative", Level);
				return false;
			}

			int unlockDataCount = unlockData.Count;
			for (int i = 0; i < unlockDataCount; ++i)
			{
				UnlockTuple unlockEntry = unlockData[i];
				if (unlockEntry.UnlockCategory == unlockCategory && unlockEntry.UnlockId == unlockId)
				{
					count = unlockEntry.UnlockAmount;
					return true;
				}
			}

			return false;
		}

		public bool GetUnlockEntriesOfCategory(UnlockCategoryIdentifier unlockCategory, out List<UnlockTuple> entries, bool cumulative = false)
		{
			return GetUnlockEntriesOfCategory((int)unlockCategory, out entries, cumulative);
		}

		/// <summary>
		/// Collects every entry of the category into a new list, so entries is never null. The
		/// result is true only if at least one entry matched, and false with an error log when the
		/// chosen list is null.
		/// </summary>
		public bool GetUnlockEntriesOfCategory(int unlockCategory, out List<UnlockTuple> entries, bool cumulative)
		{
			entries = new List<UnlockTuple>();
			List<UnlockTuple> unlockData = cumulative ? CumulativeUnlockData : UnlockData;
			if (unlockData == null)
			{
				Debug.LogErrorFormat("No {0} Unlock Data found for Player Level {1}", cumulative ? "cumulative" : "non-cumulative", Level);
				return false;
			}

			int unlockDataCount = unlockData.Count;
			for (int i = 0; i < unlockDataCount; ++i)
			{
				UnlockTuple unlockEntry = unlockData[i];
				if (unlockEntry.UnlockCategory == unlockCategory)
				{
					entries.Add(unlockEntry);
				}
			}

			return entries.Count > 0;
		}

		public int CompareTo(PlayerLevelConfigData other)
		{
			// A null other compares as equal rather than as smaller.
			if (other == null)
			{
				return 0;
			}

			return Level.CompareTo(other.Level);
		}
	}
}
