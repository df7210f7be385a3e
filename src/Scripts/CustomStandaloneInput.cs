/*
 * Runs the standalone input module's per-frame processing behind a tutorial gate. While the
 * tutorial reports something blocked, every touch, or mouse pointer 0 when there are no touches,
 * is checked against the tutorial's allowed targets. A disallowed target clears selection and
 * skips all event dispatch for that frame.
 */
using UnityEngine.EventSystems;

public class CustomStandaloneInput : StandaloneInputModule
{
    public override void Process ()
    {
        if (GameManager.instance.TutorialEngine.IsSomethingBlocked ())
        {
            if (input.touchCount > 0)
            {
                for (int i = 0; i < input.touchCount; i++)
                {
                    UnityEngine.Touch touch = input.GetTouch (i);
                    // Indirect touches are never checked against the tutorial.
                    if (touch.type == UnityEngine.TouchType.Indirect)
                    {
                        continue;
                    }
                    bool pressed;
                    bool released;

                    PointerEventData pointerData = GetTouchPointerEventData (touch, out pressed, out released);

                    // A single disallowed touch stops processing of every touch this frame.
                    if (!GameManager.instance.TutorialEngine.CanClick (pointerData.pointerCurrentRaycast.gameObject))
                    {
                        ClearSelection ();
                        return;

                    }
                }
            } else
            {
                var pointer = GetMousePointerEventData (0);

                var leftData = pointer.GetButtonState (PointerEventData.InputButton.Left).eventData;

                // This check runs whether or not the button is pressed, so hovering over a
                // disallowed object also suppresses input.
                if (!GameManager.instance.TutorialEngine.CanClick (leftData.buttonData.pointerCurrentRaycast.gameObject))
                {
                    ClearSelection ();
                    return;
                }
            }

        }
        base.Process ();
    }
}
