/*
 * Scroll rect that reports how far the pointer moved: it remembers where a press or drag began
 * and, on release, raises PointerUp with the screen-space offset from that point. Drags also raise
 * BeginDrag and EndDrag with the normalized scroll position. A release that ends a drag raises
 * PointerUp from OnEndDrag, because OnPointerUp returns early while _isDragging is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DraroZo.Avatar
{
    public partial class AvatarScrollRect : ScrollRect, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// PointerUp reuses this signature but passes a pixel offset, not a normalized position.
        /// </summary>
        public delegate void ScrollRectEventHandler(Vector2 normalizedPosition);
        public event ScrollRectEventHandler PointerUp;
        public event ScrollRectEventHandler BeginDrag;
        public event ScrollRectEventHandler EndDrag;

        private bool _isDragging;
        private Vector2 _pointerInitialPosition;

        protected override void Awake()
        {
            base.Awake();
            _isDragging = false;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            _isDragging = true;

            _pointerInitialPosition = eventData.position;
            if (BeginDrag != null) BeginDrag(normalizedPosition);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            _isDragging = false;

            if (PointerUp != null) PointerUp(eventData.position - _pointerInitialPosition);
            if (EndDrag != null) EndDrag(normalizedPosition);
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerInitialPosition = eventData.position;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_isDragging) return;
            if (PointerUp != null) PointerUp(eventData.position - _pointerInitialPosition);
        }
    }
}
