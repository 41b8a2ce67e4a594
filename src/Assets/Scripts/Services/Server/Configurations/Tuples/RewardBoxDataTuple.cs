/*
 * Gives the icon and prefab paths for one reward box type.
 */
namespace DraroZo.Avatar
{
	public class RewardBoxDataTuple
	{
		public int RewardBoxType;
		public string IconPath;
		public string PrefabPath;
	}
}
