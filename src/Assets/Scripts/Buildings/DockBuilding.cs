/*
 * Shows a harbour building whose look follows tutorial progress and boat purchases, and animates
 * up to three ships between their dock spots and an away point. Awake caches the front and back
 * sprite of each ship and the seven dock pieces. UpdateState then picks either the destroyed look
 * or SetStateBasedOnBoats, which chooses dock pieces by boat count and calls RedrawBoats to place
 * ships from the saved boat data. ChangeBoatState moves one ship through loading, dispatch, away,
 * arrival and unloading. The per-ship lists share one index, so slot i refers to the same ship in
 * all of them.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

public class DockBuilding : Building
{
    /// <summary>
    /// User level from which a click opens the dock window instead of the dock teaser.
    /// </summary>
    public const int BOATS_LEVEL = 5;
    /// <summary>
    /// Passed to DOLocalMove as the duration, so each trip lasts 10 seconds whatever the distance.
    /// </summary>
    private const float BOAT_SPEED = 10.0f;

    /// <summary>
    /// Front sprites show a ship arriving or waiting to be unloaded; back sprites show it waiting
    /// to be loaded or sailing out. At most one sprite of a pair is active.
    /// </summary>
    private List<GameObject> _shipsFront = new List<GameObject>();
    private List<GameObject> _shipsBack = new List<GameObject>();
    /// <summary>
    /// Holds one SHIP_STATE value per slot; every slot starts as SHIP_STATE_NOT_PLACED.
    /// </summary>
    private List<int> _shipStates = new List<int>();
    /// <summary>
    /// Dock spot of each ship as local x,y, read from the back sprite in Awake; arriving ships
    /// tween back to it.
    /// </summary>
    private List<KeyValuePair<float, float>> _shipsInitialPositions = new List<KeyValuePair<float, float>>();
    /// <summary>
    /// Local x,y where outgoing ships end and incoming ships start; all three slots share the same
    /// point.
    /// </summary>
    private List<KeyValuePair<float, float>> _shipsAwayPositions = new List<KeyValuePair<float, float>>
    {
        new KeyValuePair<float, float>(11.77f, -4.65f),
        new KeyValuePair<float, float>(11.77f, -4.65f),
        new KeyValuePair<float, float>(11.77f, -4.65f),
    };

    private const int SHIP_STATE_NOT_PLACED = -1;
    private const int SHIP_STATE_WAITING_FOR_LOAD = 0;
    private const int SHIP_STATE_DISPATCHING = 1;
    private const int SHIP_STATE_AWAY = 2;
    private const int SHIP_STATE_ARRIVING = 3;
    private const int SHIP_STATE_WAITING_FOR_UNLOAD = 4;

    private GameObject _dockOld;
    private GameObject _dock0;
    private GameObject _dock1;
    private GameObject _dock1Plus;
    private GameObject _dock2;
    private GameObject _dock2Plus;
    private GameObject _dock3;

    private const int DOCK_STATE_DESTROYED = 0;
    private const int DOCK_STATE_REPAIRED = 1;

    private int _dockState;

    public override void Awake()
    {
        base.Awake();

        // Ship objects are named Boat1Front/Boat1Back through Boat3Front/Boat3Back and stored at
        // indexes 0 to 2. Both sprites start hidden until RedrawBoats or ChangeBoatState shows
        // one.
        for (var i = 1; i <= 3; ++i)
        {
            _shipsFront.Add(transform.Find("Boat" + i + "Front").gameObject);
            _shipsFront.Last().SetActive(false);

            _shipsBack.Add(transform.Find("Boat" + i + "Back").gameObject);
            _shipsBack.Last().SetActive(false);

            _shipStates.Add(SHIP_STATE_NOT_PLACED);

            _shipsInitialPositions.Add(new KeyValuePair<float, float>(
                _shipsBack.Last().transform.localPosition.x,
                _shipsBack.Last().transform.localPosition.y));

            // Puts the front sprite on the back sprite's spot, with z set to 0, so both views
            // start from the same dock position.
            _shipsFront.Last().transform.localPosition = new Vector3(
                _shipsBack.Last().transform.localPosition.x,
                _shipsBack.Last().transform.localPosition.y,
                0f);
        }

        _dockOld = transform.Find("DockOld").gameObject;
        _dock0 = transform.Find("Dock0").gameObject;
        _dock1 = transform.Find("Dock1").gameObject;
        _dock1Plus = transform.Find("Dock1+").gameObject;
        _dock2 = transform.Find("Dock2").gameObject;
        _dock2Plus = transform.Find("Dock2+").gameObject;
        _dock3 = transform.Find("Dock3").gameObject;
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // The dock counts as repaired once tutorial step Tutorial_17_2 is remembered or the whole
        // Tutorial_17 quest is completed.
        if (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains("Tutorial_17_2") ||
                GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_17"))
        {
            SetStateBasedOnBoats();
        }
        else
        {
            SetDestroyedState();
        }
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        var userLevel = GameManager.instance.gameState.getUserLevel();

        if (userLevel >= BOATS_LEVEL)
        {
            GameManager.instance.GUI.showWindow("DockWindow");
        }
        else
        {
            GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_DOCK, () => { });
        }
    }

    public override void SetBuildingIndicator(bool isActive)
    {
        base.SetBuildingIndicator(isActive);

        var positioner = GetComponent<DepthPositioner>();

        // Takes the indicator renderer out of the DepthPositioner's inner renderer list and gives
        // it a fixed sorting order of its own.
        positioner.innerRenderers.Remove(indicator.GetComponent<MeshRenderer>());

        indicator.GetComponent<MeshRenderer>().sortingOrder = 32756;
    }

    /// <summary>
    /// Places ships only for bought boats still in SHIP_STATE_NOT_PLACED, so repeated calls do not
    /// restart ships that are already shown. The per-ship lists have three slots, so BoughtBoats is
    /// expected to be at most 3.
    /// </summary>
    public void RedrawBoats()
    {
        for (var i = 0; i < GameManager.instance.gameState.BoughtBoats; ++i)
        {
            // Boat data is matched by its index field, not by its position in the list.
            var boat = GameManager.instance.gameState.boatsHolder.list.Where(b => b.index == i).ToList()[0];

            if (_shipStates[i] == SHIP_STATE_NOT_PLACED)
            {
                // A start_time of zero or less means the boat has not been sent out, so the ship
                // waits at the dock for loading.
                if (boat.start_time <= 0)
                {
                    _shipStates[i] = SHIP_STATE_WAITING_FOR_LOAD;

                    _shipsBack[i].SetActive(true);
                    _shipsFront[i].SetActive(false);

                    _shipsBack[i].GetComponent<SkeletonAnimation>().state.ClearTracks();
                    _shipsBack[i].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);

                    // The skin name follows the number of cost entries; for example, a cost list
                    // of two items gives "Boxes_x2". SetToSetupPose then applies the new skin's
                    // attachments.
                    _shipsBack[i].GetComponent<SkeletonAnimation>().skeleton.SetSkin("Boxes_x" + boat.cost.Count);
                    _shipsBack[i].GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();

                    continue;
                }

                // A sent boat with no result yet is still away, so neither sprite is shown. A boat
                // with a result has returned and waits at the dock with its front sprite.
                if (boat.result.Count == 0)
                {
                    _shipStates[i] = SHIP_STATE_AWAY;
                }
                else
                {
                    _shipStates[i] = SHIP_STATE_WAITING_FOR_UNLOAD;

                    _shipsBack[i].SetActive(false);
                    _shipsFront[i].SetActive(true);

                    _shipsFront[i].GetComponent<SkeletonAnimation>().state.ClearTracks();
                    _shipsFront[i].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
                }
            }
        }
    }

    /// <summary>
    /// Each call moves one ship to its next stage. Waiting for load becomes dispatching;
    /// dispatching or away becomes arriving; arriving or waiting for unload returns to waiting for
    /// load. A ship in SHIP_STATE_NOT_PLACED is left unchanged.
    /// </summary>
    public void ChangeBoatState(int shipIndex)
    {
        if (_shipStates[shipIndex] == SHIP_STATE_WAITING_FOR_LOAD)
        {
            _shipStates[shipIndex] = SHIP_STATE_DISPATCHING;

            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "move", true);

            // Stopping any running tween first keeps an older OnComplete from overwriting the
            // state set here, because DOKill without completing does not fire callbacks.
            _shipsFront[shipIndex].transform.DOKill();
            _shipsBack[shipIndex].transform.DOKill();

            // The back sprite eases out to the away point, and the state becomes AWAY only when
            // this tween finishes.
            _shipsBack[shipIndex].transform
                .DOLocalMove(
                    new Vector3(_shipsAwayPositions[shipIndex].Key, _shipsAwayPositions[shipIndex].Value, 0f),
                    BOAT_SPEED)
                .SetEase(Ease.InQuad)
                .OnComplete(() => { _shipStates[shipIndex] = SHIP_STATE_AWAY; });
        }
        else if (_shipStates[shipIndex] == SHIP_STATE_DISPATCHING || _shipStates[shipIndex] == SHIP_STATE_AWAY)
        {
            // Calling this while a ship is still dispatching cuts the outward trip short: the
            // front sprite jumps to the away point and sails back.
            _shipStates[shipIndex] = SHIP_STATE_ARRIVING;

            _shipsBack[shipIndex].SetActive(false);
            _shipsFront[shipIndex].SetActive(true);

            _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
            _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "move", true);

            _shipsFront[shipIndex].transform.DOKill();
            _shipsBack[shipIndex].transform.DOKill();

            _shipsFront[shipIndex].transform.localPosition =
                new Vector3(_shipsAwayPositions[shipIndex].Key, _shipsAwayPositions[shipIndex].Value, 0f);

            _shipsFront[shipIndex].transform
                .DOLocalMove(
                    new Vector3(_shipsInitialPositions[shipIndex].Key, _shipsInitialPositions[shipIndex].Value, 0f),
                    BOAT_SPEED)
                .SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    // The ship switches to idle and counts as waiting for unload only after the
                    // arrival tween ends.
                    _shipStates[shipIndex] = SHIP_STATE_WAITING_FOR_UNLOAD;

                    _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
                    _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
                });
        }
        else if (_shipStates[shipIndex] == SHIP_STATE_ARRIVING || _shipStates[shipIndex] == SHIP_STATE_WAITING_FOR_UNLOAD)
        {
            // Unloading returns the ship to its dock spot at once, using the back sprite and no
            // tween.
            _shipStates[shipIndex] = SHIP_STATE_WAITING_FOR_LOAD;

            _shipsBack[shipIndex].SetActive(true);
            _shipsFront[shipIndex].SetActive(false);

            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);

            _shipsFront[shipIndex].transform.DOKill();
            _shipsBack[shipIndex].transform.DOKill();

            _shipsBack[shipIndex].transform.localPosition =
                new Vector3(_shipsInitialPositions[shipIndex].Key, _shipsInitialPositions[shipIndex].Value, 0f);

            // Refreshes the box skin from the boat's current cost, in the same way as RedrawBoats.
            var shipBoat = GameManager.instance.gameState.boatsHolder.list.Where(b => b.index == shipIndex).ToList()[0];

            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().skeleton.SetSkin("Boxes_x" + shipBoat.cost.Count);
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
        }
    }

    /// <summary>
    /// Shows only the old dock and hides the boat button; ship sprites are not changed here.
    /// </summary>
    public void SetDestroyedState()
    {
        _dockState = DOCK_STATE_DESTROYED;

        _dockOld.SetActive(true);
        _dock0.SetActive(false);
        _dock1.SetActive(false);
        _dock1Plus.SetActive(false);
        _dock2.SetActive(false);
        _dock2Plus.SetActive(false);
        _dock3.SetActive(false);

        GameManager.instance.GUI
            .transform.Find("NormalModeGUI/BottomGUI/BottomRightButtons/GUI_Boat_Button")
            .gameObject.SetActive(false);
    }

    public void SetStateBasedOnBoats()
    {
        _dockState = DOCK_STATE_REPAIRED;

        _dockOld.SetActive(false);
        // Dock0 stays active in every repaired layout; the other pieces depend on the boat count
        // below.
        _dock0.SetActive(true);

        var userLevel = GameManager.instance.gameState.getUserLevel();
        var boats = GameManager.instance.gameState.BoughtBoats;

        // With fewer than three boats bought, the next boat also counts once the user reaches the
        // lowest level whose boat_count equals bought + 1. For example, with one boat bought, the
        // lowest such level at id 7 and the user at level 8, boats becomes 2.
        if (GameManager.instance.gameState.BoughtBoats < 3)
        {
            var possibleUnlockLevel = GameConfiguration.levels.list.Where(configuration => configuration.boat_count == GameManager.instance.gameState.BoughtBoats + 1)
                .Min(configuration => configuration.id);

            if (userLevel >= possibleUnlockLevel)
            {
                boats = GameManager.instance.gameState.BoughtBoats + 1;
            }
        }

        // One boat or none shows Dock1. Two boats show Dock1+ and Dock2. Three show Dock1+, Dock2+
        // and Dock3.
        if (boats > 1)
        {
            _dock1.SetActive(false);
            _dock1Plus.SetActive(true);

            if (boats > 2)
            {
                _dock2.SetActive(false);
                _dock2Plus.SetActive(true);
                _dock3.SetActive(true);
            }
            else
            {
                _dock2.SetActive(true);
                _dock2Plus.SetActive(false);
                _dock3.SetActive(false);
            }
        }
        else
        {
            _dock1.SetActive(true);
            _dock1Plus.SetActive(false);
            _dock2.SetActive(false);
            _dock2Plus.SetActive(false);
            _dock3.SetActive(false);
        }

        // Ships are placed only for boats actually bought, not for the extra one counted as
        // unlockable above.
        RedrawBoats();

        GameManager.instance.GUI
            .transform.Find("NormalModeGUI/BottomGUI/BottomRightButtons/GUI_Boat_Button")
            .gameObject.SetActive(true);
    }

    /// <summary>
    /// Fades the seven dock pieces; the ship sprites keep their alpha.
    /// </summary>
    public override void setAlpha(float alpha)
    {
        Helpers.SetAlpha(_dockOld.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock0.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock1.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock1Plus.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock2.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock2Plus.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock3.GetComponent<Renderer>(), alpha);
    }
}
