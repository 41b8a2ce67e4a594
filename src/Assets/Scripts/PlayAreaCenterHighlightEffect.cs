/*
 * Draws a highlight over the camera image by blitting it through a material built from the
 * highlight shader. The Inspector settings and the transition ramp are fed into that material each
 * frame. Without a shader the image is copied unchanged.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public class PlayAreaCenterHighlightEffect : AvatarMonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private Shader _centerHighlightShader;
		[SerializeField]
		private Texture _transitionRamp;
		[Range( 0.0f, 1.0f )]
		[SerializeField]
		private float _intensity = 0.2f;
		[SerializeField]
		private float _scale = 0.5f;
		[SerializeField]
		private float _power = 1.0f;
		[Range(0.0f, 1.0f)]
		[SerializeField]
		private float _squareness;
		
		#endregion

		#region Private Fields

		private Material _highlightMaterialReference;

		#endregion

		#region Properties

		/// <summary>
		/// Created once on first read when a shader is assigned, then reused.
		/// </summary>
		private Material _highlightMaterial
        {
			get
            {
				if( _highlightMaterialReference == null && _centerHighlightShader != null )
                {
					_highlightMaterialReference = new Material( _centerHighlightShader );
                }

				return _highlightMaterialReference;
            }
        }

		#endregion

		#region Unity Events

		private void OnRenderImage( RenderTexture source, RenderTexture destination )
		{
			if( _highlightMaterial == null )
			{
				Graphics.Blit( source, destination );
				return;
			}

			// Values are pushed every frame, so Inspector edits show up at once; the Range limits
			// apply only to the Inspector slider, not to values set from code.
			_highlightMaterial.SetFloat( "_Intensity", _intensity );
			_highlightMaterial.SetFloat( "_Scale", _scale );
			_highlightMaterial.SetFloat( "_Power", _power );
			_highlightMaterial.SetFloat( "_Squareness", _squareness );
			_highlightMaterialReference.SetTexture( "_TransitionRamp", _transitionRamp );

			Graphics.Blit( source, destination, _highlightMaterial );
		}

		#endregion
	}
}
