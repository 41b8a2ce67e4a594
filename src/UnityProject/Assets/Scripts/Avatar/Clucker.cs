/*
 * Declares Clucker, an NPC subclass that adds nothing of its own.
 */
namespace DraroZo.Avatar
{
	public class Clucker : NPC
	{
	}
}
