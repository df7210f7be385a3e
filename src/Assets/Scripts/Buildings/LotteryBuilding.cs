/*
 * Keeps the lottery building's Spine animation in step with whether a spin is available, and opens
 * the "Lottery" window on click. UpdateState loops "ready" while the player holds at least
 * SPIN_PRICE tickets or a spin is already paid, and loops "idle" otherwise. _currentState records
 * the last animation set, so the animation is restarted only when that condition flips.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LotteryBuilding : Building
{
    public const int SPIN_PRICE = 5; // Стоимость спина в лотерею
    public const int STATE_IDLE = 1; // Не запущена
    public const int STATE_SHINING = 2; // Готова к запуску

    /// <summary>
    /// Starts as STATE_IDLE, so the first UpdateState with too few tickets and no paid spin leaves
    /// the building's default animation untouched.
    /// </summary>
    private int _currentState = STATE_IDLE;

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        GameManager.instance.GUI.showWindow("Lottery");
    }

    public override void UpdateState()
    {
        base.UpdateState();

        if (GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_TICKET) >=
            SPIN_PRICE || GameManager.instance.gameState.LotteryPayed)
        {
            if (_currentState != STATE_SHINING)
            {
                var buildingObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
                buildingObject.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ready", true);
                _currentState = STATE_SHINING;
            }
        }
        else
        {
            if (_currentState != STATE_IDLE)
            {
                var buildingObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
                SkeletonAnimation skeletonAnimation = buildingObject.gameObject.GetComponent<SkeletonAnimation>();
                skeletonAnimation.state.SetAnimation(0, "idle", true);
                _currentState = STATE_IDLE;
            }
        }
    }
}
