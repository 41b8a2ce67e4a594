// Stand-in for Unity's UnityEngine.UI.ScrollRect: content moves inside the viewport by the normalized
// positions, by drags (screen units) and by inertia; onValueChanged is raised in LateUpdate when the content
// moved, as in Unity. Bounds come from the RectTransforms' rects (no layout pass runs here).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 _velocity;
        private bool _dragging;
        private Vector2 _pointerStartPosition;
        private Vector2 _contentStartPosition;
        private Vector2 _prevContentPosition;
        private bool _hasPrevPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // The content's and the view's extents along an axis, in the view's local space.
        private void GetBounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            Rect view = viewRect.rect;
            Rect rect = m_Content.rect;
            // Only the content's position is used here, not its rotation or scale. Unity takes the
            // content bounds from its four world corners transformed into the view's local space.
            Vector3 offset = m_Content.parent == viewRect
                ? m_Content.localPosition
                : viewRect.InverseTransformPoint(m_Content.position);
            contentMin = (axis == 0 ? rect.xMin + offset.x : rect.yMin + offset.y);
            contentSize = Math.Max(axis == 0 ? rect.width : rect.height, axis == 0 ? view.width : view.height);
            viewMin = axis == 0 ? view.xMin : view.yMin;
            viewSize = axis == 0 ? view.width : view.height;
            // A content smaller than the view is aligned as Unity does, by its pivot.
            float realSize = axis == 0 ? rect.width : rect.height;
            contentMin -= (contentSize - realSize) * (axis == 0 ? m_Content.pivot.x : m_Content.pivot.y);
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null)
            {
                return 0f;
            }
            GetBounds(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize);
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            GetBounds(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize);
            float newMin = viewMin - value * (contentSize - viewSize);
            Vector2 position = m_Content.anchoredPosition;
            float shift = newMin - contentMin;
            if (Mathf.Abs(shift) > 0.01f)
            {
                if (axis == 0)
                {
                    position.x += shift;
                }
                else
                {
                    position.y += shift;
                }
                m_Content.anchoredPosition = position;
                _velocity[axis] = 0f;
            }
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal)
            {
                position.x = m_Content.anchoredPosition.x;
            }
            if (!m_Vertical)
            {
                position.y = m_Content.anchoredPosition.y;
            }
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
            }
        }

        // How far the content must move to be back inside the view (zero when it is).
        private Vector2 CalculateOffset()
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
            {
                return offset;
            }
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical)
                {
                    continue;
                }
                GetBounds(axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize);
                if (contentMin > viewMin)
                {
                    offset[axis] = viewMin - contentMin;
                }
                else if (contentMin + contentSize < viewMin + viewSize)
                {
                    offset[axis] = viewMin + viewSize - (contentMin + contentSize);
                }
            }
            return offset;
        }

        public virtual void StopMovement()
        {
            _velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }
            _pointerStartPosition = eventData.position;
            _contentStartPosition = m_Content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            // The pointer's movement is applied one to one in screen units. Unity converts it into
            // the view's local space and, for Elastic, damps the part of the drag past the edges;
            // this stub does neither.
            SetContentAnchoredPosition(_contentStartPosition + (eventData.position - _pointerStartPosition));
            if (m_MovementType == MovementType.Clamped)
            {
                SetContentAnchoredPosition(m_Content.anchoredPosition + CalculateOffset());
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _dragging = false;
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 position = m_Content.anchoredPosition;
            if (_dragging)
            {
                if (m_Inertia && deltaTime > 0f && _hasPrevPosition)
                {
                    _velocity = Vector2.Lerp(_velocity, (position - _prevContentPosition) / deltaTime, deltaTime * 10f);
                }
            }
            else if (deltaTime > 0f)
            {
                Vector2 offset = CalculateOffset();
                if (offset != Vector2.zero)
                {
                    // Clamped snaps back; Elastic returns over the elasticity time.
                    float share = m_MovementType == MovementType.Clamped || m_Elasticity <= 0f ? 1f : Mathf.Min(1f, deltaTime / m_Elasticity);
                    // Unity eases back with Mathf.SmoothDamp and keeps the velocity it produces.
                    // Here a fixed share of the offset is applied each frame and the velocity is
                    // zeroed. For example, with elasticity 0.1 and a 0.02 s frame, share is 0.2,
                    // so a 50-unit overshoot closes by 10 units.
                    position += offset * share;
                    _velocity = Vector2.zero;
                }
                else if (m_Inertia && _velocity != Vector2.zero)
                {
                    _velocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
                    // The stop test uses the length of the whole velocity vector. Unity stops each
                    // axis separately once that axis's speed falls below 1.
                    if (_velocity.magnitude < 1f)
                    {
                        _velocity = Vector2.zero;
                    }
                    position += _velocity * deltaTime;
                }
                else
                {
                    _velocity = Vector2.zero;
                }
                SetContentAnchoredPosition(position);
            }
            Vector2 current = m_Content.anchoredPosition;
            if (_hasPrevPosition && current != _prevContentPosition)
            {
                m_OnValueChanged.Invoke(normalizedPosition);
            }
            _prevContentPosition = current;
            _hasPrevPosition = true;
        }

        // Unity calls it after a layout pass; no layout pass runs here, so only src's overrides call it.
        public virtual void LayoutComplete()
        {
        }
    }
}
