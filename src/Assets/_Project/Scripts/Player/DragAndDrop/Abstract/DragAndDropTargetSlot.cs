/*
 * A drop-target slot that moves its visuals through an optional child transform, or its own
 * transform when none is set. It can also switch pointer raycasting on or off for a list of UI
 * graphics.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class DragAndDropTargetSlot : AvatarMonoBehaviour, IDragAndDropTarget
	{
		[SerializeField]
		private Graphic[] _raycastTargets = null;

		[SerializeField]
		private Transform _visualsParent;

		/// <summary>
		/// Reads the same transform that SetVisualsPosition writes, so a position that is set reads
		/// back unchanged.
		/// </summary>
		public Vector3 VisualsCenter
		{
			get
			{
				if (_visualsParent != null)
				{
					return _visualsParent.position;
				}

				return transform.position;
			}
		}

		public void SetVisualsPosition(Vector3 position)
		{
			if (_visualsParent != null)
			{
				_visualsParent.position = position;
			}
			else
			{
				transform.position = position;
			}
		}

		public void SetRaycastTargetState(bool enabled)
		{
			// Null entries in the array are skipped rather than stopping the loop.
			foreach (var graphic in _raycastTargets)
			{
				if (graphic != null)
				{
					graphic.raycastTarget = enabled;
				}
			}
		}
	}
}
