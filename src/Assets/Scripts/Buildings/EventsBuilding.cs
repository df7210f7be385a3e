/*
 * Shows the UFO event's landing place: a tap opens the event window only while an event is active.
 * UpdateState picks the UFO state when the current event's UFO exists and its finish time has not
 * passed, and restarts the looping animation only when the state changes. PlayUFOArrive sets that
 * state itself, so a later UpdateState with the UFO still there leaves the one-shot arrival
 * animation playing.
 */
using Spine.Unity;
using UnityEngine;

// The UFO event's landing place (building type 20): opens the event window while an event runs
public class EventsBuilding : Building
{
    public const int STATE_EMPTY = 1; // no UFO
    public const int STATE_UFO = 2; // the UFO has landed

    /// <summary>
    /// Starts at 0, which is neither state, so the first UpdateState always sets an animation.
    /// </summary>
    private int _currentState;

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        if (GameManager.instance.gameState.HasActiveEvent)
        {
            GameManager.instance.GUI.showWindow(MainGUI.WINDOW_EVENT);
        }
    }

    public override void UpdateState()
    {
        base.UpdateState();

        UserUfo ufo = GameManager.instance.gameState.HasActiveEvent
            ? GameManager.instance.gameState.GetCurrentUfo(GameManager.instance.gameState.GetCurrentEvent())
            : null;
        int state = ufo != null && Helpers.GetCurrentTime() <= ufo.finish_time ? STATE_UFO : STATE_EMPTY;

        if (_currentState != state)
        {
            _currentState = state;
            Animation.state.SetAnimation(0, state == STATE_UFO ? "ufo_idle" : "idle", true);
        }
    }

    public void PlayUFOArrive()
    {
        _currentState = STATE_UFO;
        Animation.state.SetAnimation(0, "ufo_arrive", false);
    }

    private SkeletonAnimation Animation
    {
        get
        {
            var buildingObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
            return buildingObject.gameObject.GetComponent<SkeletonAnimation>();
        }
    }
}
