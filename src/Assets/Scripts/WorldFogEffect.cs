/*
 * Applies a full-screen fog post-process to the attached camera. Fog areas held in a shared list,
 * edited through RegisterFogArea and UnregisterFogArea, are turned each rendered frame into an
 * inverse box transform, half-size extents with smoothness, and a color. These values are uploaded
 * to a lazily created, cached material built from the serialized shader, and the source image is
 * then blitted through that material. When the list holds no usable enabled area, the image is
 * copied through unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(Camera))]
	public partial class WorldFogEffect : AvatarMonoBehaviour
	{
		#region Constants

		/// <summary>
		/// Length of each fog array reserved on the material when it is first created.
		/// </summary>
		private const int MAX_FOG_INSTANCES = 15;

		#endregion

		#region Serialized Fields

		[SerializeField]
		private Shader _worldFogShader;
		[SerializeField]
		private Texture _fogTexture;
		[SerializeField]
		private List< FogArea > _fogAreas;
		[SerializeField]
		private float _playerSubtractiveFogRadius;
		[SerializeField]
		private float _playerSubtractiveFogSmoothness = 0.2f;
		[Range( -1.0f, 1.0f )]
		[SerializeField]
		private float _fogGrayscaleIntensity;
		[SerializeField]
		private Vector2 _fogScrollSpeed;
		
		#endregion

		#region Private Fields

		private Material _worldFogMaterialReference;
		private Camera _renderCamera;
		
		#endregion

		#region Properties

		/// <summary>
		/// Builds the material from _worldFogShader on first access and caches it, so the texture
		/// and array setup below run only once.
		/// </summary>
		private Material _worldFogMaterial
		{
			get
			{
				if( _worldFogMaterialReference == null )
				{
					_worldFogMaterialReference = new Material( _worldFogShader );
					_worldFogMaterialReference.SetTexture( "_FogTex", _fogTexture );
					// Reserves MAX_FOG_INSTANCES slots in each shader array before any real area
					// data is set.
					_worldFogMaterial.SetMatrixArray("_FogMatrices", new Matrix4x4[ MAX_FOG_INSTANCES] );
					_worldFogMaterial.SetVectorArray("_FogExtents", new Vector4[ MAX_FOG_INSTANCES] );
					_worldFogMaterial.SetColorArray("_FogColors", new Color[ MAX_FOG_INSTANCES] );
				}

				return _worldFogMaterialReference;
			}
		}

		#endregion
		
		#region Unity Events

		void Start()
        {
            _renderCamera = GetComponent<Camera>();
        }

		#endregion
		
		#region Public Methods

		public void RegisterFogArea( FogArea area )
        {
            if( _fogAreas == null )
            {
                _fogAreas = new List<FogArea>();
            }

            // The duplicate check keeps each area in the list once, so it is uploaded once per
            // frame.
            if( !_fogAreas.Contains( area ) )
            {
				_fogAreas.Add( area ); 
            }
        }

		public void UnregisterFogArea( FogArea area )
        {
            if( _fogAreas == null )
            {
                return;
            }

            // Unregistering an area that is not in the list does nothing.
            if( _fogAreas.Contains( area ) )
            {
				_fogAreas.Remove( area );
            }
        }

		#endregion
		
		#region Image Effect

        // Postprocess the image
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
			// Validate conditions.
			if( !enabled || _worldFogMaterial == null || _fogAreas.Count == 0 || !ApplyShaderUniforms() )
			{
				// A plain copy keeps the camera image when there is nothing to fog, including when
				// every listed area is null or disabled.
				Graphics.Blit( source, destination );
				return;
			}

			Graphics.Blit( source, destination, _worldFogMaterial );
		}

		#endregion
		
		#region Private Methods
		
		private bool ApplyShaderUniforms()
		{
			List<Matrix4x4> fogAreaMatricesList
				= new List<Matrix4x4>( _fogAreas.Count );
			List<Vector4> fogAreaBoxExtentsList
				= new List<Vector4>( _fogAreas.Count );
			List<Color> fogAreaColorsList
				= new List<Color>( _fogAreas.Count );

			for( int i = 0; i < _fogAreas.Count; i++ )
			{
				FogArea fogArea = _fogAreas[ i ];

				if( fogArea == null || !fogArea.enabled )
				{
					continue;
				}

				// Send fog area data
				Matrix4x4 fogAreaMatrix = new Matrix4x4();
				// Unit scale keeps the box size out of the matrix, so its inverse maps world
				// points into the box's local frame while size travels separately in the extents.
				fogAreaMatrix.SetTRS(
					fogArea.transform.position + fogArea.BoxCollider.center,
					fogArea.transform.rotation,
					Vector3.one );

				fogAreaMatricesList.Add( fogAreaMatrix.inverse );

				Vector3 colliderSize
					= fogArea.BoxCollider.size * 0.5f + fogArea.SizeOffset;
				fogAreaBoxExtentsList.Add( new Vector4(
					colliderSize.x,
					colliderSize.y,
					colliderSize.z,
					fogArea.Smoothness ) );

				fogAreaColorsList.Add( fogArea.Color );
			}

			// Returning false makes OnRenderImage fall back to a plain blit.
			if( fogAreaMatricesList.Count == 0 )
			{
				return false;
			}

			// _FogAmount tells the shader how many leading entries of the arrays hold real data.
			_worldFogMaterial.SetInt( "_FogAmount", fogAreaMatricesList.Count );
			_worldFogMaterial.SetMatrixArray( "_FogMatrices", fogAreaMatricesList.ToArray() );
			_worldFogMaterial.SetVectorArray( "_FogExtents", fogAreaBoxExtentsList.ToArray() );
			_worldFogMaterial.SetColorArray( "_FogColors", fogAreaColorsList.ToArray() );
			// x holds the player radius and y its smoothness.
			_worldFogMaterial.SetVector( "_SubtractiveFogParams",
				new Vector2( _playerSubtractiveFogRadius, _playerSubtractiveFogSmoothness ) );

			_worldFogMaterial.SetVector( "_FogScrollSpeed", _fogScrollSpeed );

			_worldFogMaterial.SetFloat( "_GrayscaleIntensity", _fogGrayscaleIntensity );
			
			return true;
		}

		#endregion
	}
}
