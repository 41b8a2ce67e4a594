/*
 * Holds the asset path of one profile background.
 */
using UnityEngine.UI;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class ProfileBackgroundConfigData : BaseConfigData
	{
		public string BackgroundPath;

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything
	}
}
