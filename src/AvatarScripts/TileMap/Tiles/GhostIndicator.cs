/*
 * Placement ghost for a multi-tile object. SetSize stretches its collider, recenters its visuals
 * and pushes its arrow markers to the footprint edges using the tile map's tile size. As an
 * IDragAndDroppable it turns its own collider off between BeginDragAndDrop and EndDragAndDrop and
 * relays each drag call to the matching event. Assigning GhostVisuals destroys the previous
 * visuals, while DetachGhostVisuals lets them go without destroying them.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
	[RequireComponent(typeof(BoxCollider))]
	public class GhostIndicator:AvatarMonoBehaviour, IDragAndDroppable
	{
		[SerializeField]
		private TintHandler		_ghostIndicatorTintHandler;

		[SerializeField]
		private Transform		_ghostVisuals;
		private BoxCollider		_ghostColliderReference;

		[SerializeField]
		private Animator		_dragAndDropAnimator;

		[SerializeField]
		private GameObject[]	_arrowIndicators;

		[SerializeField]
		private float			_arrowIndicatorOffset;

		public event GhostIndicatorDragEvent	DragAndDropBegun;
		public event GhostIndicatorDragEvent	DragAndDropEnded;
		public event GhostIndicatorDragEvent	DragAndDropUpdated;

		public Vector3 TilePosition
		{
			get; private set;
		}

		public TintHandler GhostIndicatorTintHandler
		{
			get
			{
				return _ghostIndicatorTintHandler;
			}
		}

		public Transform GhostVisuals
		{
			get
			{
				return _ghostVisuals;
			}

			set
			{
				if(_ghostVisuals != null)
				{
					Object.Destroy(_ghostVisuals.gameObject);
				}

				_ghostVisuals = value;

				if(_ghostVisuals != null)
				{
					_ghostIndicatorTintHandler = _ghostVisuals.GetComponent<TintHandler>();
				}
			}
		}

		public BoxCollider _ghostCollider
		{
			get
			{
				// Fetched once and cached; RequireComponent keeps a BoxCollider on this object.
				if(_ghostColliderReference == null)
				{
					_ghostColliderReference = this.GetComponent<BoxCollider>();
				}

				return _ghostColliderReference;
			}
		}

		public Vector3 Center
		{
			get
			{
				if(_ghostCollider != null)
				{
					// Rotating the local center keeps Center on the collider's middle even when
					// the ghost is turned.
					return transform.position + (transform.rotation * _ghostCollider.center);
				}

				return transform.position;
			}
		}

		public Animator DragAndDropAnimator
		{
			get
			{
				return _dragAndDropAnimator;
			}
		}

		/// <summary>
		/// Fixed answers for the drag interface: never blocked, scrolling allowed, no hold time and
		/// zero directionality.
		/// </summary>
		public bool BlockDragAndDrop
		{
			get { return false; }
		}

		public bool AllowWorldViewScrolling
		{
			get
			{
				return true;
			}
		}

		public float DragInputHoldTime
		{
			get { return 0f; }
		}

		public Vector2 DragInputDirectionality
		{
			get { return Vector2.zero; }
		}

		public void DetachGhostVisuals()
		{
			if(_ghostVisuals != null)
			{
				// Unparenting and clearing the reference means a later GhostVisuals assignment
				// will not destroy these visuals.
				_ghostVisuals.transform.parent = null;
				_ghostVisuals = null;
			}
		}

		public void SetSize(int tileAmountX, int tileAmountY)
		{
			if(_ghostVisuals == null || _tileMapController == null)
			{
				return;
			}

			float tileSize = _tileMapController.TileSize;
			float halfTileSize = tileSize / 2;
			Vector3 tileMapVector = _tileMapController.TileMapVector;

			// The pivot sits on the first tile, so the center moves half a tile per extra tile.
			// For example, tileSize 2 with 3 by 1 tiles gives an offset of (2, 0, 0), and with a
			// TileMapVector of (1, 1, 1) gives bounds of (6, 1, 2).
			Vector3 ghostIndicatorOffset = new Vector3(halfTileSize * (tileAmountX - 1), 0f, halfTileSize * (tileAmountY - 1));
			Vector3 ghostIndicatorBounds = new Vector3(tileAmountX * tileSize * tileMapVector.x, 1, tileAmountY * tileSize * tileMapVector.z);

			for(int i = 0; i < _arrowIndicators.Length; ++i)
			{
				if(_arrowIndicators[i] != null)
				{
					// Index 0 is forward, 1 right, 2 back and 3 left, each placed half the bounds
					// plus _arrowIndicatorOffset from the center; any fifth or later entry logs an
					// error.
					switch(i)
					{
					case 0:
						_arrowIndicators[i].transform.localPosition = ghostIndicatorOffset + (Vector3.forward * (ghostIndicatorBounds.z * 0.5f + _arrowIndicatorOffset));
						break;
				
					case 1:
						_arrowIndicators[i].transform.localPosition = ghostIndicatorOffset + (Vector3.right * (ghostIndicatorBounds.x * 0.5f + _arrowIndicatorOffset));
						break;
				
					case 2:
						_arrowIndicators[i].transform.localPosition = ghostIndicatorOffset - (Vector3.forward * (ghostIndicatorBounds.z * 0.5f + _arrowIndicatorOffset));
						break;
				
					case 3:
						_arrowIndicators[i].transform.localPosition = ghostIndicatorOffset - (Vector3.right * (ghostIndicatorBounds.x * 0.5f + _arrowIndicatorOffset));
						break;

					default:
						Debug.LogError("Ghost Indicator arrows misconfigured.");
						break;
					}
				}
			}

			if(_ghostVisuals != null)
			{
				_ghostVisuals.transform.localPosition = ghostIndicatorOffset;
			}

			if(_ghostCollider != null)
			{
				_ghostCollider.center = ghostIndicatorOffset;
				_ghostCollider.size = ghostIndicatorBounds;
			}
		}

		public void SetColor(Color color)
		{
			if(_ghostIndicatorTintHandler == null)
			{
				return;
			}

			_ghostIndicatorTintHandler.CurrentColor = color;
		}

		public virtual void BeginDragAndDrop(DragAndDropInput input)
		{
			// The collider stays disabled for the whole drag until EndDragAndDrop enables it
			// again.
			if(_ghostCollider != null)
			{
				_ghostCollider.enabled = false;
			}

			if(DragAndDropBegun != null)
			{
				DragAndDropBegun(input);
			}
		}

		public virtual void UpdateDragAndDrop(DragAndDropInput input)
		{
			if(DragAndDropUpdated != null)
			{
				DragAndDropUpdated(input);
			}
		}

		public virtual void EndDragAndDrop(DragAndDropInput input)
		{
			if(_ghostCollider != null)
			{
				_ghostCollider.enabled = true;
			}

			if(DragAndDropEnded != null)
			{
				DragAndDropEnded(input);
			}
		}
	}
}
