// Stands in for Unity's UnityEngine.EventSystems.EventSystem, UIBehaviour and the input modules: the event system
// keeps the selected object and, each frame, lets its input module Process(); the headless input has no touches
// and no mouse buttons pressed, and nothing is under the pointer (there are no raycasters).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();

        GameObject _selected;

        public static EventSystem current
        {
            get { return s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null; }
            set
            {
                s_systems.Remove(value);
                if (value != null) s_systems.Add(value);
            }
        }

        public GameObject currentSelectedGameObject { get { return _selected; } }

        /// <summary>
        /// Only stores the object here; Unity also sends deselect and select events to the old and
        /// new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { _selected = selected; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { _selected = selected; }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        /// <summary>
        /// Always false here; Unity raycasts the pointer's position against the UI.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return false; }

        /// <summary>
        /// Only empties the list here; Unity fills it from the active raycasters, sorted.
        /// </summary>
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults) { raycastResults.Clear(); }

        /// <summary>
        /// The most recently enabled event system becomes current here, whereas Unity keeps the
        /// earliest enabled one current until it is disabled or current is set.
        /// </summary>
        protected virtual void OnEnable() { current = this; }
        protected virtual void OnDisable() { s_systems.Remove(this); }

        protected virtual void Update()
        {
            if (current != this) return;
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                if (module.IsActive())
                {
                    module.Process();
                    break;
                }
        }
    }

    // Stands in for Unity's BaseInput: the input device a module reads (headless: nothing pressed).
    public class BaseInput : UIBehaviour
    {
        public virtual int touchCount { get { return Input.touchCount; } }
        public virtual Touch GetTouch(int index) { return Input.GetTouch(index); }
        public virtual Vector2 mousePosition { get { return Input.mousePosition; } }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        BaseInput _input;

        public BaseInput input
        {
            get
            {
                if (_input == null)
                {
                    _input = GetComponent<BaseInput>();
                    if (_input == null) _input = gameObject.AddComponent<BaseInput>();
                }
                return _input;
            }
        }

        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        readonly Dictionary<int, PointerEventData> _pointers = new Dictionary<int, PointerEventData>();

        protected PointerEventData GetPointerData(int id)
        {
            PointerEventData data;
            if (!_pointers.TryGetValue(id, out data))
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                _pointers[id] = data;
            }
            return data;
        }

        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            PointerEventData data = GetPointerData(input.fingerId);
            pressed = input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            data.delta = pressed ? Vector2.zero : input.position - data.position;
            data.position = input.position;
            data.button = PointerEventData.InputButton.Left;
            data.pointerCurrentRaycast = Raycast(data);
            return data;
        }

        protected virtual MouseState GetMousePointerEventData(int id)
        {
            var state = new MouseState();
            foreach (PointerEventData.InputButton button in new[] { PointerEventData.InputButton.Left, PointerEventData.InputButton.Right, PointerEventData.InputButton.Middle })
            {
                PointerEventData data = GetPointerData(kMouseLeftId - (int)button);
                Vector2 position = input.mousePosition;
                data.delta = position - data.position;
                data.position = position;
                data.button = button;
                data.pointerCurrentRaycast = Raycast(data);
                state.SetButtonState(button, data);
            }
            return state;
        }

        RaycastResult Raycast(PointerEventData data)
        {
            var results = new List<RaycastResult>();
            EventSystem system = eventSystem;
            if (system != null) system.RaycastAll(data, results);
            return results.Count > 0 ? results[0] : new RaycastResult();
        }

        protected void ClearSelection()
        {
            EventSystem system = eventSystem;
            if (system != null) system.SetSelectedGameObject(null);
        }

        public class MouseButtonEventData
        {
            public PointerEventData buttonData;
        }

        public class ButtonState
        {
            public PointerEventData.InputButton button;
            public MouseButtonEventData eventData;
        }

        public class MouseState
        {
            readonly List<ButtonState> _states = new List<ButtonState>();

            public ButtonState GetButtonState(PointerEventData.InputButton button)
            {
                foreach (ButtonState s in _states)
                    if (s.button == button) return s;
                var state = new ButtonState { button = button, eventData = new MouseButtonEventData() };
                _states.Add(state);
                return state;
            }

            public void SetButtonState(PointerEventData.InputButton button, PointerEventData data)
            {
                GetButtonState(button).eventData.buttonData = data;
            }
        }
    }

    // Headless: no touches or mouse presses come in, so there is nothing to send to handlers.
    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Empty here, unlike Unity's module, which also sends navigation, submit and cancel events
        /// from keys.
        /// </summary>
        public override void Process() { }
    }
}
