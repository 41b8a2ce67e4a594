/*
 * A Unity asset, created from the Data/Customization menu, that holds the customization options
 * and a default id of 1.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	[CreateAssetMenu(fileName = "CustomizationData", menuName = "Data/Customization", order = 1)]
	public class CustomizationScriptableObject : ScriptableObject
	{
		public CustomizationData[] CustomizationData;
		public int DefaultCustomizationId = 1;
	}
}
