/*
 * Shows one of five level-dependent warehouse visuals and plays a random Spine clip on the active
 * one every few seconds. Awake looks up the five children under ScaleObject. UpdateState turns on
 * the visual for the current level and records its SkeletonAnimation. The coroutine started in
 * Start reads that shared field on each pass. A click records advice and opens the storage window.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;

public class WarehouseBuilding : Building
{
    GameObject _building;
    GameObject _building2;
    GameObject _building3;
    GameObject _building4;
    GameObject _building5;
    /// <summary>
    /// Set by UpdateState and read by Animate; stays null until a level of 2 or higher is shown.
    /// </summary>
    SkeletonAnimation _currentAnimationObject;

    public override void Awake()
    {
        base.Awake();
        _building = transform.Find("ScaleObject/Building").gameObject;
        _building2 = transform.Find("ScaleObject/Building2").gameObject;
        _building3 = transform.Find("ScaleObject/Building3").gameObject;
        _building4 = transform.Find("ScaleObject/Building4").gameObject;
        _building5 = transform.Find("ScaleObject/Building5").gameObject;

        indicatorType = Indicator.EXCLAMATION_INDICATOR;
    }

    public override void Start()
    {
        base.Start();
        StartCoroutine(Animate());
    }

    public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick (fromSwype, swypeType, swypeItemId);
        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.UpdateWarehouse, userBuilding.id);
        GameManager.instance.GUI.showWindow("StorageWindow");
    }

    public override void UpdateState ()
    {
        base.UpdateState ();

        // Level 0–1 shows Building, 2–3 Building2, 4–5 Building3, 6–9 Building4, and 10 or more
        // Building5; for example, level 5 fails the < 4 test but passes < 6, so Building3 is
        // shown.
        int lvl = userBuilding.configuration.level;

        if(lvl < 2)
        {
            // This branch records no animation, so Animate keeps targeting whatever it had before,
            // or nothing.
            _building.SetActive(true);
            _building2.SetActive(false);
            _building3.SetActive(false);
            _building4.SetActive(false);
            _building5.SetActive(false);
        }
        else if(lvl < 4)
        {
            _building2.SetActive(true);
            _currentAnimationObject = _building2.GetComponent<SkeletonAnimation>();
            _building.SetActive(false);
            _building3.SetActive(false);
            _building4.SetActive(false);
            _building5.SetActive(false);
        }
        else if (lvl < 6)
        {
            _building3.SetActive(true);
            _currentAnimationObject = _building3.GetComponent<SkeletonAnimation>();
            _building.SetActive(false);
            _building2.SetActive(false);
            _building4.SetActive(false);
            _building5.SetActive(false);
        }
        else if (lvl < 10)
        {
            _building4.SetActive(true);
            _currentAnimationObject = _building4.GetComponent<SkeletonAnimation>();
            _building.SetActive(false);
            _building2.SetActive(false);
            _building3.SetActive(false);
            _building5.SetActive(false);
        }
        else
        {
            _building5.SetActive(true);
            _currentAnimationObject = _building5.GetComponent<SkeletonAnimation>();
            _building.SetActive(false);
            _building2.SetActive(false);
            _building3.SetActive(false);
            _building4.SetActive(false);
        }
    }

    IEnumerator Animate()
    {
        while(true)
        {
            if (_currentAnimationObject != null)
                _currentAnimationObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation" + Random.Range(1, 3), false);

            // Waits a random 3 to 5 seconds between clips.
            yield return new WaitForSeconds(Random.Range(3f, 5f));
        }
    }
}
