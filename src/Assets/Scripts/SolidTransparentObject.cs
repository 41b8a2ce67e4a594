/*
 * Hands its renderers over to the scene's SolidTransparentRenderingHandler. In Start it registers
 * with the handler and disables the renderers, so the normal pass skips them and the handler draws
 * them instead; on destroy it unregisters.
 */
using UnityEngine;

namespace DraroZo.Avatar.Rendering
{
	public class SolidTransparentObject : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private Renderer[] _renderers;

		#endregion

		#region Private Fields

		private SolidTransparentRenderingHandler _renderingHandlerReference;

		#endregion

		#region Properties

		public Renderer[] Renderers
        {
			get
            {
				return _renderers;
            }
        }

		/// <summary>
		/// Found by a scene search on first use and cached; the search runs again whenever the
		/// cached reference reads as null.
		/// </summary>
		private SolidTransparentRenderingHandler _renderingHandler
        {
			get
            {
				if( _renderingHandlerReference == null )
                {
					_renderingHandlerReference 
						= FindObjectOfType<SolidTransparentRenderingHandler>();
                }

				return _renderingHandlerReference;
            }
        }

		#endregion

		#region Unity Events

		private void Start()
        {
            // With no handler the renderers stay enabled and draw normally.
            if( _renderingHandler == null )
            {
				return;
            }

			_renderingHandler.RegisterObject( this );

			// Disable the renderer
			foreach( Renderer renderer in Renderers )
			{
				if( renderer != null )
				{
					renderer.enabled = false;
				}
			}
        }

        private void OnDestroy()
        {
            if( _renderingHandler != null )
            {
				_renderingHandler.UnregisterObject( this );
            }
        }

		#endregion
	}
}
