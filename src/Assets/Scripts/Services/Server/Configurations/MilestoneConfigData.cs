using Newtonsoft.Json;
using DraroZo.Avatar;
using System;


namespace DraroZo.Avatar
{
	public class MilestoneConfigData : BaseConfigData
	{
		public bool Hidden;								// Only visible if accomplished / granted
		public int Type;								// Milestone type, defines current progress
		public int TrackedId;							// Id of tracked element
		public int RequiredValue;						// Required value for desired milestone
		public int RewardDelay;							// Delay before reward is granted
		public int RewardId;							// Id of reward package
		public string RewardText;						// Text displayed when reward is granted

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything
	}
}
