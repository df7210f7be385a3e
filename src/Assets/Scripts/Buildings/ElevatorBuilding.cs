/*
 * Drives a Spine-animated elevator whose idle pose follows tutorial progress and user level, and
 * which opens the dungeon once the user reaches ELEVATOR_LEVEL. The two public flags record which
 * one-shot raise animation played last.
 */
using Spine.Unity;
using UnityEngine;

public class ElevatorBuilding : Building
{
    /// <summary>
    /// At level 6 or 7 a click shows the dungeon teaser, and from level 8 it enters the dungeon.
    /// Below level 6 a click does nothing beyond the base handling.
    /// </summary>
    public const int ELEVATOR_HALF_UP_LEVEL = 6;
    public const int ELEVATOR_LEVEL = 8;

    private SkeletonAnimation _animation;

    public bool IsElevatorUp;

    public bool IsElevatorHalfUp;

    private void Awake()
    {
        // Looks for the skeleton under ScaleObject/Building first and falls back to a direct
        // Building child.
        var buildingObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");

        _animation = buildingObject.gameObject.GetComponent<SkeletonAnimation>();
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // Until quest Tutorial_22 is completed the elevator idles down at any level. UpdateState
        // does not touch IsElevatorUp or IsElevatorHalfUp.
        if (GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_22"))
        {
            var userLevel = GameManager.instance.gameState.getUserLevel();

            if (userLevel >= ELEVATOR_LEVEL)
            {
                PlayAnimation("UpIdle", true);
            }
            else
            {
                PlayAnimation("HalfUpIdle", true);
            }
        }
        else
        {
            PlayAnimation("DownIdle", true);
        }
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        var userLevel = GameManager.instance.gameState.getUserLevel();

        if (userLevel >= ELEVATOR_LEVEL)
        {
            TutorialBase.RemoveArrow();

            GameManager.instance.GUI.HideTutorialPopup();
            GameManager.instance.GoToDungeon();
        }
        else if (userLevel >= ELEVATOR_HALF_UP_LEVEL)
        {
            GameManager.instance.GUI.showWindow("TeaserDungeon");
        }
    }

    /// <summary>
    /// Resets the pose and clears tracks first, so bones from the previous animation do not carry
    /// into the new one on track 0.
    /// </summary>
    private void PlayAnimation(string animationName, bool loop)
    {
        _animation.skeleton.SetToSetupPose();
        _animation.state.ClearTracks();
        _animation.state.SetAnimation(0, animationName, loop);
    }

    public void AnimateUp()
    {
        // The flags stop a one-shot animation that already played from restarting, and setting one
        // flag clears the other.
        if (IsElevatorUp)
        {
            return;
        }

        IsElevatorHalfUp = false;
        IsElevatorUp = true;

        PlayAnimation("Up", false);
    }

    public void AnimateHalfUp()
    {
        if (IsElevatorHalfUp)
        {
            return;
        }

        IsElevatorHalfUp = true;
        IsElevatorUp = false;

        PlayAnimation("HalfUp", false);
    }
}
