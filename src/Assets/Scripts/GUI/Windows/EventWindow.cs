/*
 * Runs the UFO event window. It shows a row of UFO icons with past delivery results, then one of
 * two screens: the current UFO's order (three lines of item boxes with a countdown and tiered
 * rewards), or, once that UFO has left, a cooldown countdown with speed-up options. Init builds
 * the whole view from the game state's current event and UFO, and Update calls CheckUFOs every
 * frame to repaint timers and react when a deadline passes. Clicking an unloaded box opens a load
 * panel handled by LoadBox. SendUfo and SendEventJob finish the UFO, and closeAfterRays pays out
 * the rewards. _holdAll locks closing, taps and loading while that send sequence runs, and every
 * method reads and changes _currentEvent and _currentUfo in place.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using SmartLocalization;

/// <summary>
/// Subclass of Window. closeWindow and emptySpaceTap are overridden so they do nothing while
/// _holdAll is set.
/// </summary>
public class EventWindow : Window
{
    private GameObject _ufosContainer;
    /// <summary>
    /// Hidden template UFO icon. Init clones it once per UFO slot and activates only the clones.
    /// </summary>
    private GameObject _ufoExample;

    private List<GameObject> _shelvesIndicators = new List<GameObject>();

    /// <summary>
    /// Two panels that Init shows one at a time: the order details while the UFO is waiting for
    /// goods, and the waiting panel during its cooldown.
    /// </summary>
    private GameObject _orderDetails;
    private GameObject _orderWaiting;

    private Text _timerHours;
    private Text _timerMinutes;
    private Text _timerSeconds;

    /// <summary>
    /// The prolong button appears only when ads allow it for this UFO and the UFO can still be
    /// prolonged. Its Done variant only shows a text alert when clicked.
    /// </summary>
    private Button _incWaitTimeButton;
    private Button _incWaitTimeDoneButton;

    private Text _timerWaitingHours;
    private Text _timerWaitingMinutes;
    private Text _timerWaitingSeconds;

    /// <summary>
    /// Container and hidden template for the item icons previewed on the cooldown screen.
    /// </summary>
    private GameObject _nextUfoItemsContainer;
    private GameObject _nextUfoItemExample;

    private GameObject _speedUpButton;
    private GameObject _speedUpAdButton;

    private GameObject _sendButton;

    /// <summary>
    /// Reward slots for tiers 0, 1 and 2. They are indexed the same way as the line indices in cost
    /// and result entries.
    /// </summary>
    private List<GameObject> _rewards = new List<GameObject>();
    /// <summary>
    /// Shelves waiting to play their ray animation after a send. SendEventJob fills this list and
    /// closeAfterRays takes entries from the front.
    /// </summary>
    private List<GameObject> _raysToAnimate = new List<GameObject>();

    private GameObject _loadPanel;
    /// <summary>
    /// _loadPanelParent is the Item object under the clicked box place, set by PositionLoadPanel.
    /// _loadPanelBox is that box's cost entry, set by the click handler in RedrawBoxes. LoadBox
    /// reads both.
    /// </summary>
    private GameObject _loadPanelParent;
    private UserUfoCost _loadPanelBox;

    /// <summary>
    /// Set for the whole send sequence. While it is set, closing, empty taps, loading, info and
    /// load-panel positioning return early, and CheckUFOs skips its repaint and auto-close steps.
    /// </summary>
    private bool _holdAll = false;

    /// <summary>
    /// Event and UFO that every method reads and changes in place. CheckUFOs fills them lazily if
    /// they are null and reloads them after the generator advances the event.
    /// </summary>
    private UserEvent _currentEvent;
    private UserUfo _currentUfo;
    /// <summary>
    /// Last remaining-seconds value CheckUFOs acted on. Both the stay phase and the cooldown phase
    /// share it.
    /// </summary>
    private int _prevCheckUFOTimeLeft;

    public EventWindow() : base() { }

    /// <summary>
    /// Resolves every child by a fixed hierarchy path. If any of these objects is renamed or moved
    /// in the prefab, Find returns null and the chained call throws. The templates and the load
    /// panel are deactivated here so they start hidden.
    /// </summary>
    private void Awake()
    {
        _ufosContainer = transform.Find("UfoPlace").gameObject;
        _ufoExample = transform.Find("UfoPlace/Ufo1").gameObject;
        _ufoExample.SetActive(false);

        _shelvesIndicators.Add(transform.Find("Indicators/1").gameObject);
        _shelvesIndicators.Add(transform.Find("Indicators/2").gameObject);
        _shelvesIndicators.Add(transform.Find("Indicators/3").gameObject);

        _orderDetails = transform.Find("OrderDetails").gameObject;
        _orderWaiting = transform.Find("OrderWaiting").gameObject;

        _timerHours = transform.Find("OrderDetails/Timer/Digits/Hours").GetComponent<Text>();
        _timerMinutes = transform.Find("OrderDetails/Timer/Digits/Minutes").GetComponent<Text>();
        _timerSeconds = transform.Find("OrderDetails/Timer/Digits/Seconds").GetComponent<Text>();

        _incWaitTimeButton = transform.Find("OrderDetails/VideoAdButton").GetComponent<Button>();
        _incWaitTimeDoneButton = transform.Find("OrderDetails/VideoAdButtonDone").GetComponent<Button>();

        _timerWaitingHours = transform.Find("OrderWaiting/Timer/Hours").GetComponent<Text>();
        _timerWaitingMinutes = transform.Find("OrderWaiting/Timer/Minutes").GetComponent<Text>();
        _timerWaitingSeconds = transform.Find("OrderWaiting/Timer/Seconds").GetComponent<Text>();

        _nextUfoItemsContainer = transform.Find("OrderWaiting/NextItems").gameObject;
        _nextUfoItemExample = transform.Find("OrderWaiting/NextItems/Item1").gameObject;
        _nextUfoItemExample.SetActive(false);

        _speedUpButton = transform.Find("OrderWaiting/SpeedUP/GreenButton").gameObject;
        _speedUpAdButton = transform.Find("OrderWaiting/SpeedUP/GreenButtonAd").gameObject;

        _sendButton = transform.Find("GreenButton").gameObject;

        _rewards.Add(transform.Find("OrderDetails/Reward/Reward1").gameObject);
        _rewards.Add(transform.Find("OrderDetails/Reward/Reward2").gameObject);
        _rewards.Add(transform.Find("OrderDetails/Reward/Reward3").gameObject);

        _loadPanel = transform.Find("LoadPanel").gameObject;
        _loadPanel.SetActive(false);
    }

    private void Update()
    {
        if (_loadPanel.activeSelf)
        {
            // Until the quest Tutorial_26 is completed, nothing here hides the load panel.
            if (GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_26"))
            {
                // && binds tighter than ||, so the test reads: nothing is selected, or the
                // selection has no ancestor whose name contains Place or LoadPanel. Clicking a box
                // place or inside the panel keeps it open, and any other selection hides it.
                if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject != null && !Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "Place", true) && !Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "LoadPanel", true))
                {
                    _loadPanel.SetActive(false);
                }
            }
        }

        // Runs every frame. CheckUFOs acts only when the remaining whole-second value changes.
        CheckUFOs();
    }

    public override void Init(object payload, Action callback)
    {
        // Rebuilds the entire view. The prolong-ad callback runs this method again, which is why
        // every button handler below is cleared before a new one is added.
        base.Init(payload, callback);

        _rewards[0].GetComponent<ItemWithHint>().Init(null, LanguageManager.Instance.GetTextValue("event_reward1_hint"), _rewards[0].GetComponent<RectTransform>());
        _rewards[1].GetComponent<ItemWithHint>().Init(null, LanguageManager.Instance.GetTextValue("event_reward2_hint"), _rewards[1].GetComponent<RectTransform>());
        _rewards[2].GetComponent<ItemWithHint>().Init(null, LanguageManager.Instance.GetTextValue("event_reward3_hint"), _rewards[2].GetComponent<RectTransform>());

        Helpers.RemoveAllInactiveChildren(_ufosContainer);
        _currentEvent = GameManager.instance.gameState.GetCurrentEvent();
        // Sorted copy used only for the icon row. _currentEvent.ufos keeps its stored order, and
        // the Last() calls below read that list, not this one.
        List<UserUfo> ufos = _currentEvent.ufos.OrderBy(ufo => ufo.start_time).ToList();

        _currentUfo = GameManager.instance.gameState.GetCurrentUfo(_currentEvent);
        int boxes = GetUfoBoxesCount(_currentUfo);

        GameObject curUfo;
        // One icon per possible UFO in the event. Slot i shows a result only for UFOs before the
        // last known one. With 3 UFOs known, slots 0 and 1 show results and slots from 2 onward
        // show the next look, so the latest UFO is drawn as not yet delivered.
        for (int i = 0; i < UFOGenerator.UfoCount; i++)
        {
            curUfo = GameObject.Instantiate(_ufoExample, _ufosContainer.transform);
            curUfo.SetActive(true);

            if (i + 1 >= _currentEvent.ufos.Count)
            {
                curUfo.GetComponent<ItemWithHint>().Init(null, LanguageManager.Instance.GetTextValue("event_ufo_next_hint"), curUfo.GetComponent<RectTransform>());

                curUfo.transform.Find("UfoNext").gameObject.SetActive(true);
                curUfo.transform.Find("UfoOk").gameObject.SetActive(false);
                curUfo.transform.Find("UfoOkFull").gameObject.SetActive(false);
                curUfo.transform.Find("UfoFail").gameObject.SetActive(false);
            }
            else
            {
                // The hint gets the number of fully loaded boxes and the total number of boxes.
                // For example, 4 loaded out of 6 passes 4 and 6 into the format string.
                curUfo.GetComponent<ItemWithHint>().Init(null, string.Format(LanguageManager.Instance.GetTextValue("event_ufo_hint"), ufos[i].cost.Count(cost => cost.item_count == cost.item_count_loaded), ufos[i].cost.Count), curUfo.GetComponent<RectTransform>());

                // UfoOkFull when every box is loaded, UfoFail when none is, and UfoOk when some
                // are. An empty cost list counts as full because All is true on an empty sequence.
                if (ufos[i].cost.All(cost => cost.item_count == cost.item_count_loaded))
                {
                    curUfo.transform.Find("UfoNext").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoOk").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoOkFull").gameObject.SetActive(true);
                    curUfo.transform.Find("UfoFail").gameObject.SetActive(false);
                }
                else if (ufos[i].cost.All(cost => cost.item_count != cost.item_count_loaded))
                {
                    curUfo.transform.Find("UfoNext").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoOk").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoOkFull").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoFail").gameObject.SetActive(true);
                }
                else
                {
                    curUfo.transform.Find("UfoNext").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoOk").gameObject.SetActive(true);
                    curUfo.transform.Find("UfoOkFull").gameObject.SetActive(false);
                    curUfo.transform.Find("UfoFail").gameObject.SetActive(false);
                }
            }
        }

        int currentTime = Helpers.GetCurrentTime();
        // Strictly after finish_time the UFO has left and the cooldown screen is built. At or
        // before finish_time the order screen is built.
        if (currentTime > _currentUfo.finish_time)
        {
            _orderDetails.SetActive(false);
            _orderWaiting.SetActive(true);
            _sendButton.SetActive(false);

            // This can be zero or negative if the cooldown has already run out. CheckUFOs handles
            // that case on a later frame once the value changes.
            int timeLeft = _currentUfo.cooldown_end_time - currentTime;

            Color colorGrey;
            ColorUtility.TryParseHtmlString("#00719978", out colorGrey);
            Color colorActive;
            ColorUtility.TryParseHtmlString("#007199FF", out colorActive);

            // A digit group is dimmed only when it and every larger group read 00. So 00:02:05
            // dims just the hours, and 00:00:00 dims all three.
            _timerWaitingHours.text = Helpers.SecondsToHH(timeLeft);
            _timerWaitingHours.color = Helpers.SecondsToHH(timeLeft) != "00" ? colorActive : colorGrey;
            _timerWaitingMinutes.text = Helpers.SecondsToMM(timeLeft);
            _timerWaitingMinutes.color = (Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
            _timerWaitingSeconds.text = Helpers.SecondsToSS(timeLeft);
            _timerWaitingSeconds.color = (Helpers.SecondsToSS(timeLeft) != "00" || Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;

            // The preview uses the last UFO in sorted order. Its line-0 boxes decide the shelf
            // layout and the item icons. Last() throws if the list is empty.
            List<UserUfoCost> boxesFromLastUfo = ufos.Last().cost.Where(cost => cost.index == 0).ToList();

            if (boxesFromLastUfo.Count == 2)
            {
                transform.Find("ItemPlaceMask/ItemPlace2").gameObject.SetActive(true);
                transform.Find("ItemPlaceMask/ItemPlace").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("ItemPlaceMask/ItemPlace2").gameObject.SetActive(false);
                transform.Find("ItemPlaceMask/ItemPlace").gameObject.SetActive(true);
            }

            // Indicators are reset and every place on the chosen layout's three shelves is hidden,
            // so the cooldown screen shows empty shelves whatever the earlier state was.
            for (int i = 0; i < 3; i++)
            {
                SwitchIndicator(_shelvesIndicators[i], false);
                GameObject shelf = GetShelfObject(boxesFromLastUfo.Count, i + 1);
                for (int j = 0; j < boxesFromLastUfo.Count; j++)
                {
                    shelf.transform.Find("Place" + (j + 1)).gameObject.SetActive(false);
                }
            }

            Helpers.RemoveAllInactiveChildren(_nextUfoItemsContainer);

            for (int j = 0; j < boxesFromLastUfo.Count; j++)
            {
                GameObject currentItem = GameObject.Instantiate(_nextUfoItemExample, _nextUfoItemsContainer.transform);
                currentItem.SetActive(true);
                currentItem.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(boxesFromLastUfo[j].item_id).IconName);
            }

            // The diamond price is computed from the cooldown left when Init ran. SpeedUpUfo works
            // out its own price at click time, so this label can lag behind.
            _speedUpButton.transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(timeLeft).ToString();

            if (AdsHelpers.HasVideoToPlay(false))
            {
                _speedUpAdButton.SetActive(true);
                // Forces the parent layout to rebuild at once, so the newly shown ad button is
                // placed in this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpAdButton.transform.parent as RectTransform);

                // time_ad_reward is a number of seconds. The label shows whole minutes rounded
                // down: 900 gives FloorToInt(15.0) = 15 and reads -15m, and 90 reads -1m.
                int speedUpMinutes = Mathf.FloorToInt(System.Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward")) / 60f);
                _speedUpAdButton.transform.Find("Timer/Text").GetComponent<Text>().text = "-" + speedUpMinutes + "m";

                // A local copy for the closure, so the ad callback changes the UFO shown now even
                // if _currentUfo is reassigned before the video ends.
                UserUfo ufoToSpeedUp = _currentUfo;
                _speedUpAdButton.GetComponent<Button>().onClick.RemoveAllListeners();
                _speedUpAdButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    AdsHelpers.PlayVideo(() =>
                    {
                        // The cooldown is cut by the ad reward in seconds. If it is now due, it is
                        // set to now, the last UFO is rescheduled to start immediately, and the
                        // window closes. Otherwise the last UFO is set to start exactly when the
                        // shortened cooldown ends.
                        ufoToSpeedUp.cooldown_end_time -= System.Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward"));
                        AdsHelpers.AfterReward();
                        int newTime = Helpers.GetCurrentTime();
                        if (ufoToSpeedUp.cooldown_end_time <= newTime)
                        {
                            ufoToSpeedUp.cooldown_end_time = newTime;
                            // Every reschedule in this file uses the same chain: finish = start +
                            // stay time, and cooldown end = finish + fly time.
                            _currentEvent.ufos.Last().start_time = Helpers.GetCurrentTime();
                            _currentEvent.ufos.Last().finish_time = _currentEvent.ufos.Last().start_time + (int)UFOGenerator.UfoStayTime;
                            _currentEvent.ufos.Last().cooldown_end_time = _currentEvent.ufos.Last().finish_time + (int)UFOGenerator.UfoFlyTime;

                            // Once the event holds its maximum number of UFOs, the last UFO's
                            // finish time becomes the event's end time. This check follows every
                            // schedule change in this file.
                            if (_currentEvent.ufos.Count >= UFOGenerator.UfoCount)
                            {
                                _currentEvent.end_time = _currentEvent.ufos.Last().finish_time;
                            }

                            _currentUfo = _currentEvent.ufos.Last();
                            GameManager.instance.GUI.UpdateIndicators();
                            closeWindow(true);
                        }
                        else
                        {
                            _currentEvent.ufos.Last().start_time = ufoToSpeedUp.cooldown_end_time;
                            _currentEvent.ufos.Last().finish_time = _currentEvent.ufos.Last().start_time + (int)UFOGenerator.UfoStayTime;
                            _currentEvent.ufos.Last().cooldown_end_time = _currentEvent.ufos.Last().finish_time + (int)UFOGenerator.UfoFlyTime;

                            if (_currentEvent.ufos.Count >= UFOGenerator.UfoCount)
                            {
                                _currentEvent.end_time = _currentEvent.ufos.Last().finish_time;
                            }

                            // Calls Update rather than Init. CheckUFOs sees a new remaining time
                            // and repaints the cooldown digits, but the rest of the view is not
                            // rebuilt.
                            Update();
                        }
                    });
                });
            }
            else
            {
                _speedUpAdButton.SetActive(false);
            }
        }
        else
        {
            _orderDetails.SetActive(true);
            _orderWaiting.SetActive(false);
            _sendButton.SetActive(true);

            UpdateWaitTime();

            if (AdsHelpers.CanProlongUfo(_currentUfo))
            {
                // The button shows only while can_finish_increased is set. The callback clears
                // that flag, so each UFO can be prolonged once.
                _incWaitTimeButton.gameObject.SetActive(_currentUfo.can_finish_increased);
                _incWaitTimeButton.GetComponent<Button>().onClick.RemoveAllListeners();
                UserUfo incTimeUfo = _currentUfo;
                _incWaitTimeButton.onClick.AddListener(() =>
                {
                    AdsHelpers.PlayVideo(() =>
                    {
                        _incWaitTimeButton.gameObject.SetActive(false);
                        // event_ad_reward seconds are added to this UFO's finish and cooldown
                        // times. Every UFO that starts later is shifted by the same amount, so the
                        // gaps between UFOs stay the same: with +600, a later UFO starting at T
                        // now starts at T+600.
                        int timeIncrease = System.Convert.ToInt32(GameConfiguration.GetCustomVariable("event_ad_reward"));
                        incTimeUfo.prolonged = true;
                        incTimeUfo.can_finish_increased = false;
                        incTimeUfo.finish_time += timeIncrease;
                        incTimeUfo.cooldown_end_time += timeIncrease;
                        foreach (UserUfo ufo in _currentEvent.ufos)
                        {
                            if (ufo.start_time > incTimeUfo.start_time)
                            {
                                ufo.start_time += timeIncrease;
                                ufo.finish_time += timeIncrease;
                                ufo.cooldown_end_time += timeIncrease;
                            }
                        }
                        
                        if (_currentEvent.ufos.Count >= UFOGenerator.UfoCount)
                        {
                            _currentEvent.end_time = _currentEvent.ufos.Last().finish_time;
                        }
                        // Running Init again rebuilds timers, icons and buttons from the new
                        // times. Clearing listeners above keeps handlers from piling up.
                        Init(payload, callback);
                    });
                });
            }
            else
            {
                _incWaitTimeButton.gameObject.SetActive(false);
            }

            _incWaitTimeDoneButton.GetComponent<Button>().onClick.RemoveAllListeners();
            _incWaitTimeDoneButton.onClick.AddListener(() => {
                GameManager.instance.GUI.ShowAnimTextMessage(_incWaitTimeDoneButton.gameObject.transform.position, LanguageManager.Instance.GetTextValue("event_time_added_text_alert"));
            });

            if (boxes == 2)
            {
                transform.Find("ItemPlaceMask/ItemPlace2").gameObject.SetActive(true);
                transform.Find("ItemPlaceMask/ItemPlace").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("ItemPlaceMask/ItemPlace2").gameObject.SetActive(false);
                transform.Find("ItemPlaceMask/ItemPlace").gameObject.SetActive(true);
            }

            RedrawBoxes();

            // AnimateTakeReward may have hidden these slots after an earlier send, so they are
            // reactivated before being repainted.
            _rewards[0].SetActive(true);
            _rewards[1].SetActive(true);
            _rewards[2].SetActive(true);

            UpdateRewards();

            transform.Find("GreenButton").gameObject.SetActive(true);
        }

        // Init always ends with the send lock released, the sent flag cleared and the load panel
        // closed, whatever state the window was left in.
        _holdAll = false;

        GameManager.instance.ufoSended = false;

        _loadPanel.SetActive(false);
    }

    /// <summary>
    /// Paints the order countdown to finish_time once, with the same dimming rule as the cooldown
    /// digits. CheckUFOs repeats this painting whenever the second changes.
    /// </summary>
    private void UpdateWaitTime()
    {
        int currentTime = Helpers.GetCurrentTime();
        int timeLeft = _currentUfo.finish_time - currentTime;

        Color colorGrey;
        ColorUtility.TryParseHtmlString("#00719978", out colorGrey);
        Color colorActive;
        ColorUtility.TryParseHtmlString("#007199FF", out colorActive);

        _timerHours.text = Helpers.SecondsToHH(timeLeft);
        _timerHours.color = Helpers.SecondsToHH(timeLeft) != "00" ? colorActive : colorGrey;
        _timerMinutes.text = Helpers.SecondsToMM(timeLeft);
        _timerMinutes.color = (Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
        _timerSeconds.text = Helpers.SecondsToSS(timeLeft);
        _timerSeconds.color = (Helpers.SecondsToSS(timeLeft) != "00" || Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
    }

    public override void emptySpaceTap()
    {
        // Empty taps are ignored while a send sequence runs.
        if (_holdAll)
            return;

        base.emptySpaceTap();
    }

    public override void closeWindow(bool immediately = false)
    {
        // Ignored during a send sequence, which releases the lock itself before it closes the
        // window. Otherwise the tutorial engine is advanced before the base window closes.
        if (_holdAll)
            return;

        GameManager.instance.TutorialEngine.Process();

        base.closeWindow(immediately);
    }

    public void RedrawBoxes()
    {
        int boxes = GetUfoBoxesCount(_currentUfo);
        for (int i = 0; i < 3; i++)
        {
            SwitchIndicator(_shelvesIndicators[i], IsLineLoaded(_currentUfo, i));
            GameObject shelf = GetShelfObject(boxes, i + 1);
            // Returns each shelf animator to idle, undoing any ray animation left from a send.
            shelf.GetComponent<Animator>().Play("EventRayUfoIdle");
            List<UserUfoCost> boxesInLine = _currentUfo.cost.Where(cost => cost.index == i).ToList();

            for (int j = 0; j < boxes; j++)
            {
                shelf.transform.Find("Place" + (j + 1)).gameObject.SetActive(true);
                shelf.transform.Find("Place" + (j + 1) + "/Item").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(boxesInLine[j].item_id).IconName);
                // Unloaded items are drawn half transparent. Loaded items show the Ok1 check and
                // lose their count label.
                shelf.transform.Find("Place" + (j + 1) + "/Item").GetComponent<Image>().color = new Color(1, 1, 1, boxesInLine[j].item_count != boxesInLine[j].item_count_loaded ? 0.5f : 1f);
                shelf.transform.Find("Place" + (j + 1) + "/Ok1").gameObject.SetActive(boxesInLine[j].item_count == boxesInLine[j].item_count_loaded);
                shelf.transform.Find("Place" + (j + 1) + "/Item/Count").gameObject.SetActive(boxesInLine[j].item_count != boxesInLine[j].item_count_loaded);
                shelf.transform.Find("Place" + (j + 1) + "/Item/Count").GetComponent<Text>().text = boxesInLine[j].item_count.ToString();
                // The count turns white when the player owns fewer items than required and green
                // when stock covers it. For example, needing 5 with 3 owned shows white.
                shelf.transform.Find("Place" + (j + 1) + "/Item/Count").GetComponent<Text>().color = boxesInLine[j].item_count > GameManager.instance.gameState.getItemCount(boxesInLine[j].item_id, GameManager.instance.atFriendsFarm) ? Color.white : new Color(162 / 255f, 234 / 255f, 162 / 255f);
                // A copy of j for the closure. A C# for-loop variable is shared by all iterations,
                // so capturing j directly would give every handler its final value.
                int index = j;

                // Listeners are cleared on every redraw, and only unloaded boxes get a new one, so
                // a loaded box cannot open the load panel.
                shelf.transform.Find("Place" + (j + 1) + "/Item").GetComponent<Button>().onClick.RemoveAllListeners();
                if (boxesInLine[j].item_count != boxesInLine[j].item_count_loaded)
                {
                    shelf.transform.Find("Place" + (j + 1) + "/Item").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        _loadPanelBox = boxesInLine[index];
                        PositionLoadPanel(shelf.transform.Find("Place" + (index + 1) + "/Item").gameObject);
                    });
                }
            }
        }
    }

    public void UpdateRewards()
    {
        for (int i = 0; i < 3; i++)
        {
            SwitchIndicator(_rewards[i].transform.Find("Indicate").gameObject, IsLineByCountLoaded(_currentUfo, i));
            if (i < 2)
            {
                // Tiers 0 and 1 need a money entry and an energy entry with their index, and
                // ToList()[0] throws if either is missing. Only the first other item with that
                // index, if any, fills the third icon and count.
                _rewards[i].transform.Find("Count1").GetComponent<Text>().text = _currentUfo.result.Where(result => result.item_id == ItemConfiguration.ITEM_MONEY && result.index == i).ToList()[0].item_count.ToString();
                _rewards[i].transform.Find("Count2").GetComponent<Text>().text = _currentUfo.result.Where(result => result.item_id == ItemConfiguration.ITEM_ENERGY && result.index == i).ToList()[0].item_count.ToString();

                bool hasExtra = _currentUfo.result.Any(result => result.item_id != ItemConfiguration.ITEM_ENERGY && result.item_id != ItemConfiguration.ITEM_MONEY && result.index == i);
                if (hasExtra)
                {
                    _rewards[i].transform.Find("Count3").gameObject.SetActive(true);
                    _rewards[i].transform.Find("Icon3").gameObject.SetActive(true);
                    UserUfoReward extraReward = _currentUfo.result.Where(result => result.item_id != ItemConfiguration.ITEM_ENERGY && result.item_id != ItemConfiguration.ITEM_MONEY && result.index == i).ToList()[0];
                    _rewards[i].transform.Find("Count3").GetComponent<Text>().text = extraReward.item_count.ToString();
                    _rewards[i].transform.Find("Icon3").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(extraReward.item_id).IconName);
                }
                else
                {
                    _rewards[i].transform.Find("Count3").gameObject.SetActive(false);
                    _rewards[i].transform.Find("Icon3").gameObject.SetActive(false);
                }

                // Unlocked tiers get fully opaque icons and the active text color. Locked tiers
                // get half-transparent icons and a dim text color.
                if (IsLineByCountLoaded(_currentUfo, i))
                {
                    _rewards[i].transform.Find("Icon1").GetComponent<Image>().color = new Color(1, 1, 1, 1f);
                    _rewards[i].transform.Find("Icon2").GetComponent<Image>().color = new Color(1, 1, 1, 1f);
                    _rewards[i].transform.Find("Icon3").GetComponent<Image>().color = new Color(1, 1, 1, 1f);

                    Color colorActive;
                    ColorUtility.TryParseHtmlString("#007199FF", out colorActive);
                    _rewards[i].transform.Find("Count1").GetComponent<Text>().color = colorActive;
                    _rewards[i].transform.Find("Count2").GetComponent<Text>().color = colorActive;
                    _rewards[i].transform.Find("Count3").GetComponent<Text>().color = colorActive;
                }
                else
                {
                    _rewards[i].transform.Find("Icon1").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                    _rewards[i].transform.Find("Icon2").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                    _rewards[i].transform.Find("Icon3").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);

                    Color colorNoActive;
                    ColorUtility.TryParseHtmlString("#49352B78", out colorNoActive);
                    _rewards[i].transform.Find("Count1").GetComponent<Text>().color = colorNoActive;
                    _rewards[i].transform.Find("Count2").GetComponent<Text>().color = colorNoActive;
                    _rewards[i].transform.Find("Count3").GetComponent<Text>().color = colorNoActive;
                }
            }
            else if (i == 2)
            {
                // Tier 2 shows a chest animation and a question mark instead of counts.
                // closeAfterRays adds randomly generated items when it pays this tier.
                if (IsLineByCountLoaded(_currentUfo, 2))
                {
                    _rewards[i].transform.Find("SkeletonGraphic (Daily_presents_chest)").GetComponent<SkeletonGraphic>().color = new Color(1, 1, 1, 1f);

                    Color colorChestActive;
                    ColorUtility.TryParseHtmlString("#49352BFF", out colorChestActive);
                    _rewards[i].transform.Find("?").GetComponent<Text>().color = colorChestActive;
                }
                else
                {
                    _rewards[i].transform.Find("SkeletonGraphic (Daily_presents_chest)").GetComponent<SkeletonGraphic>().color = new Color(1, 1, 1, 0.5f);

                    Color colorChestNoActive;
                    ColorUtility.TryParseHtmlString("#49352B78", out colorChestNoActive);
                    _rewards[i].transform.Find("?").GetComponent<Text>().color = colorChestNoActive;
                }
            }
        }
    }

    public void CheckUFOs()
    {
        // Called every frame by Update, and also public. With an active event it fills any missing
        // state, keeps the main screen's event button visible with a countdown, and handles two
        // phases: the cooldown after finish_time and the stay before it. Without an event it hides
        // the button and closes the window.
        if (GameManager.instance.gameState.HasActiveEvent)
        {
            if (_currentEvent == null)
            {
                _currentEvent = GameManager.instance.gameState.GetCurrentEvent();
            }

            if (_currentUfo == null)
            {
                _currentUfo = GameManager.instance.gameState.GetCurrentUfo(_currentEvent);
            }

            if (!GameManager.instance.GUI.normalMode.eventButton.gameObject.activeSelf)
            {
                GameManager.instance.GUI.normalMode.eventButton.gameObject.SetActive(true);
            }

            int currentTime = Helpers.GetCurrentTime();

            if (currentTime > _currentUfo.finish_time)
            {
                int timeLeft = _currentUfo.cooldown_end_time - currentTime;
                // The work below runs only when the remaining whole-second value differs from the
                // last check, so repainting happens about once per second.
                if (timeLeft != _prevCheckUFOTimeLeft)
                {
                    _prevCheckUFOTimeLeft = timeLeft;
                    // The cooldown is over: the generator advances the event, the current event
                    // and UFO are reloaded, and an open window that is not closing or locked then
                    // closes.
                    if (timeLeft <= 0)
                    {
                        UFOGenerator.CheckEvents();

                        _currentEvent = GameManager.instance.gameState.GetCurrentEvent();
                        _currentUfo = GameManager.instance.gameState.GetCurrentUfo(_currentEvent);

                        if (gameObject.activeSelf && !IsClosing && !_holdAll)
                        {
                            closeWindow(false);
                            return;
                        }
                    }

                    GameManager.instance.GUI.normalMode.eventButton.transform.Find("Timer").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(timeLeft);

                    if (gameObject.activeSelf && !IsClosing && !_holdAll)
                    {
                        Color colorGrey;
                        ColorUtility.TryParseHtmlString("#00719978", out colorGrey);
                        Color colorActive;
                        ColorUtility.TryParseHtmlString("#007199FF", out colorActive);

                        _timerWaitingHours.text = Helpers.SecondsToHH(timeLeft);
                        _timerWaitingHours.color = Helpers.SecondsToHH(timeLeft) != "00" ? colorActive : colorGrey;
                        _timerWaitingMinutes.text = Helpers.SecondsToMM(timeLeft);
                        _timerWaitingMinutes.color = (Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
                        _timerWaitingSeconds.text = Helpers.SecondsToSS(timeLeft);
                        _timerWaitingSeconds.color = (Helpers.SecondsToSS(timeLeft) != "00" || Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
                    }
                }
            }
            else
            {
                // In this branch currentTime is at most finish_time, so timeLeft is never negative
                // and the zero test fires only at exactly zero seconds.
                int timeLeft = _currentUfo.finish_time - currentTime;
                if (timeLeft <= 0)
                {
                    // An open, idle window sends the UFO automatically with no prompt. A hidden
                    // window lets the generator advance the event and reloads the state instead. A
                    // window that is closing or locked does neither.
                    if (gameObject.activeSelf && !IsClosing && !_holdAll)
                    {
                        SendUfo(true);
                        return;
                    }
                    else if (!gameObject.activeSelf)
                    {
                        UFOGenerator.CheckEvents();
                        _currentEvent = GameManager.instance.gameState.GetCurrentEvent();
                        _currentUfo = GameManager.instance.gameState.GetCurrentUfo(_currentEvent);
                    }
                }

                if (timeLeft != _prevCheckUFOTimeLeft)
                {
                    _prevCheckUFOTimeLeft = timeLeft;
                    GameManager.instance.GUI.normalMode.eventButton.transform.Find("Timer").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(timeLeft);
                    
                    if (gameObject.activeSelf && !IsClosing && !_holdAll)
                    {
                        Color colorGrey;
                        ColorUtility.TryParseHtmlString("#00719978", out colorGrey);
                        Color colorActive;
                        ColorUtility.TryParseHtmlString("#007199FF", out colorActive);

                        _timerHours.text = Helpers.SecondsToHH(timeLeft);
                        _timerHours.color = Helpers.SecondsToHH(timeLeft) != "00" ? colorActive : colorGrey;
                        _timerMinutes.text = Helpers.SecondsToMM(timeLeft);
                        _timerMinutes.color = (Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
                        _timerSeconds.text = Helpers.SecondsToSS(timeLeft);
                        _timerSeconds.color = (Helpers.SecondsToSS(timeLeft) != "00" || Helpers.SecondsToMM(timeLeft) != "00" || Helpers.SecondsToHH(timeLeft) != "00") ? colorActive : colorGrey;
                    }
                }
            }
        }
        else
        {
            if (GameManager.instance.GUI.normalMode.eventButton.gameObject.activeSelf)
            {
                GameManager.instance.GUI.normalMode.eventButton.gameObject.SetActive(false);
            }

            // No active event: an open window that is not already closing shuts at once. During a
            // send the lock makes this call do nothing.
            if (gameObject.activeSelf && !IsClosing)
            {
                closeWindow(true);
            }
        }
    }

    private void PositionLoadPanel(GameObject box)
    {
        if (_holdAll)
            return;

        _loadPanelParent = box;

        // GetLocalCorners fills bottom-left, top-left, top-right and bottom-right, so posInBox is
        // the middle of the box's top edge. Adding the box's localPosition moves that point into
        // the parent's space, and the helper converts it into this window's space for the panel.
        Vector3[] corners = new Vector3[4];
        box.transform.GetComponent<RectTransform>().GetLocalCorners(corners);
        Vector3 posInBox = new Vector3((corners[1].x + corners[2].x) / 2 , corners[1].y, corners[0].z);
        Vector2 finalPos = Helpers.ConvertLocalGUIPointInObjectToOtherObject(box.transform.parent, posInBox + box.transform.localPosition, gameObject);
        _loadPanel.transform.localPosition = finalPos;

        // The header reads the item name, the owned count and the required count, for example 3/5.
        // The rewards are the item's per-unit ufo_money and ufo_exp times the required count:
        // ufo_money 4 with 5 required shows 20.
        _loadPanel.transform.Find("Header/BlueTop/Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(_loadPanelBox.item_id).name) + " " + GameManager.instance.gameState.getItemCount(_loadPanelBox.item_id, false) + "/" + _loadPanelBox.item_count;
        _loadPanel.transform.Find("Reward/Reward1/TextCount").GetComponent<Text>().text = (GameConfiguration.GetItem(_loadPanelBox.item_id).ufo_money * _loadPanelBox.item_count).ToString();
        _loadPanel.transform.Find("Reward/Reward2/TextCount").GetComponent<Text>().text = (GameConfiguration.GetItem(_loadPanelBox.item_id).ufo_exp * _loadPanelBox.item_count).ToString();

        _loadPanel.SetActive(true);
        // The tutorial engine is advanced after the panel opens.
        GameManager.instance.TutorialEngine.Process();
    }

    private static void SwitchIndicator(GameObject indicator, bool state)
    {
        // true shows IndicatorFull and hides Indicator, and false does the reverse. It serves both
        // the line indicators and the reward slots' Indicate children.
        if (state)
        {
            indicator.transform.Find("Indicator").gameObject.SetActive(false);
            indicator.transform.Find("IndicatorFull").gameObject.SetActive(true);
        }
        else
        {
            indicator.transform.Find("Indicator").gameObject.SetActive(true);
            indicator.transform.Find("IndicatorFull").gameObject.SetActive(false);
        }
    }

    private GameObject GetShelfObject(int shelvesCount, int index)
    {
        // Two boxes per line selects the ItemPlace2 layout, and any other count selects ItemPlace.
        // index is 1-based, matching the names Shelf1 to Shelf3.
        return shelvesCount != 2 ? transform.Find("ItemPlaceMask/ItemPlace/Shelf" + index).gameObject : transform.Find("ItemPlaceMask/ItemPlace2/Shelf" + index).gameObject;
    }

    private int GetUfoBoxesCount(UserUfo ufo)
    {
        return ufo.cost.Count(cost => cost.index == 0);
    }

    private bool IsLineLoaded(UserUfo ufo, int index)
    {
        // True when every box in that line has its loaded count equal to its required count. A
        // line with no cost entries is true because All is true on an empty sequence.
        return ufo.cost.Where(cost => cost.index == index).All(cost => cost.item_count_loaded == cost.item_count && cost.index == index);
    }

    private bool IsLineByCountLoaded(UserUfo ufo, int index)
    {
        // Counts the fully loaded lines among 0 to 2 and checks whether that count reaches
        // index+1. Two loaded lines give true for indices 0 and 1 and false for 2.
        int currentIndex = 0;
        for (int i = 0; i < 3; i++)
        {
            if (IsLineLoaded(ufo, i))
                currentIndex++;
        }
        return currentIndex >= index + 1;
    }

    private bool IsLineByIndexLoaded(UserUfo ufo, int index)
    {
        // Same count as IsLineByCountLoaded, but it must equal index+1, so at most one index
        // returns true.
        int currentIndex = 0;
        for (int i = 0; i < 3; i++)
        {
            if (IsLineLoaded(ufo, i))
                currentIndex++;
        }
        return currentIndex == index + 1;
    }

    public void SendUfo(bool withoutPrompt = false)
    {
        // Asks for confirmation only when no single box in any line is fully loaded and the caller
        // did not pass withoutPrompt. The timeout path in CheckUFOs passes true. The confirmation
        // window receives SendEventJob as its callback.
        bool anyBoxLoaded = false;

        for (int i = 0; i < 3; i++)
        {
            if (_currentUfo.cost.Where(cost => cost.index == i).Any(cost => cost.item_count_loaded == cost.item_count && cost.index == i))
                anyBoxLoaded = true;
        }

        if (!anyBoxLoaded && !withoutPrompt)
        {
            GameManager.instance.GUI.showWindow("ExitWindow", new List<string>() { LanguageManager.Instance.GetTextValue("event_alert_text"), LanguageManager.Instance.GetTextValue("event_alert_button_ok"), LanguageManager.Instance.GetTextValue("event_alert_button_cancel") }, SendEventJob);
        }
        else
        {
            SendEventJob();
        }
    }

    private void SendEventJob()
    {
        // A call during a running send returns at once. The lock stays set until the no-ray branch
        // or closeAfterRays releases it.
        if (_holdAll)
            return;

        _holdAll = true;
        _incWaitTimeButton.gameObject.SetActive(false);

        // The UFO count is read before CheckEvents runs and is used as the icon child index below,
        // so a change that call makes to the list does not move which icon is updated.
        int index = _currentEvent.ufos.Count;
        int boxes = GetUfoBoxesCount(_currentUfo);
        // Ends the stay now. The cooldown starts immediately and lasts the fly time.
        _currentUfo.finish_time = Helpers.GetCurrentTime();
        _currentUfo.cooldown_end_time = _currentUfo.finish_time + (int)UFOGenerator.UfoFlyTime;

        if (_currentEvent.ufos.Count >= UFOGenerator.UfoCount)
        {
            _currentEvent.end_time = _currentUfo.finish_time;
        }

        UFOGenerator.CheckEvents();
        GameManager.instance.GUI.UpdateIndicators();

        GameObject currentUfo = _ufosContainer.transform.GetChild(index).gameObject;

        // Same icon rule as Init. A fully loaded send also adds one to the full-send achievement.
        if (_currentUfo.cost.All(cost => cost.item_count == cost.item_count_loaded))
        {
            currentUfo.transform.Find("UfoNext").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoOk").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoOkFull").gameObject.SetActive(true);
            currentUfo.transform.Find("UfoFail").gameObject.SetActive(false);

            GameManager.instance.gameState.achievementCounter.IncrementAchievement((int)AchievementsType.UFOSENDFULL, 1);
        }
        else if (_currentUfo.cost.All(cost => cost.item_count != cost.item_count_loaded))
        {
            currentUfo.transform.Find("UfoNext").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoOk").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoOkFull").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoFail").gameObject.SetActive(true);
        }
        else
        {
            currentUfo.transform.Find("UfoNext").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoOk").gameObject.SetActive(true);
            currentUfo.transform.Find("UfoOkFull").gameObject.SetActive(false);
            currentUfo.transform.Find("UfoFail").gameObject.SetActive(false);
        }

        transform.Find("GreenButton").gameObject.SetActive(false);
        _raysToAnimate = new List<GameObject>();
        // Only fully loaded boxes stay visible on their shelf. Each shelf with at least one such
        // box is queued for a ray animation, in line order.
        for (int i = 0; i < 3; i++)
        {
            GameObject shelf = GetShelfObject(boxes, i + 1);
            List<UserUfoCost> boxesInLine = _currentUfo.cost.Where(cost => cost.index == i).ToList();

            for (int j = 0; j < boxes; j++)
            {
                shelf.transform.Find("Place" + (j + 1)).gameObject.SetActive(boxesInLine[j].item_count == boxesInLine[j].item_count_loaded);
            }
            if (boxesInLine.Any(box => box.item_count_loaded == box.item_count))
            {
                _raysToAnimate.Add(shelf);
            }
        }

        // The order timer is frozen at zero, with every group dimmed.
        Color colorGrey;
        ColorUtility.TryParseHtmlString("#00719978", out colorGrey);
        _timerHours.text = Helpers.SecondsToHH(0);
        _timerHours.color = colorGrey;
        _timerMinutes.text = Helpers.SecondsToMM(0);
        _timerMinutes.color = colorGrey;
        _timerSeconds.text = Helpers.SecondsToSS(0);
        _timerSeconds.color = colorGrey;

        // The first ray plays at once. The remaining rays and the payout continue in
        // closeAfterRays, which is started by name, so renaming that method breaks this call
        // without a compile error.
        if (_raysToAnimate.Count > 0)
        {
            _raysToAnimate[0].GetComponent<Animator>().Play("EventRayUfo");
            _raysToAnimate.RemoveAt(0);
            StartCoroutine("closeAfterRays");
        }
        else
        {
            // No loaded box at all: the UFO still counts as sent and its reward is marked as
            // taken, but no tier reward is paid.
            GameManager.instance.gameState.UFOsSkipped = 0;
            GameManager.instance.gameState.UFOsSent++;
            _currentUfo.reward_taken = true;
            _holdAll = false;
            closeWindow(true);
        }
    }

    private IEnumerator closeAfterRays()
    {
        // Gives the first ray from SendEventJob two seconds, then plays each remaining queued ray
        // two seconds apart.
        yield return new WaitForSeconds(2.0f);

        while (_raysToAnimate.Count > 0)
        {
            _raysToAnimate[0].GetComponent<Animator>().Play("EventRayUfo");
            _raysToAnimate.RemoveAt(0);
            yield return new WaitForSeconds(2.0f);
        }

        // maxLineLoaded ends as the highest tier whose count condition holds, or -1 if none does.
        // With two full lines it is 1, and tiers 0 and 1 are both paid because tiers add up.
        int maxLineLoaded = -1;
        for (int i = 0; i < 3; i++)
        {
            if (IsLineByCountLoaded(_currentUfo, i))
                maxLineLoaded = i;
        }

        GameManager.instance.gameState.UFOsSkipped = 0;
        GameManager.instance.gameState.UFOsSent++;
        _currentUfo.reward_taken = true;

        if (maxLineLoaded != -1)
        {
            Debug.Log("Max line loaded " + maxLineLoaded);
            for (int i = 0; i <= maxLineLoaded; i++)
            {
                List<UserUfoReward> reward = _currentUfo.result.Where(res => res.index == i).ToList();

                // The top tier also gets randomly generated items added to its fixed results.
                if (maxLineLoaded == 2 && i == 2)
                {
                    reward.AddRange(UFOGenerator.GenerateRandomReward());
                }

                GameManager.instance.gameState.AddItems(reward, "EventWindow", 0, false);

                // Each tier's slot starts its flying-icon animation half a second after the
                // previous tier's.
                StartCoroutine(AnimateTakeReward(reward, _rewards[i], i * 0.5f));

                // Adds each paid item to total_earned. Every entry with the same item_id is
                // increased, and a new entry is appended only when none matched.
                foreach (UserUfoReward individualReward in reward)
                {
                    bool isAdded = false;

                    for (int j = 0; j < _currentEvent.total_earned.Count; j++)
                    {
                        if (_currentEvent.total_earned[j].item_id == individualReward.item_id)
                        {
                            _currentEvent.total_earned[j].item_count += individualReward.item_count;
                            isAdded = true;
                        }
                    }

                    if (!isAdded)
                    {
                        _currentEvent.total_earned.Add(new ItemWithCount()
                        {
                            item_id = individualReward.item_id,
                            item_count = individualReward.item_count
                        });
                    }
                }
            }
            
            // Waits for the staggered animations: 1.5 s plus 0.5 s per tier above the first. When
            // all three tiers pay, that is 2.5 s, which covers the last slot's 1.0 s delay.
            yield return new WaitForSeconds(1.5f + (maxLineLoaded * 0.5f));

            _holdAll = false;

            // ufoSended is set only while the event can still add more UFOs. Init clears it again.
            if (_currentEvent.ufos.Count < UFOGenerator.UfoCount)
            {
                GameManager.instance.ufoSended = true;
            }

            closeWindow(true);
        }
        else
        {
            _holdAll = false;

            closeWindow(true);
        }
    }

    private IEnumerator AnimateTakeReward(List<UserUfoReward> reward, GameObject rewardGameObject, float delay)
    {
        // After the delay, hides the reward slot and launches flying icons for its items from the
        // slot's position. Init reactivates the slots later.
        yield return new WaitForSeconds(delay);
        rewardGameObject.SetActive(false);
        FlyingIcon.AnimateIcons(reward, rewardGameObject.transform);
    }

    public void SpeedUpUfo()
    {
        // Prices the skip from the cooldown seconds left at click time, not from the label. After
        // a successful purchase the cooldown ends now, the last UFO is rescheduled to start
        // immediately with the stay and fly times, and the window closes.
        int currentTime = Helpers.GetCurrentTime();
        int timeLeft = _currentUfo.cooldown_end_time - currentTime;

        GameManager.instance.gameState.TryToBuy(new List<ItemWithCount>() { new ItemWithCount() { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = Helpers.GetSpeedUpCost(timeLeft) } }, "SpeedUp", "EventWindow", () =>
        {
            _currentUfo.cooldown_end_time = Helpers.GetCurrentTime();
            _currentEvent.ufos.Last().start_time = Helpers.GetCurrentTime();
            _currentEvent.ufos.Last().finish_time = _currentEvent.ufos.Last().start_time + (int)UFOGenerator.UfoStayTime;
            _currentEvent.ufos.Last().cooldown_end_time = _currentEvent.ufos.Last().finish_time + (int)UFOGenerator.UfoFlyTime;

            if (_currentEvent.ufos.Count >= UFOGenerator.UfoCount)
            {
                _currentEvent.end_time = _currentEvent.ufos.Last().finish_time;
            }

            _currentUfo = _currentEvent.ufos.Last();
            GameManager.instance.GUI.UpdateIndicators();
            closeWindow(true);
        }, true, false);
    }

    public void LoadBox()
    {
        // Locked during sends. The box's cost entry goes to TryToBuy. Only on success is the box
        // marked loaded and paid experience and money equal to the item's per-unit ufo_exp and
        // ufo_money times the required count.
        if (_holdAll)
            return;

        GameManager.instance.gameState.TryToBuy(new List<UserUfoCost>() { _loadPanelBox }, "EventWindow", "0", () =>
        {
            // The click handler is removed first, so the loaded box cannot reopen the panel.
            _loadPanelParent.GetComponent<Button>().onClick.RemoveAllListeners();
            _loadPanelBox.item_count_loaded = _loadPanelBox.item_count;
            List<UserItem> rewardUserItems = new List<UserItem>();

            rewardUserItems.Add(new UserItem(ItemConfiguration.ITEM_EXP, GameConfiguration.GetItem(_loadPanelBox.item_id).ufo_exp * _loadPanelBox.item_count));
            rewardUserItems.Add(new UserItem(ItemConfiguration.ITEM_MONEY, GameConfiguration.GetItem(_loadPanelBox.item_id).ufo_money * _loadPanelBox.item_count));

            GameManager.instance.gameState.AddItems(rewardUserItems, "EventWindow", 0, GameManager.instance.atFriendsFarm);

            FlyingIcon.AnimateIcons(rewardUserItems, _loadPanelParent.transform);

            // Same merge as in closeAfterRays: every matching total_earned entry grows, and
            // otherwise a new entry is appended.
            foreach (UserItem individualReward in rewardUserItems)
            {
                bool isAdded = false;

                for (int i = 0; i < _currentEvent.total_earned.Count; i++)
                {
                    if (_currentEvent.total_earned[i].item_id == individualReward.item_id)
                    {
                        _currentEvent.total_earned[i].item_count += individualReward.item_count;
                        isAdded = true;
                    }
                }

                if (!isAdded)
                {
                    _currentEvent.total_earned.Add(new ItemWithCount()
                    {
                        item_id = individualReward.item_id,
                        item_count = individualReward.item_count
                    });
                }
            }

            // Ok1 sits next to Item under the place object, hence the parent lookup. RedrawBoxes
            // then repaints these same parts and the indicators from the updated state.
            _loadPanelParent.transform.parent.Find("Ok1").gameObject.SetActive(true);
            _loadPanelParent.transform.Find("Count").gameObject.SetActive(false);

            _loadPanelParent.GetComponent<Image>().color = new Color(1, 1, 1, 1);

            SwitchIndicator(_shelvesIndicators[_loadPanelBox.index], IsLineLoaded(_currentUfo, _loadPanelBox.index));
            RedrawBoxes();
            UpdateRewards();

            _loadPanel.SetActive(false);
        }, true, GameManager.instance.atFriendsFarm);
    }

    public void InfoClick()
    {
        // The info window cannot open during a send sequence.
        if (_holdAll)
            return;

        GameManager.instance.GUI.showWindow("EventInfoWindow");
    }

}
