/*
 * Describes one quest event as a command number with an int value.
 */
namespace DraroZo.Avatar
{
	public class QuestEventTuple
	{
		public int Command;
		public int Value;
	}
}
