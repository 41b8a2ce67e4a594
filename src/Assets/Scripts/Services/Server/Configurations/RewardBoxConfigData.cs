/*
 * Holds reward box type definitions and reward box contents in two separate lists.
 */
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class RewardBoxConfigData
	{
		public List<RewardBoxDataTuple> RewardBoxData;
		public List<RewardBoxContentTuple> RewardBoxContents;
	}
}
