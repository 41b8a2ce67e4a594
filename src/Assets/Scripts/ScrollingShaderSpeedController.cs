using UnityEngine;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Controls the speed of a scrolling shader
	/// Scrolling shader must have a _ScrollTime float attribute which represents its 'scolling time'
	/// </summary>
	[RequireComponent( typeof( Renderer ) )]
	public class ScrollingShaderSpeedController : AvatarMonoBehaviour
	{
		#region Constructor

		public ScrollingShaderSpeedController() : base() {}

		#endregion

		#region Serialized Fields

	    [SerializeField]
		private float _scrollSpeed = 1;
		
		#endregion

		#region Private Fields

		private Renderer _renderer;
		private float _scrollTimer = 0;

		#endregion

		#region Unity Events

		/// <summary>
		/// Do not implement awake as it will leave the settings from other objects in a chain
		/// </summary>
		private void Start ()
		{
			_renderer = GetComponent<Renderer>();
			_scrollTimer = 0;
		}

		private void Update()
		{
			_scrollTimer += Time.deltaTime * _scrollSpeed;
			if( _renderer != null )
			{
				_renderer.material.SetFloat( "_ScrollTime", _scrollTimer );
			}
		}

		private void OnBecameInvisible()
		{
			_scrollTimer = 0;
		}

		#endregion
	}
}
