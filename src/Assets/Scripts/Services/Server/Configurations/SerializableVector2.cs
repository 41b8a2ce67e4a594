using Newtonsoft.Json;
using System;

namespace DraroZo.Avatar
{
	// Since UnityEditorInternal.JSON serializer only does *Field* serialization, we cannot properly (de)serialize for example Vector2s
	// UnityEngine.Vector2 has two fields, x and y, so the closest approach is to implement a class that copies those
	// Only the properties required are specified here; add others if necessary
	[Serializable]
	public class SerializableVector2
	{
		public SerializableVector2() : this(0, 0) { }
		public SerializableVector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
		public SerializableVector2(UnityEngine.Vector2 vector)
		{
			x = vector.x;
			y = vector.y;
		}

		public static bool operator ==(SerializableVector2 lhs, SerializableVector2 rhs)
		{
			if (ReferenceEquals(lhs, null))
				return ReferenceEquals(rhs, null);
			if (ReferenceEquals(rhs, null))
				return ReferenceEquals(lhs, null);

			return lhs.x == rhs.x && lhs.y == rhs.y;
		}

		public static bool operator !=(SerializableVector2 lhs, SerializableVector2 rhs)
		{
			if (ReferenceEquals(lhs, null))
				return !ReferenceEquals(rhs, null);
			if (ReferenceEquals(rhs, null))
				return !ReferenceEquals(lhs, null);

			return lhs.x != rhs.x || lhs.y != rhs.y;
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static SerializableVector2 Zero
		{
			get { return new SerializableVector2(0, 0); }
		}

		public static SerializableVector2 One
		{
			get { return new SerializableVector2(1, 1); }
		}
		public UnityEngine.Vector2 ConvertToVector2()
		{
			return new UnityEngine.Vector2(this.x, this.y);
		}
		public override string ToString()
		{
			return string.Format("({0},{1})", x, y);
		}

		public float x;
		public float y;
	}
}
