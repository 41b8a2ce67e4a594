using System;

namespace DraroZo.Avatar
{
	// Since UnityEditorInternal.JSON serializer only does *Field* serialization, we cannot properly (de)serialize for example Vector2s
	// UnityEngine.Vector2Int has two fields, x and y, so the closest approach is to implement a class that copies those
	// Only the properties required are specified here; add others if necessary
	[Serializable]
	public struct SerializableVector2i
	{
		public SerializableVector2i(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static bool operator ==(SerializableVector2i lhs, SerializableVector2i rhs)
		{
			return lhs.x == rhs.x && lhs.y == rhs.y;
		}

		public static bool operator !=(SerializableVector2i lhs, SerializableVector2i rhs)
		{
			return lhs.x != rhs.x || lhs.y != rhs.y;
		}

		public static SerializableVector2i operator +(SerializableVector2i lhs, SerializableVector2i rhs)
		{
			return new SerializableVector2i(lhs.x + rhs.x, lhs.y + rhs.y);
		}

		public static SerializableVector2i operator -(SerializableVector2i lhs, SerializableVector2i rhs)
		{
			return new SerializableVector2i(lhs.x - rhs.x, lhs.y - rhs.y);
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static SerializableVector2i Zero
		{
			get { return new SerializableVector2i(0, 0); }
		}

		public static SerializableVector2i One
		{
			get { return new SerializableVector2i(1, 1); }
		}

		public static implicit operator UnityEngine.Vector2(SerializableVector2i v2i)
		{
			return new UnityEngine.Vector2(v2i.x, v2i.y);
		}

		public int x;
		public int y;
	}
}
