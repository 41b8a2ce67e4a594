/*
 * Keeps a list of SolidTransparentObject instances and, once the camera image is finished, draws
 * their renderers on top of it with their own materials. Registration ignores null and duplicates,
 * and the list can also be filled in the Inspector.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace DraroZo.Avatar.Rendering
{
	public class SolidTransparentRenderingHandler : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private List<SolidTransparentObject> _objects;

		#endregion

		#region Public Methods

		public void RegisterObject( SolidTransparentObject obj )
        {
            if( obj == null )
            {
				return;
            }

            if( !_objects.Contains( obj ) )
            {
				_objects.Add( obj );
            }
        }

		public void UnregisterObject( SolidTransparentObject obj )
        {
			_objects.Remove( obj );
        }

		#endregion

		#region Image Effect

		private void OnRenderImage(RenderTexture source, RenderTexture dest)
        {
			// The frame is copied first so the renderers drawn below land over it rather than over
			// an empty target.
			Graphics.Blit( source, dest );

			// Materials drawn below can sample the untouched frame through this global.
			Shader.SetGlobalTexture( "_ScreenContents", source );

			CommandBuffer buffer = new CommandBuffer();
			buffer.SetRenderTarget( new RenderTargetIdentifier( dest ) );

			foreach( SolidTransparentObject obj in _objects )
			{
				if( obj == null )
                {
					continue;
                }

				foreach( Renderer renderer in obj.Renderers )
				{
					if( renderer == null )
                    {
						continue;
                    }

					buffer.DrawRenderer( renderer, renderer.material );
				}
			}

			Graphics.ExecuteCommandBuffer( buffer );
        }

		#endregion
	}
}
