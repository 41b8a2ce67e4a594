/*
 * Per-level quest pool, holding expected time, gold and experience targets plus quest data grouped
 * by size.
 */
using System.Collections.Generic;

namespace DraroZo.Services.Shared
{
	public class QuestPool
	{
		public QuestPool() { }

		public int ExpectedTimeAtLevel { get; set; }
		public int GoldAmountToGainAtLevel { get; set; }
		public int ExpectedExperienceToLevel { get; set; }
		
		public Dictionary<QuestSize, QuestData> QuestsForSize { get; set; }
	}
}
