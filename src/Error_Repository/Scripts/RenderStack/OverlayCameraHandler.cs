/*
 * Composites a second camera over this camera's image. In OnRenderImage the overlay camera renders
 * into a temporary screen-sized texture using the main projection, and a material built from
 * _combineShader blends both images using the tint and intensity.
 */
using UnityEngine;

namespace DraroZo.Avatar {
	[RequireComponent(typeof(Camera))]
	public class OverlayCameraHandler : AvatarMonoBehaviour {
		[Header("Combine Params")]
		[SerializeField]
		private Color _overlayTint;
		[Range(0, 1)]
		[SerializeField]
		private float _overlayIntensity;

		[Header("References")]
		private Camera _camera;

		[SerializeField]
		private Camera _overlayCamera;

		[SerializeField]
		private Shader _combineShader;

		private Material _combineMaterialReference;

		/// <summary>
		/// Creates the material lazily, only once, and stays null while no shader is assigned.
		/// </summary>
		private Material _combineMaterial {
			get {
				if(_combineMaterialReference == null && _combineShader != null) {
					_combineMaterialReference = new Material(_combineShader);
				}
				return _combineMaterialReference;
			}
		}

		private void Start() {
			_camera = GetComponent<Camera>();

			if(_overlayCamera == null || _combineShader == null) {
				Debug.LogError("Could not initialize OverlayCameraHandler.");
				enabled = false;
				return;
			}

			// Disabled so the overlay camera draws only when rendered manually below, not as its
			// own pass.
			_overlayCamera.enabled = false;
		}

		private void OnRenderImage(RenderTexture source, RenderTexture dest) {
			// Copies the image unchanged when there is nothing to overlay, including when the
			// culling mask is 0.
			if(_overlayCamera == null || _combineMaterial == null || _overlayCamera.cullingMask == 0) {
				Graphics.Blit(source, dest);
				return;
			}

			RenderTexture overlayBuffer = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
			_overlayCamera.targetTexture = overlayBuffer;

			//Using the same projection of the main camera so visually the object should be at the same place
			_overlayCamera.projectionMatrix = _camera.projectionMatrix;

			//Render the image to the specified buffer.
			_overlayCamera.Render();

			//Start of combining render process
			_combineMaterial.SetColor("_OverlayTint", _overlayTint);
			_combineMaterial.SetFloat("_OverlayIntensity", _overlayIntensity);

			//Set variables for combining
			_combineMaterial.SetTexture("_Overlay", overlayBuffer);
			_combineMaterial.SetTexture("_Main", source);

			Graphics.Blit(source, dest, _combineMaterial);

			// Returns the temporary texture to the pool every frame.
			RenderTexture.ReleaseTemporary(overlayBuffer);
		}
	}
}
