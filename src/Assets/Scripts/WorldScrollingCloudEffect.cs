/*
 * Overlays scrolling clouds on the camera image by blitting it through a material built from the
 * cloud shader and texture. Scaling, speed and intensity are refreshed each frame.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	[RequireComponent( typeof( Camera ) )]
	public partial class WorldScrollingCloudEffect : AvatarMonoBehaviour
	{
		#region Constructor

		/// <summary>
		/// Defaults for new components; serialized values from the scene replace them.
		/// </summary>
		public WorldScrollingCloudEffect() : base()
		{
			_scaling = 0.1f;
			_speed = Vector2.one;
		}

		#endregion

		#region Serialized Fields

		[SerializeField]
		private Shader _cloudShader;
		[SerializeField]
		private Texture _cloudTexture;
		[Range(0.0f, 1.0f)]
		[SerializeField]
		private float _intensity;
		[SerializeField]
		private float _scaling;
		[SerializeField]
		private Vector2 _speed;

		#endregion
		
		#region Private Fields

		private Material _cloudMaterialReference;
		private Camera _renderCamera;
		private Transform _playerTransform;

		#endregion

		#region Properties

		/// <summary>
		/// Built once on first read; the cloud texture is bound only at that moment, so assigning
		/// another texture later does not reach the material.
		/// </summary>
		private Material _cloudMaterial
		{
			get
			{
				if( _cloudMaterialReference == null )
				{
					_cloudMaterialReference = new Material( _cloudShader );
					_cloudMaterialReference.SetTexture( "_CloudTex", _cloudTexture );
				}

				return _cloudMaterialReference;
			}
		}

		#endregion

		#region Unity Events

		void Start()
        {
            _renderCamera = GetComponent<Camera>();
        }

		#endregion

		#region Image Effect

		private void OnRenderImage( RenderTexture source, RenderTexture destination )
		{
			if( _cloudMaterial == null )
			{
				Graphics.Blit( source, destination );
				return;
			}

			// Set every frame so Inspector changes apply at once.
			_cloudMaterial.SetFloat( "_CloudScaling", _scaling );
			_cloudMaterial.SetVector( "_CloudSpeed", _speed );
			_cloudMaterial.SetFloat( "_CloudIntensity", _intensity );

			Graphics.Blit( source, destination, _cloudMaterial );
		}

		#endregion
	}
}
