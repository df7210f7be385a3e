/*
 * On-screen badge for the active hero, either the typhoon or the hero of the current super order,
 * each drawn with a Spine skin named "hero" plus its id. Check picks the hero and shows or hides
 * the badge. AnimateEntrance plays a start animation at the screen centre and then flies the hero
 * back to its resting spot. UpdateTimer, which also runs whenever item counts change, moves
 * between the counting and ready states and writes either the typhoon level text or a
 * collected/needed counter. Super-order heroes stay hidden until the tutorial step "Tutorial_21_1"
 * is remembered.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SmartLocalization;
using System.Collections;
using System.Collections.Generic;

public class SuperHeroIndicator : MonoBehaviour
{
    /// <summary>
    /// User level at which the typhoon ends. It is also the number inserted into the countdown
    /// text.
    /// </summary>
    public const int TYPHOON_LEVEL = 6;
    
    /// <summary>
    /// Values held in _currentState. SetState lets other code set them directly, for example
    /// STATE_BLOCKED.
    /// </summary>
    public const int STATE_HIDDEN = 0;
    const int STATE_FLYING = 1;
    public const int STATE_TYPHOON_COUNTING = 2;
    const int STATE_TYPHOON_READY = 3;
    public const int STATE_BLOCKED = 4;
    /// <summary>
    /// -1 means no hero. The typhoon id marks the typhoon, and any larger id is a super-order hero.
    /// </summary>
    int _heroId = -1;
    int _currentState = 0;
    GameObject _innerContainer;
    SkeletonGraphic _animation;
    Text _timer;
    Text _items;
    GameObject _check;

    private Vector3 _originalPosition;

    void Awake()
    {
        _innerContainer = transform.Find("Hero").gameObject;
        _animation = transform.Find("Hero/hero_countdown").GetComponent<SkeletonGraphic>();
        _timer = transform.Find("Hero/HeroTimer").GetComponent<Text>();
        _items = transform.Find("Hero/ItemsCounter").GetComponent<Text>();
        _check = transform.Find("Hero/Check").gameObject;
    }
    
    void Start(){
        // Keeps the item counter and the ready check in step with the inventory.
        EventManager.StartListening("EventManager.ItemCountChanged", UpdateTimer);
    }
    
    public void Check()
    {
        _heroId = -1;
        // A typhoon timer of -1 or 1 means no typhoon. UpdateTimer writes 1 when the typhoon ends.
        if (GameManager.instance.gameState.typhoonTimer != -1 && GameManager.instance.gameState.typhoonTimer != 1)
        {
            _heroId = (int) UserOrderType.Typhoon;
        }
        else
        {
            var superOrders = new List<UserOrder>();
            // Only super orders whose finish is not -1 count, and the first such order in the list
            // supplies the hero.
            foreach (var userOrder in GameManager.instance.gameState.ordersHolder.list)
            {
                if (userOrder.IsSuper && userOrder.finish != -1)
                {
                    superOrders.Add(userOrder);
                }
            }
            if (superOrders.Count > 0)
            {
                _heroId = superOrders[0].HeroId;
            }
        }

        // The badge is shown only from the hidden state, so a call while it is already visible
        // keeps its current state.
        if (_currentState == STATE_HIDDEN && _heroId != -1)
        {
            if(_heroId > (int) UserOrderType.Typhoon && !GameManager.instance.gameState.RememberedTutorialsSteps.Contains("Tutorial_21_1"))
                return;
            gameObject.SetActive(true);
            _timer.gameObject.SetActive(_heroId == (int) UserOrderType.Typhoon);
            _items.gameObject.SetActive(_heroId > (int) UserOrderType.Typhoon);
            _check.SetActive(false);
            _currentState = STATE_FLYING;
            UpdateTimer();
        }
        else if (_heroId == -1)
        {
            gameObject.SetActive(false);
            _currentState = STATE_HIDDEN;
        }
    }

    public void SetState(int state)
    {
        _currentState = state;
    }

    /// <summary>
    /// Shows the badge but keeps the inner hero hidden until the coroutine starts the entrance.
    /// heroId defaults to the typhoon.
    /// </summary>
    public void AnimateEntrance(int heroId = (int) UserOrderType.Typhoon, int animatedItemsBefore = 0)
    {
        if(_heroId > (int) UserOrderType.Typhoon && !GameManager.instance.gameState.RememberedTutorialsSteps.Contains("Tutorial_21_1"))
            return;
        _heroId = heroId;
        gameObject.SetActive(true);
        _innerContainer.SetActive(false);
        StartCoroutine(EntranceAnimation(animatedItemsBefore));
    }

    IEnumerator EntranceAnimation(int animatedItemsBefore = 0)
    {
        // Staggers the entrance behind earlier item animations at 0.3 s each, so 3 items wait 0.9
        // s. With none, it waits only for the end of the frame.
        if (animatedItemsBefore == 0)
        {
            yield return new WaitForEndOfFrame();
        }
        else
        {
            yield return new WaitForSeconds(animatedItemsBefore * 0.3f);
        }
        _currentState = STATE_FLYING;
        _innerContainer.SetActive(true);
        _timer.gameObject.SetActive(false);
        _items.gameObject.SetActive(false);
        _check.SetActive(false);

        // The resting position is saved before the hero moves to the screen centre, converted into
        // this transform's local space, so the fly-back knows where to land.
        _originalPosition = _innerContainer.transform.localPosition;
        Vector2 valueInCanvasSpace;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
            new Vector3(Screen.width / 2f, Screen.height / 2f, 0), Camera.main, out valueInCanvasSpace);

        _innerContainer.transform.localPosition = valueInCanvasSpace;
        _animation.AnimationState.ClearTracks();
        _animation.Skeleton.SetToSetupPose();
        _animation.Skeleton.SetSkin("hero" + _heroId);
        _animation.AnimationState.SetAnimation(0, "hero_timer_start", false);
        // The flight starts when the start animation completes.
        _animation.AnimationState.Complete += FlyToOriginalPosition;
    }

    void FlyToOriginalPosition(Spine.TrackEntry trackEntry = null)
    {
        // Unsubscribing first makes the handler run once per entrance. Without it, later
        // animations on this state would trigger it again.
        _animation.AnimationState.Complete -= FlyToOriginalPosition;

        // The path dips 50 units left and down from the centre and ends at the saved position,
        // over 1.2 s with a cubic ease-in.
        var animationPoints = new[]
        {
            new Vector3(_innerContainer.transform.localPosition.x - 50, _innerContainer.transform.localPosition.y - 50,
                0f),
            new Vector3(_originalPosition.x, _originalPosition.y,
                0f)
        };

        _innerContainer.transform.DOLocalPath(
                animationPoints, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100, null)
            .SetEase(Ease.InCubic);
        if (_heroId == (int) UserOrderType.Typhoon)
        {
            _timer.gameObject.SetActive(true);
            _items.gameObject.SetActive(false);
            _check.SetActive(false);
        }
        else
        {
            _timer.gameObject.SetActive(false);
            _items.gameObject.SetActive(true);
            _check.SetActive(false);
        }
        
        UpdateTimer();
    }    

    public void UpdateTimer()
    {
        // A blocked badge ignores all updates, including those from item-change events.
        if (_currentState == STATE_BLOCKED)
        {
            return;
        }
        if (_heroId > (int) UserOrderType.Typhoon && !GameManager.instance.gameState.RememberedTutorialsSteps.Contains("Tutorial_21_1"))
            return;
        var userLevel = GameManager.instance.gameState.getUserLevel(-1, false);
        // Reaching TYPHOON_LEVEL ends the typhoon. The badge hides, the hero is cleared, and
        // typhoonTimer is set to 1 so Check no longer picks the typhoon.
        if (_heroId == (int) UserOrderType.Typhoon && userLevel >= TYPHOON_LEVEL && _currentState != STATE_HIDDEN)
        {
            _currentState = STATE_HIDDEN;
            _heroId = -1;
            GameManager.instance.gameState.typhoonTimer = 1;
            List<ItemWithCount> itemsWithCounts;
            itemsWithCounts = new List<ItemWithCount>
            {
                new ItemWithCount
                {
                    item_id = 11,
                    item_count = 0
                }
            };
            GameManager.instance.gameState.AddItems(itemsWithCounts, "Unknown", 0, false);
            gameObject.SetActive(false);
        }
        else if (_heroId > (int)UserOrderType.Typhoon && CanCompleteCurrentSuperOrder() && _currentState != STATE_TYPHOON_READY)
        {
            // The ready state is entered once. The looping "hero_ready" animation and the check
            // mark replace the counter.
            _currentState = STATE_TYPHOON_READY;
            _animation.AnimationState.ClearTracks();
            _animation.Skeleton.SetSkin("hero" + _heroId);
            _animation.Skeleton.SetToSetupPose();
            _animation.AnimationState.SetAnimation(0, "hero_ready", true);
            _timer.gameObject.SetActive(false);
            _items.gameObject.SetActive(false);
            _check.SetActive(true);
            gameObject.SetActive(true);
        }
        else if ((_heroId == (int)UserOrderType.Typhoon && userLevel < TYPHOON_LEVEL) || (_heroId > (int)UserOrderType.Typhoon && !CanCompleteCurrentSuperOrder()))
        {
            // The glow animation restarts only on entering the counting state, so repeated calls
            // do not reset it.
            if (_currentState != STATE_TYPHOON_COUNTING)
            {
                _currentState = STATE_TYPHOON_COUNTING;
                _animation.AnimationState.ClearTracks();
                _animation.Skeleton.SetSkin("hero" + _heroId);
                _animation.Skeleton.SetToSetupPose();
                _animation.AnimationState.SetAnimation(0, "hero_timer_glow", true);
                gameObject.SetActive(true);
            }
        }
        // Text is written only while not ready, because the ready state shows the check mark
        // instead.
        if (_heroId == (int)UserOrderType.Typhoon && _currentState != STATE_TYPHOON_READY)
        {
            _timer.text = String.Format(LanguageManager.Instance.GetTextValue("gui_typhoon_coundown"), TYPHOON_LEVEL);
        }
        else if (_heroId > (int)UserOrderType.Typhoon && _currentState != STATE_TYPHOON_READY)
        {
            // The needed count is the valuable items plus one for the hero condition. An order
            // with 3 valuable items, 2 of them held and the hero at level, shows "3 / 4".
            _items.text = (SuperOrderItemsInInventory() + SuperOrderHeroCondition()) + " / " +
                          (SuperOrderItems() + 1);
        }
    }

    bool CanCompleteCurrentSuperOrder()
    {
        // True only when every valuable cost entry is held and the hero condition is met.
        return SuperOrderItemsInInventory() + SuperOrderHeroCondition() == SuperOrderItems() + 1;
    }

    /// <summary>
    /// Counts cost entries whose item id is at least MINIMUM_VALUABLE_ITEM. Quantities are not
    /// summed.
    /// </summary>
    int SuperOrderItems()
    {
        var valuableItemsCounter = 0;
        var orderInfo = GameManager.instance.gameState.GetSuperOrder();
        foreach (var orderCost in orderInfo.cost)
        {
            if (orderCost.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
            {
                valuableItemsCounter++;
            }
        }
        return valuableItemsCounter;
    }

    int SuperOrderItemsInInventory()
    {
        var valuableItemsCounter = 0;
        var orderInfo = GameManager.instance.gameState.GetSuperOrder();
        foreach (var orderCost in orderInfo.cost)
        {
            // An entry counts as held with any positive amount, even one below the cost's
            // item_count.
            if (orderCost.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM && GameManager.instance.gameState.getItemCount(orderCost.item_id, false) > 0)
            {
                valuableItemsCounter++;
            }
        }
        return valuableItemsCounter;
    }

    int SuperOrderHeroCondition()
    {
        var orderInfo = GameManager.instance.gameState.GetSuperOrder();
        var specialOrderConfig = GameConfiguration.specialOrderConfiguration.dict[orderInfo.start_order_id];
        var heroReputation = GameManager.instance.gameState.getItemCount(HeroConfiguration.HeroIdToHeroReputation(specialOrderConfig.restriction_hero_id), false);
        // The level is 1 plus one per full 100 reputation, so 250 gives level 3. The method
        // returns 1 when that meets the order's required level, and 0 otherwise.
        var heroLevel = Mathf.FloorToInt(heroReputation / 100f) + 1;
        return heroLevel < specialOrderConfig.restriction_hero_level ? 0 : 1;
    }

    public void Click()
    {
        // The typhoon badge opens the typhoon teaser only while counting. Super-order badges open
        // the order window for the current super order.
        if (_heroId == (int) UserOrderType.Typhoon && _currentState == STATE_TYPHOON_COUNTING)
        {
            GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_TYPHOON, (() =>
            {
            }));
        }
        else if (_heroId > (int)UserOrderType.Typhoon)
        {
            var order = GameManager.instance.gameState.GetSuperOrder();
            GameManager.instance.GUI.showWindow("Orders", order.id, (() =>
            {
            }));
        }
    }
}
