/*
 * Tracks the screen area left for the game view between the top and bottom UI margin rects. Start
 * caches both margins from the world corners of the margin objects. LateUpdate reads the top edge
 * of the background rect each frame, floored at the bottom margin. When that value changes it
 * recomputes the view rects and raises the static PanelMarginChanged event. The camera itself is
 * set to cover the full screen.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(Camera))]
	public class CameraRectSizeHandler : MonoBehaviour
	{
		public delegate void PanelMarginChangeEventHandler(float panelMargin);

		[SerializeField]
		private RectTransform _topMarginObject;

		[SerializeField]
		private RectTransform _bottomMarginObject;

		[SerializeField]
		private RectTransform _backgroundObject;

		private Camera _cameraComponent;
		private float _backgroundMargin;
		private float _bottomMargin;
		private float _topMargin;
		private float _gameViewHeight;

		/// <summary>
		/// Static, so subscribers hear changes from every instance of this component.
		/// </summary>
		public static event PanelMarginChangeEventHandler PanelMarginChanged;
		public Rect ScreenSpaceViewRect { get; private set; }
		public Rect ScreenSpaceViewRectInverse { get; private set; }
		public float BottomMargin => _bottomMargin;

		private void Start()
		{
			_cameraComponent = GetComponent<Camera>();
			if (_topMarginObject == null || _bottomMarginObject == null 
				|| _backgroundObject == null)
			{
				Debug.LogError("Invalid margin object references in CameraRectSizeHandler.");
				enabled = false;
			}

			CacheStaticMargins();
			UpdateScreenSpaceViewRect();
			UpdateCameraParameters();
		}

		private void LateUpdate()
		{
			if (_backgroundObject == null)
			{
				return;
			}

			var corners = new Vector3[4];
			_backgroundObject.GetWorldCorners(corners);
			
			// corners[1] is the top-left corner, so this is the background's top edge. Example: a
			// top edge at 300 with a bottom margin of 120 gives 300. If the background drops below
			// 120, the value stays at 120.
			var backgroundMargin = Mathf.Max(corners[1].y, _bottomMargin);

			if (_backgroundMargin != backgroundMargin)
			{
				_backgroundMargin = backgroundMargin;
				UpdateScreenSpaceViewRect();

				if (PanelMarginChanged != null)
				{
					PanelMarginChanged(_backgroundMargin);
				}
			}
		}

		private void CacheStaticMargins()
		{
			var corners = new Vector3[4];
			_bottomMarginObject.GetWorldCorners(corners);
			_bottomMargin = corners[1].y;

			_topMarginObject.GetWorldCorners(corners);
			// corners[0] is the bottom-left corner. Example: on a 1920-high screen, a bottom edge
			// at 1800 gives a top margin of 120.
			_topMargin = Screen.height - corners[0].y;

			_gameViewHeight = Screen.height - _topMargin - _bottomMargin;
		}

		private void UpdateCameraParameters()
		{
			var rectSize = _gameViewHeight / Screen.height;
			var rectPosition = (1f - rectSize) - (_topMargin / Screen.height);
			_cameraComponent.rect = new Rect(0f, 0f, 1f, 1f);
		}

		private void UpdateScreenSpaceViewRect()
		{
			// Both rects share a height, e.g. 1920 - 120 - 300 = 1500. The first starts at the
			// background margin measured from the bottom; the inverse starts at the top margin for
			// top-down coordinates.
			ScreenSpaceViewRect = new Rect(0f, _backgroundMargin, Screen.width, Screen.height - _topMargin - _backgroundMargin);
			ScreenSpaceViewRectInverse = new Rect(0f, _topMargin, Screen.width, Screen.height - _topMargin - _backgroundMargin);
		}
	}
}
