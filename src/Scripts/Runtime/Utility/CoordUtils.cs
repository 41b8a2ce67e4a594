using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.Utils
{
	/// <summary>
	/// Unity has 3 coordinate systems: 
	///  1) world-space, 2) screen-space, and 3) Canvas-space (which can have a different scaling than screen-space)
	/// This class provides utility functions to convert coordinates between the coordinate spaces
	/// </summary>
	public static partial class CoordUtils
	{
		/// <summary>
		/// Cached ratios plus the two resolutions they were computed from, so they are recomputed
		/// only when either resolution changes.
		/// </summary>
		private struct CanvasConversionFactorsTuple
		{
			public Vector2 ScreenToCanvas;
			public Vector2 CanvasToScreen;
			public Vector2 ReferenceScreenResolution;
			public Vector2 ReferenceCanvasResolution;
		}

		private static CanvasConversionFactorsTuple _canvasSpaceConversionFactors;

		#region Screen- and Canvas- Space Conversions

		private static void CacheCanvasConversionFactors(CanvasScaler canvasScaler)
		{
			// With no scaler the cache is left as it is, and callers keep using the last computed
			// factors.
			if (canvasScaler == null) { return; }

			// The cached resolutions start as zero vectors, so the first call with a real screen
			// always fills the cache.
			if (_canvasSpaceConversionFactors.ReferenceScreenResolution != new Vector2(Screen.width, Screen.height) ||
				_canvasSpaceConversionFactors.ReferenceCanvasResolution != canvasScaler.referenceResolution)
			{
				// For example, a 1080x1920 reference on a 540x960 screen gives ScreenToCanvas (2,
				// 2) and CanvasToScreen (0.5, 0.5).
				_canvasSpaceConversionFactors = new CanvasConversionFactorsTuple
				{
					ScreenToCanvas = new Vector2(
						canvasScaler.referenceResolution.x / Screen.width,
						canvasScaler.referenceResolution.y / Screen.height),

					CanvasToScreen = new Vector2(
						Screen.width / canvasScaler.referenceResolution.x,
						Screen.height / canvasScaler.referenceResolution.y),

					ReferenceScreenResolution = new Vector2(Screen.width, Screen.height),
					ReferenceCanvasResolution = new Vector2(canvasScaler.referenceResolution.x, canvasScaler.referenceResolution.y)
				};
			}
		}

		public static Vector2 ScreenToCanvasSpace(CanvasScaler canvasScaler, Vector2 screenCoords)
		{
			CacheCanvasConversionFactors(canvasScaler);

			return new Vector2(
				screenCoords.x * _canvasSpaceConversionFactors.ScreenToCanvas.x,
				screenCoords.y * _canvasSpaceConversionFactors.ScreenToCanvas.y);
		}

		public static Vector2 CanvasToScreenSpace(CanvasScaler canvasScaler, Vector2 canvasCoords)
		{
			CacheCanvasConversionFactors(canvasScaler);

			return new Vector2(
				canvasCoords.x * _canvasSpaceConversionFactors.CanvasToScreen.x,
				canvasCoords.y * _canvasSpaceConversionFactors.CanvasToScreen.y);
		}

		public static float CanvasScalingFactor(CanvasScaler canvasScaler)
		{
			CacheCanvasConversionFactors(canvasScaler);

			// A portrait reference resolution scales by height and a landscape or square one by
			// width.
			if (canvasScaler.referenceResolution.x < canvasScaler.referenceResolution.y)
			{
				return _canvasSpaceConversionFactors.CanvasToScreen.y;
			}

			return _canvasSpaceConversionFactors.CanvasToScreen.x;
		}

		// centre of a RectTransform, in the local space of the Canvas it is drawn on
		public static bool ChildRectTransformToCanvasSpace(RectTransform child, out Vector2 result)
		{
			result = Vector2.zero;

			Canvas canvas = child != null ? child.GetComponentInParent<Canvas>() : null;
			if (canvas == null) { return false; }

			result = canvas.transform.InverseTransformPoint(child.TransformPoint(child.rect.center));
			return true;
		}

		#endregion

		#region World- Screen- Viewport- and Canvas- Space Conversions

		// world point -> player's post RT position, local
		public static bool WorldPointToRenderTexturePointInCanvasSpace(Vector3 worldPoint, out Vector2 result)
		{
			result = Vector2.zero;

			// grab players post render texture GameObject
			GameObject viewportGo = GameObject.FindGameObjectWithTag("Viewport");
			if (viewportGo == null) { return false; }

			// cast ray from player's model world position to player's post render texture GameObject world position to find screen space point
			GameObject renderCamGo = GameObject.FindGameObjectWithTag("RenderCamera");
			if (renderCamGo == null) { return false; }
			Camera renderCamera = renderCamGo.GetComponent<Camera>();
			if (renderCamera == null) { return false; }

			// get canvas space rect of player's post render texture
			RawImage viewportImage = viewportGo.GetComponent<RawImage>();
			if (viewportImage == null) { return false; }

			RectTransform viewportTransform = viewportImage.rectTransform;

			// convert world space of player to the screen space of camera used for the viewport of the player in the canvas (local space to screen space)
			Vector3 screenSpacePoint = renderCamera.WorldToScreenPoint(worldPoint);
			// Snaps the point to the pixel grid of the canvas that holds the viewport image.
			Vector3 adjustedScreenSpacePoint = RectTransformUtility.PixelAdjustPoint(screenSpacePoint, viewportTransform, viewportImage.GetComponentInParent<Canvas>());

			// get the offset of the transform
			Vector2 offsetCenter = viewportTransform.offsetMin;
			// Shifts the pixel point by the viewport's lower-left offset from its anchors.
			Vector2 adjustedCenter = new Vector2(offsetCenter.x + adjustedScreenSpacePoint.x, offsetCenter.y + adjustedScreenSpacePoint.y);

			// get the middle of the viewport transform
			Vector2 relativeCenterPoint;
			if (!ChildRectTransformToCanvasSpace(viewportTransform, out relativeCenterPoint))
			{
				return false;
			}

			// fix the center coordinates of the point to be local to its parent
			relativeCenterPoint.y += (viewportTransform.rect.height) / 2;
			result = adjustedCenter + relativeCenterPoint;

			return true;
		}

		#endregion
	}
}
