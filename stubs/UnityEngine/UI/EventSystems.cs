// Stand-in for Unity's UnityEngine.EventSystems: the UIBehaviour base, the EventSystem (selection, no raycasts
// since nothing is drawn), the input modules, event data and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _eventSystems = new List<EventSystem>();
        private GameObject _currentSelected;
        private bool _selecting;

        // The most recently enabled EventSystem.
        public static EventSystem current
        {
            get { return _eventSystems.Count > 0 ? _eventSystems[_eventSystems.Count - 1] : null; }
            // In Unity, current is the first enabled EventSystem, and setting it moves a listed
            // one to the front and logs an error for an unlisted one. Here, setting one puts it
            // last in the list even when it is not enabled, and setting null changes nothing.
            set
            {
                _eventSystems.Remove(value);
                if (value != null)
                {
                    _eventSystems.Add(value);
                }
            }
        }

        public bool alreadySelecting => _selecting;

        protected override void OnEnable()
        {
            base.OnEnable();
            _eventSystems.Remove(this);
            _eventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            _eventSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A call made while another selection is in progress returns silently here, whereas
            // Unity logs an error in that case.
            if (_selecting || selected == _currentSelected)
            {
                return;
            }
            _selecting = true;
            GameObject previous = _currentSelected;
            _currentSelected = selected;
            if (previous != null)
            {
                foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(previous))
                {
                    handler.OnDeselect(pointer);
                }
            }
            if (selected != null)
            {
                foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected))
                {
                    handler.OnSelect(pointer);
                }
            }
            _selecting = false;
        }

        private static List<T> Handlers<T>(GameObject target) where T : class, IEventSystemHandler
        {
            var handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }

        // Nothing is drawn, so no pointer is ever over a UI element.
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }
    public abstract class PointerInputModule : BaseInputModule { }
    public class StandaloneInputModule : PointerInputModule { }
    public abstract class BaseRaycaster : UIBehaviour { }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public Vector2 screenPosition;

        public bool isValid => module != null && gameObject != null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
}
