using UnityEngine;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Rotates an object in a set direction.
	/// </summary>
	public partial class Rotator : MonoBehaviour
	{
		[SerializeField]
		private float _rotationSpeed;
		[SerializeField]
		private Vector3 _rotationAxis;

		public Rotator() : base()
		{
			_rotationAxis = Vector3.up;
			_rotationSpeed = 1.0f;
		}

		private void Update ()
		{
			transform.Rotate ( _rotationAxis * Time.deltaTime * _rotationSpeed, Space.World );
		}
	}
}
