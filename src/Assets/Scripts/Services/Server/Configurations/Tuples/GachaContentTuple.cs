/*
 * Describes one gacha content entry: a chance, a TargetItems flag and the reward item options.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class GachaContentTuple
	{
		public float Chance;
		public bool TargetItems;
		public List<RewardItemTuple> Options;
	}
}
