/*
 * Each frame, turns this object to match the facing and up direction of the camera tagged
 * RenderCamera, and looks that camera up again while none is cached.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public class CameraBillboard : MonoBehaviour
	{
		private Camera _renderCameraReference;
		private Camera _renderCamera
		{
			get
			{
				if (_renderCameraReference == null)
				{
					GameObject renderCameraContainer = GameObject.FindGameObjectWithTag("RenderCamera");
					if (renderCameraContainer != null)
					{
						_renderCameraReference = renderCameraContainer.GetComponent<Camera>();
					}
				}
				
				return _renderCameraReference;
			}
		}
		
		private void Update()
		{
			if (_renderCamera != null)
			{
				transform.rotation = Quaternion.LookRotation(_renderCamera.transform.forward, _renderCamera.transform.up);
			}
		}
	}
}
