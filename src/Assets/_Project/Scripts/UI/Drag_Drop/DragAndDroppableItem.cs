/*
 * A UI element that can be dragged. It forwards begin, update and end calls from the drag-and-drop
 * system to its C# events, and exposes the settings that system reads: hold time, drag direction,
 * animator, and whether dragging is blocked.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	public partial class DragAndDroppableItem : AvatarMonoBehaviour, IDragAndDroppable
	{
		[SerializeField]
		private float _dragInputHoldTime;
		[SerializeField]
		private Vector2 _dragInputDirectionality;

		private bool _blockDragAndDrop;

		[SerializeField]
		private Animator _dragAndDropAnimator;

		/// <summary>
		/// These defaults apply to a newly added component. Serialized values set in the editor
		/// overwrite them.
		/// </summary>
		public DragAndDroppableItem()
		{
			_dragInputHoldTime = -1f;
			_dragInputDirectionality = Vector2.up;
		}

		public event GhostIndicatorDragEvent DragAndDropBegun;
		public event GhostIndicatorDragEvent DragAndDropEnded;
		public event GhostIndicatorDragEvent DragAndDropUpdated;

		public float DragInputHoldTime => _dragInputHoldTime;

		/// <summary>
		/// UI items never let the world view scroll during a drag.
		/// </summary>
		public bool AllowWorldViewScrolling => false;

		/// <summary>
		/// Writable at runtime, so subclasses can lock or unlock dragging, as
		/// FloatingProductOptionItem does for locked items.
		/// </summary>
		public bool BlockDragAndDrop
		{
			get => _blockDragAndDrop;
			set => _blockDragAndDrop = value;
		}

		public Animator DragAndDropAnimator => _dragAndDropAnimator;

		public Vector2 DragInputDirectionality => _dragInputDirectionality;

		/// <summary>
		/// Each of these methods only forwards input to subscribers. With no subscribers, nothing
		/// happens.
		/// </summary>
		public void BeginDragAndDrop(DragAndDropInput input)
		{
			if (DragAndDropBegun != null)
			{
				DragAndDropBegun(input);
			}
		}

		public void UpdateDragAndDrop(DragAndDropInput input)
		{
			if (DragAndDropUpdated != null)
			{
				DragAndDropUpdated(input);
			}
		}

		public void EndDragAndDrop(DragAndDropInput input)
		{
			if (DragAndDropEnded != null)
			{
				DragAndDropEnded(input);
			}
		}
	}
}
