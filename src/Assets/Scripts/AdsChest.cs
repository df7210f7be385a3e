/*
 * A building that flies along a waypoint path while a rewarded video is available and opens the
 * video-ad window when clicked. The static CheckConditions is the entry point: outside friend
 * farms and dungeons it starts a flight with FirstFlyTime if a video can play, and otherwise stops
 * all tweens and puts the chest back. Once a flight completes it starts the next one with
 * CycleFlyTime, so it loops until reset. IsFlying stops a second path from being started over a
 * running one.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class AdsChest : Building
{
    public const int ADS_LEVEL = 12;

    public List<GameObject> Waypoints;
    public bool IsFlying;
    public float FirstFlyTime = 20.0f;
    public float CycleFlyTime = 20.0f;
    /// <summary>
    /// Captured in Awake and restored by SetToStartPosition.
    /// </summary>
    private Vector3 _startPosition;

    new void Awake()
    {
        // `new` hides the base Awake, so it has to be called explicitly for the base setup to run.
        base.Awake();
        // Тут запомнить стартовую позицию
        _startPosition = transform.localPosition;
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        GameManager.instance.GUI.showWindow("VideoAD");
    }

    public void AnimateFly(float time)
    {
        // Repeated CheckConditions calls return here instead of stacking paths.
        if (IsFlying) { return; }
        IsFlying = true;

        Vector3[] waypoints = new Vector3[Waypoints.Count];
        for (var i = 0; i < Waypoints.Count; i++)
        {
            // Each waypoint may have a different parent, so its position goes to world space and
            // then into this object's parent space, because DOLocalPath works in local
            // coordinates.
            waypoints[i] = transform.parent.InverseTransformPoint(Waypoints[i].transform.parent.TransformPoint(Waypoints[i].transform.localPosition));
        }

        transform.DOLocalPath(waypoints, time, PathType.CatmullRom, PathMode.Sidescroller2D).SetEase(Ease.Linear).OnComplete(() =>
        {
            // The flag must be cleared before recursing; otherwise the guard at the top would stop
            // the next loop.
            IsFlying = false;
            AnimateFly(CycleFlyTime);
        });
    }

    public void SetToStartPosition()
    {
        // Killing the transform's tweens also prevents the OnComplete callback from starting
        // another loop.
        DOTween.Kill(transform);
        transform.localPosition = _startPosition;
        IsFlying = false;
    }

    public static void CheckConditions()
    {
        GameManager gm = GameManager.instance;
        if (gm.atFriendsFarm) { return; }
        if (gm.atDungeon) { return; }

        if (AdsHelpers.HasVideoToPlay())
        {
            Debug.Log("Ads FLYING!!!");
            gm.GUI.AdsChest.GetComponent<AdsChest>().AnimateFly(gm.GUI.AdsChest.GetComponent<AdsChest>().FirstFlyTime);
        }
        else
        {
            gm.GUI.AdsChest.GetComponent<AdsChest>().SetToStartPosition();
        }
    }
}
