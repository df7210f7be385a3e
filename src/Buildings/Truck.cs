/*
 * Runs the delivery truck as a ten-state cycle: loading, driving up and out, staying away,
 * returning with money, unloading, rotating, driving down and back to empty. SetState starts each
 * state's animation, sound or tween, and IncrementState moves on to the next state. Spine
 * animation completion, tween callbacks and a coroutine advance some states; SendAway and a click
 * on a waiting truck advance the others. Start restores the cycle from saved orders, and every
 * SetState call ends by notifying the tutorial engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using System.Linq;

public class Truck : Building
{
    /// <summary>
    /// Used as the duration in seconds of both DOLocalMove tweens, not as a speed.
    /// </summary>
    private const float FLIGHT_SPEED = 3f;
    /// <summary>
    /// Seconds spent in STATE_OUT before the return starts.
    /// </summary>
    private const float AWAY_TIME = 1f;

    /// <summary>
    /// States advance by one in numeric order and wrap from STATE_MOVING_DOWN to STATE_EMPTY, so
    /// the values must stay consecutive.
    /// </summary>
    private const int STATE_EMPTY = 1;
    private const int STATE_LOADING = 2;
    private const int STATE_MOVING_UP = 3;
    private const int STATE_MOVING_OUT = 4;
    private const int STATE_OUT = 5;
    private const int STATE_RETURNING = 6;
    private const int STATE_IDLE_WITH_PAYLOAD = 7;
    private const int STATE_UNLOADING = 8;
    private const int STATE_ROTATING = 9;
    private const int STATE_MOVING_DOWN = 10;

    private DepthPositioner _depthPositioner;
    private GameObject _truckOld;
    private SkeletonAnimation _animation;

    private int _currentState;
    /// <summary>
    /// Captured in Awake before any tween moves the truck; the return tween goes back to it.
    /// </summary>
    private Vector3 _startPosition;
    private UserOrder _loadedOrder;
    /// <summary>
    /// While set, normal clicks are ignored; it runs once when the cycle reaches STATE_EMPTY and is
    /// then cleared.
    /// </summary>
    private Action _unloadCallback;

    private void Awake()
    {
        GameManager.instance.Truck = this;
        _truckOld = transform.Find("TruckOld").gameObject;
        _animation = transform.Find("animation").gameObject.GetComponent<SkeletonAnimation>();
        _startPosition = transform.localPosition;
        _depthPositioner = GetComponent<DepthPositioner>();

    }

    public override void Start()
    {
        // An order with finish of -1 counts as still on the truck, so the truck resumes waiting to
        // be unloaded; with two such orders, the first is used.
        List<UserOrder> loadedOrders = GameManager.instance.gameState.ordersHolder.list.Where(userOrder => userOrder.finish == -1).ToList();
        if (loadedOrders.Count > 0)
        {
            _currentState = STATE_IDLE_WITH_PAYLOAD;
            _loadedOrder = loadedOrders[0];
        }
        else
        {
            _currentState = STATE_EMPTY;
        }
        
        SetState(_currentState);
        UpdateState();
    }

    public override void Update()
    {
        _depthPositioner.updatePositions();

        // The camera follows the truck while it drives out or back, until Tutorial_15 is
        // completed.
        if (_currentState == STATE_MOVING_OUT || _currentState == STATE_RETURNING)
        {
            if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_15"))
            {
                GameManager.instance.background.MoveToPosition(transform.parent.TransformPoint(transform.localPosition));
            }
        }
    }

    public override void UpdateState()
    {
        base.UpdateState();
        
        // The animated truck replaces the old one once Tutorial_07_1 is remembered or Tutorial_07
        // is completed.
        if (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains("Tutorial_07_1") || GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_07"))
        {
            _truckOld.SetActive(false);
            _animation.gameObject.SetActive(true);
        }
        else
        {
            _truckOld.SetActive(true);
            _animation.gameObject.SetActive(false);
        }
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        if (_truckOld.activeSelf)
        {
            // старая версия грузовика кликать нельзя
            return;
        }

        // Swipe clicks still pass, so they can unload while a callback is set.
        if (_unloadCallback != null && !fromSwype)
        {
            // идут туториалы, которые работают на процессе "пришел грузовик"
            return;
        }

        // Pays the reward, starts unloading and blocks the next order for 5 × 1000 ms, that is,
        // five seconds from now.
        if (IsWaitingForUnLoading())
        {
            GameManager.instance.gameState.GetOrderReward(_loadedOrder, transform);
            UnloadTruck();
            _loadedOrder = null;
            GameManager.instance.GUI.GetWindow("Orders").GetComponent<OrdersWindow>().SetNextOrderAvailabilityTime(Helpers.GetCurrentTimeInMilliseconds() + 5 * 1000);
            GameManager.instance.GUI.UpdateIndicators();
        }
        else
        {
            GameManager.instance.GUI.showWindow("Orders");
        }
    }

    public bool IsWaitingForLoading()
    {
        return _currentState == STATE_EMPTY;
    }

    public bool IsWaitingForUnLoading()
    {
        return _currentState == STATE_IDLE_WITH_PAYLOAD;
    }

    public bool IsAway()
    {
        // True for every state other than these two, including the loading and unloading
        // animations.
        return _currentState != STATE_EMPTY && _currentState != STATE_IDLE_WITH_PAYLOAD;
    }

    /// <summary>
    /// Meant for an empty truck: advancing to STATE_LOADING resumes the frozen load animation.
    /// </summary>
    public void SendAway(UserOrder order)
    {
        _loadedOrder = order;
        IncrementState();
        GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType((int) Building.Type.TRUCK)[0]].UpdateState();
    }

    public void UnloadTruck()
    {
        // From STATE_IDLE_WITH_PAYLOAD this moves to STATE_UNLOADING.
        IncrementState();
    }

    public void SetOnTruckUnload(Action callback)
    {
        _unloadCallback = callback;
    }

    private void SetState(int state)
    {
        switch (state)
        {
            case STATE_EMPTY:
                SoundPlayer.instance.StopWaitTruck();
                // Matches the subscription added in UNLOADING; without it, a second subscription
                // in the next cycle would advance two states per completion.
                _animation.state.Complete -= IncrementState;
                _animation.state.ClearTracks();
                // Shows the first frame of the load animation and freezes it with TimeScale 0
                // until LOADING restores it.
                _animation.state.SetAnimation(0, "load_front_product", false);
                _animation.state.Update(0.0001f);
                _animation.state.TimeScale = 0f;
                if (_unloadCallback != null)
                {
                    _unloadCallback();
                    _unloadCallback = null;
                }
                break;

            case STATE_LOADING:
                SoundPlayer.instance.PlayTruckStart();
                _animation.state.TimeScale = 1f;
                _animation.state.Update(0.0001f);
                // When the load animation completes, the state moves to MOVING_UP, and that
                // animation's completion moves it to MOVING_OUT, which unsubscribes.
                _animation.state.Complete += IncrementState;
                break;

            case STATE_MOVING_UP:
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "up_front_product", false);
                _animation.state.Update(0.0001f);
               
                break;

            case STATE_MOVING_OUT:
                SoundPlayer.instance.PlayTruckGo();
                _animation.state.Complete -= IncrementState;
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "idle_front_product", true);
                _animation.state.Update(0.0001f);
                // On arrival the state is bumped to STATE_OUT directly, with no SetState case, and
                // the coroutine calls IncrementState after AWAY_TIME to start the return.
                transform.DOLocalMove(new Vector3(0.59f, -18f, 0f), FLIGHT_SPEED).SetEase(Ease.InCubic).OnComplete(() =>
                {
                    _currentState++;
                    GameManager.instance.TutorialEngine.Process();
                    StartCoroutine(CountDownReturnTruck());
                });
                break;

            case STATE_RETURNING:
                SoundPlayer.instance.PlayTruckFinish();
                // Resets the pose before switching from front-facing to back-facing animations.
                _animation.skeleton.SetToSetupPose();
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "idle_back_money", true);
                _animation.state.Update(0.0001f);
                // On arrival the state is bumped to IDLE_WITH_PAYLOAD without SetState, so the
                // money idle keeps playing and only the wait sound starts.
                transform.DOLocalMove(_startPosition, FLIGHT_SPEED).SetEase(Ease.OutCubic).OnComplete(() =>
                {
                    SoundPlayer.instance.PlayTruckWait();
                    _currentState++;
                    GameManager.instance.TutorialEngine.Process();
                    GameManager.instance.GUI.UpdateIndicators();
                });
                break;

            // Reached through SetState only from Start, when a loaded order is restored.
            case STATE_IDLE_WITH_PAYLOAD:
                SoundPlayer.instance.PlayTruckWait();
                _animation.skeleton.SetToSetupPose();
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "idle_back_money", true);
                _animation.state.Update(0.0001f);
                break;

            case STATE_UNLOADING:
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "unload_back_money", false);
                _animation.state.Update(0.0001f);
                // Stays subscribed through ROTATING and MOVING_DOWN, so each completed animation
                // advances one state until EMPTY unsubscribes.
                _animation.state.Complete += IncrementState;
                break;

            case STATE_ROTATING:
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "rotate_back-front", false);
                _animation.state.Update(0.0001f);
                break;

            case STATE_MOVING_DOWN:
                _animation.state.ClearTracks();
                _animation.state.SetAnimation(0, "down_front", false);
                _animation.state.Update(0.0001f);
                break;
        }

        GameManager.instance.TutorialEngine.Process();
    }

    private void IncrementState(Spine.TrackEntry trackEntry = null)
    {
        // Wraps around: from 10 the next state is 1.
        if (_currentState >= STATE_MOVING_DOWN)
        {
            _currentState = STATE_EMPTY;
        }
        else
        {
            _currentState++;
        }
        SetState(_currentState);
    }

    private IEnumerator CountDownReturnTruck()
    {
        yield return new WaitForSeconds(AWAY_TIME);
        IncrementState();
    }
}
