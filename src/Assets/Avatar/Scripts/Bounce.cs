/*
 * Bobs the object up and down around its starting local position along a sine wave.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Testing script to handle a bounce animation
	/// </summary>
	public class Bounce : AvatarMonoBehaviour
	{
		#region Private Members

		private float _bounceTimer;
		private Vector3 _startingPosition;
		[SerializeField]
		private float _bounceSpeed = 5.0f;
		[SerializeField]
		private float _bounceRange = 1.0f;

		#endregion Private Members

		#region Unity Lifecycle

		private void Awake()
		{
			_startingPosition = transform.localPosition;
			_bounceTimer = 0.0f;
		}

		private void Update()
		{
			_bounceTimer += Time.deltaTime * _bounceSpeed;
			// The sine keeps the offset within plus or minus _bounceRange; at speed 5 one full
			// cycle takes about 1.26 seconds (2π / 5).
			transform.localPosition = _startingPosition + (Vector3.up * Mathf.Sin(_bounceTimer) * _bounceRange);
		}
		#endregion Unity Lifecycle
	}
}
