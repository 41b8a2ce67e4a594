/*
 * Applies a color lookup table to the camera image. The assigned 2D strip texture is rebuilt into
 * a 3D texture whenever a different strip is assigned, bound to a material made from the LUT
 * shader, and blitted over each frame. Awake turns the component off when 3D textures are
 * unsupported. Any missing piece makes OnRenderImage copy the image unchanged.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public class ColorCorrectionLUT : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private Shader _lutShader;
		[SerializeField]
		private Texture2D _lookupTexture;

		#endregion

		#region Private Fields

		private Texture2D _currentLookupTexture;
		private Texture3D _lutVolume;
		private Material _lutMaterialReference;

		#endregion

		#region Properties

		/// <summary>
		/// Created once from _lutShader on first read and then reused; stays null while no shader
		/// is assigned.
		/// </summary>
		private Material _lutMaterial
        {
			get
            {
				if( _lutMaterialReference == null && _lutShader != null )
                {
					_lutMaterialReference = new Material( _lutShader );
                }

				return _lutMaterialReference;
            }
        }

		#endregion

		#region Unity Events

		private void Awake()
		{
			if( !SystemInfo.supports3DTextures )
            {
				Debug.LogError( "System does not support 3D textures. Disabling LUT Color Correction." );
				enabled = false;
				return;
            }
		}

		private void OnRenderImage( RenderTexture source, RenderTexture dest )
		{
			if( _lutShader == null || _lutMaterial == null || _lookupTexture == null )
			{
				Graphics.Blit( source, dest );
				return;
			}

			// The strip is recorded even when SetupVolumeLUT rejects it, so a bad texture is not
			// retried every frame, and a volume built from an earlier strip stays in use.
			if( _lutVolume == null || _currentLookupTexture != _lookupTexture )
			{
				SetupVolumeLUT();
				_currentLookupTexture = _lookupTexture;
			}

			if( _lutVolume == null )
			{
				Graphics.Blit( source, dest );
				return;
			}

			_lutMaterial.SetTexture( "_LookupTexture", _lutVolume );

			Graphics.Blit( source, dest, _lutMaterial );
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Computes the 3D LUT texture from the standard 2D representation
		/// </summary>
		private void SetupVolumeLUT()
		{
			// The strip is N pixels high and N*N wide: 256x16 gives N = 16, and 256*16 = 4096 =
			// 16^3.
			int lutDimension = _lookupTexture.height;
			if( _lookupTexture.width * _lookupTexture.height != lutDimension * lutDimension * lutDimension )
			{
				Debug.LogError( "Invalid LUT for color correction. The specified texture needs to have width = height^2." );
				return;
			}
			_lutVolume = new Texture3D( lutDimension, lutDimension, lutDimension, TextureFormat.RGBA32, true );
			_lutVolume.wrapMode = TextureWrapMode.Clamp;
			_lutVolume.filterMode = FilterMode.Bilinear;

			Color[] lutColors = new Color[lutDimension * lutDimension * lutDimension];
			Color[] lutTexturePixels = _lookupTexture.GetPixels();

			for( int x = 0; x < lutDimension; x++ )
			{
				for( int y = 0; y < lutDimension; y++ )
				{
					for( int z = 0; z < lutDimension; z++ )
					{
						// Slice z sits in columns z*N to z*N+N-1. With N = 16, x=3, y=2, z=5 reads
						// 3 + 2*256 + 5*16 = 595 (row 2, column 83) and writes volume index 3 + 32
						// + 1280 = 1315.
						lutColors[x + y * lutDimension + z * lutDimension * lutDimension]
							= lutTexturePixels[x + y * lutDimension * lutDimension + z * lutDimension];
					}
				}
			}

			_lutVolume.SetPixels( lutColors );
			_lutVolume.Apply();
		}

		#endregion
	}
}
