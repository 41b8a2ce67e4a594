/*
 * Pairs a profile animation icon path with an animation parameter name.
 */
using UnityEngine.UI;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class ProfileAnimationConfigData : BaseConfigData
	{
		public string IconPath;
		public string ParameterName;

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything
	}
}
