/*
 * Describes one unlock entry, matched by category and id, carrying an amount, an icon, a hidden
 * flag and a secondary id.
 */
namespace DraroZo.Avatar
{
	public class UnlockTuple
	{
		public bool IsHidden;
		public string IconPath;
		public int UnlockCategory;
		public int UnlockId;
		public int UnlockAmount;
		public int SecondaryUnlockId;
	}
}
