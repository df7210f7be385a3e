// Stands in for Unity's UnityEngine.UI.ScrollRect: holds its scroll position and settings (no dragging or
// inertia runs); a change of position raises onValueChanged as in Unity.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 _normalizedPosition;
        ScrollRectEvent _onValueChanged = new ScrollRectEvent();

        public bool horizontal = true;
        public bool inertia = true;
        public Scrollbar horizontalScrollbar;
        public Vector2 velocity;

        public ScrollRectEvent onValueChanged { get { return _onValueChanged; } set { _onValueChanged = value; } }

        /// <summary>
        /// Stored as given in this stub; Unity derives it from the content and viewport bounds and
        /// moves the content when it is set.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get { return _normalizedPosition; }
            set
            {
                if (value == _normalizedPosition) return;
                _normalizedPosition = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return _normalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, _normalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return _normalizedPosition.y; }
            set { normalizedPosition = new Vector2(_normalizedPosition.x, value); }
        }

        public void StopMovement() { velocity = Vector2.zero; }
    }
}
