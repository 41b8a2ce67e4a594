using System;

// Conventions:
//	Use Tuple suffix for any struct/class that is used as a value pair
//	Prefer 'public' instead of 'internal' - JSON deserializer requires public fields!
//	Use Identifier suffix for any enum that is to be used as an ID in a Tuple
//		Place Identifier into the same file for easy navigation

namespace DraroZo.Avatar
{
	public class AvatarTuple
	{
		public int AvatarId;
		public string LargeAvatarIconPath;
		public string SmallAvatarIconPath;
	}
}
