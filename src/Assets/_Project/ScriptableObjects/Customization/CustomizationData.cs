/*
 * One customization option: an id with the texture, mesh and icon it uses. Options sort by
 * CustomizationId, and a null other compares as equal.
 */
using UnityEngine;
using System;

namespace DraroZo.Avatar
{
	[Serializable]
	public class CustomizationData : IComparable<CustomizationData>
	{
		public int CustomizationId;
		public Texture2D CustomizedTexture;
		public Mesh CustomizedMesh;
		public Sprite CustomizationIcon;

		public int CompareTo(CustomizationData other)
		{
			if (other == null)
			{
				return 0;
			}
			return CustomizationId.CompareTo(other.CustomizationId);
		}
	}
}
