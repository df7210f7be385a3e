/*
 * Base class for popup windows that keeps the GUI's current-window record, sibling draw order and
 * close rules in step. Init makes the window current and remembers any window it covers.
 * closeWindow makes that window current again, then either plays a close animation or deactivates
 * at once. Closing by tap is blocked until WindowOpened's coroutine sets CanBeClosed after
 * CLOSE_DELAY seconds.
 */
using UnityEngine;
using System.Collections;

public class Window : MonoBehaviour
{
    public bool CloseByEmptySpaceTap = true;
    public bool HasClosingAnimation = true;
    public static float CLOSE_DELAY = 0.2f;

    [HideInInspector]
    public bool CanBeClosed;
    [HideInInspector]
    public bool IsOpening;
    [HideInInspector]
    public bool IsClosing;

    /// <summary>
    /// The window that was current when this one opened; closeWindow makes it current again and
    /// clears this field.
    /// </summary>
    private GameObject _previousOverlayWindow;

    public virtual void Init(object payload, System.Action callback)
    {
        if (GameManager.instance != null && GameManager.instance.GUI != null)
        {
            GameManager.instance.GUI.HideAdvicePanel(false);

            // Calling Init again on the window that is already current leaves the opening flags as
            // they are.
            if (GameManager.instance.GUI.CurrentVisibleWindow != gameObject)
            {
                IsOpening = true;
                CanBeClosed = false;
            }

            if (GameManager.instance.GUI.CurrentVisibleWindow != null && GameManager.instance.GUI.CurrentVisibleWindow != gameObject)
            {
                _previousOverlayWindow = GameManager.instance.GUI.CurrentVisibleWindow;
            }

            // The overlay goes last first and then this window, so the window draws above the
            // overlay; an active tutorial popup is then moved above both.
            GameManager.instance.GUI.backgroundOverlay.transform.SetAsLastSibling();
            transform.SetAsLastSibling();
            GameManager.instance.GUI.CurrentVisibleWindow = gameObject;

            if (GameManager.instance.GUI.TutorialPopup.activeSelf)
            {
                GameManager.instance.GUI.TutorialPopup.transform.SetAsLastSibling();
            }
        }
    }

    public virtual void closeWindow(bool immediately = false)
    {
        // An immediate close skips the wait for CanBeClosed.
        if (!immediately && !CanBeClosed)
        {
            return;
        }

        IsClosing = true;

        if (GameManager.instance != null && GameManager.instance.GUI != null)
        {
            if (_previousOverlayWindow != null)
            {
                GameManager.instance.GUI.CurrentVisibleWindow = _previousOverlayWindow;
            }
            else
            {
                GameManager.instance.GUI.CurrentVisibleWindow = null;
            }

            _previousOverlayWindow = null;
        }

        Animator animator = GetComponent<Animator>();

        // With an animator and HasClosingAnimation, DeactivateWindow is not called here, so the
        // object stays active after this method returns.
        if (animator && HasClosingAnimation)
        {
            GetComponent<Animator>().Play("WindowClose");
        }
        else
        {
            DeactivateWindow();
        }

        if (GameManager.instance != null && GameManager.instance.TutorialEngine != null)
        {
            GameManager.instance.TutorialEngine.Process();
        }

        if (GameManager.instance != null && GameManager.instance.GUI != null)
        {
            GameManager.instance.GUI.UpdateIndicators();
        }
    }

    public virtual void emptySpaceTap()
    {
        if (!CanBeClosed)
        {
            return;
        }

        if (CloseByEmptySpaceTap)
        {
            closeWindow();
        }
    }

    public virtual void DeactivateWindow()
    {
        IsClosing = false;

        if (GameManager.instance != null && GameManager.instance.GUI != null && GameManager.instance.GUI.CurrentVisibleWindow != null)
        {
            // The current window set in closeWindow is brought to the front before this one is
            // hidden.
            GameManager.instance.GUI.CurrentVisibleWindow.transform.SetAsLastSibling();
        }

        gameObject.SetActive(false);

        if (GameManager.instance != null && GameManager.instance.GUI != null)
        {
            GameManager.instance.GUI.OnWindowClose(gameObject.name);
        }
    }

    public virtual void WindowOpened()
    {
        IsOpening = false;
        // The coroutine is started by name, so renaming the method breaks this call.
        StartCoroutine("setWindowClosingFlag");
    }

    IEnumerator setWindowClosingFlag()
    {
        yield return new WaitForSeconds(CLOSE_DELAY);
        CanBeClosed = true;
    }
}
