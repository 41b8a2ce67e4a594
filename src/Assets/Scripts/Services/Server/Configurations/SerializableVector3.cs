using UnityEngine;
using System;

namespace DraroZo.Avatar
{
	// Since UnityEditorInternal.JSON serializer only does *Field* serialization, we cannot properly (de)serialize for example Vector3s
	// UnityEngine.Vector3 has three fields, x, y and z, so the closest approach is to implement a class that copies those
	// Only the properties required are specified here; add others if necessary
	public class SerializableVector3
	{
		public SerializableVector3() : this(0, 0, 0) { }
		public SerializableVector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		public SerializableVector3(Vector3 vector)
		{
			x = vector.x;
			y = vector.y;
			z = vector.z;
		}

		public static bool operator ==(SerializableVector3 lhs, SerializableVector3 rhs)
		{
			if (ReferenceEquals(lhs, null))
				return ReferenceEquals(rhs, null);
			if (ReferenceEquals(rhs, null))
				return ReferenceEquals(lhs, null);

			return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
		}

		public static bool operator !=(SerializableVector3 lhs, SerializableVector3 rhs)
		{
			if (ReferenceEquals(lhs, null))
				return !ReferenceEquals(rhs, null);
			if (ReferenceEquals(rhs, null))
				return !ReferenceEquals(lhs, null);

			return lhs.x != rhs.x || lhs.y != rhs.y || lhs.z != rhs.z;
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static SerializableVector3 Zero
		{
			get { return new SerializableVector3(0, 0, 0); }
		}

		public static SerializableVector3 One
		{
			get { return new SerializableVector3(1, 1, 1); }
		}

		public static implicit operator SerializableVector3(Vector3 vec3)
		{
			return new SerializableVector3(vec3.x, vec3.y, vec3.z);
		}

		public static implicit operator Vector3(SerializableVector3 vec3)
		{
			return new Vector3(vec3.x, vec3.y, vec3.z);
		}
		public Vector3 ConvertToVector3()
		{
			return new Vector3(this.x, this.y, this.z);
		}
		public override string ToString()
		{
			return string.Format("({0},{1}, {2})", x, y, z);
		}

		public float x;
		public float y;
		public float z;
	}
}
