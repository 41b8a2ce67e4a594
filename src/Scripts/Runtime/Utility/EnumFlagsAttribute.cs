/*
 * Field marker deriving from PropertyAttribute; it holds no data or behavior.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public class EnumFlagsAttribute : PropertyAttribute
	{
		public EnumFlagsAttribute()
		{
		}
	}
}
