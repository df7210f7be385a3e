// Stands in for Unity's selectable controls (UnityEngine.UI.Selectable, Button, Scrollbar, SpriteState,
// AnimationTriggers): they hold their state; a pointer click on an interactable button calls onClick.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
        public string highlightedTrigger = "Highlighted";
        public string pressedTrigger = "Pressed";
        public string disabledTrigger = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
    {
        bool _interactable = true;

        public Graphic targetGraphic;
        public SpriteState spriteState;
        public AnimationTriggers animationTriggers = new AnimationTriggers();

        /// <summary>
        /// Unity also updates the look and clears this control's selection when it turns off; this
        /// stub only stores the flag.
        /// </summary>
        public bool interactable { get { return _interactable; } set { _interactable = value; } }

        public Image image
        {
            // Unity returns the target graphic as an Image, else null; this stub falls back to the
            // object's own Image.
            get { return targetGraphic != null ? targetGraphic as Image : GetComponent<Image>(); }
            set { targetGraphic = value; }
        }

        public Animator animator { get { return GetComponent<Animator>(); } }

        // Interactable, and no CanvasGroup above forbids it.
        public virtual bool IsInteractable()
        {
            if (!_interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
        }

        /// <summary>
        /// Empty here; in Unity these change the control's look.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class Scrollbar : Selectable
    {
    }
}
