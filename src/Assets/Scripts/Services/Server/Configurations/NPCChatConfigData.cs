/*
 * Describes one NPC chat line: its message, emotion, whether the player speaks, and any buttons
 * shown with it.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class NPCChatConfigData : BaseConfigData
	{
		public string Message;
		public int Emotion;
		public bool PlayerTalks;
		public List<ButtonTuple> Buttons;

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything
	}
}
