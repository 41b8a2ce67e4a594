/*
 * Editor-creatable asset holding a GameObject array that starts empty rather than null.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	[CreateAssetMenu(fileName = "PrefabRegistry", menuName = "Data/Prefab Registry", order = 2)]
	public class PrefabRegistryScriptableObject:ScriptableObject
	{
		public GameObject[] GameObjects = new GameObject[0];
	}
}
