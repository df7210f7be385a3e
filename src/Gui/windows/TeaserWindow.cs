/*
 * Shows one of seven teaser panels, chosen by an integer payload. Awake caches each panel and its
 * text child by path, so it must run before Init. Init unboxes the payload, activates the matching
 * panel and deactivates the other six. Where a panel has restriction text, Init fills it with a
 * localized format string and a level number. A payload outside 1–7 leaves every panel unchanged.
 */
using System;
using SmartLocalization;
using UnityEngine.UI;

public class TeaserWindow : Window
{
    /// <summary>
    /// The payload values that Init accepts, one for each panel.
    /// </summary>
    public const int TEASER_TYPHOON = 1;
    public const int TEASER_MINE = 2;
    public const int TEASER_AIRPORT = 3;
    public const int TEASER_GOOD_STALL = 4;
    public const int TEASER_EVENTS = 5;
    public const int TEASER_DOCK = 6;
    public const int TEASER_CHEST = 7;

    private UnityEngine.GameObject _typhoon;
    private UnityEngine.GameObject _typhoonTimer;
    private UnityEngine.GameObject _mine;
    private UnityEngine.GameObject _mineRestriction;
    private UnityEngine.GameObject _airport ;
    private UnityEngine.GameObject _airportRestriction;
    private UnityEngine.GameObject _goodStall;
    private UnityEngine.GameObject _goodStallRestriction;
    private UnityEngine.GameObject _events;
    private UnityEngine.GameObject _eventsRestriction;
    private UnityEngine.GameObject _dock;
    private UnityEngine.GameObject _dockRestriction;
    private UnityEngine.GameObject _chest;
    private UnityEngine.GameObject _chestRestriction;

    /// <summary>
    /// Holds -1 until Init stores the payload.
    /// </summary>
    private int _currentState = -1;

    private void Awake()
    {
        // Transform.Find returns null for a missing path, and reading .gameObject then throws.
        // Every child named here must exist under the window.
        _typhoon = transform.Find("Typhoon").gameObject;
        _typhoonTimer = transform.Find("Typhoon/AdTextDesc").gameObject;
        _mine = transform.Find("Mine").gameObject;
        _mineRestriction = transform.Find("Mine/RestrictionText").gameObject;
        _airport = transform.Find("Airport").gameObject;
        _airportRestriction = transform.Find("Airport/RestrictionText").gameObject;
        // The good-stall panel lives under the child named "Scouts".
        _goodStall = transform.Find("Scouts").gameObject;
        _goodStallRestriction = transform.Find("Scouts/RestrictionText").gameObject; 
        _events = transform.Find("Events").gameObject;
        _eventsRestriction = transform.Find("Events/RestrictionText").gameObject;
        _dock = transform.Find("DockStation").gameObject;
        _dockRestriction = transform.Find("DockStation/RestrictionText").gameObject;
        _chest = transform.Find("Chest").gameObject;
        _chestRestriction = transform.Find("Chest/RestrictionText").gameObject;

    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        // Unboxing needs a boxed int; a boxed long or a null payload throws here, before any panel
        // changes.
        _currentState = (int) payload;
        if ((int) payload == TEASER_TYPHOON)
        {
            _typhoon.SetActive(true);
            // The typhoon level is passed as the first format argument of the localized text.
            _typhoonTimer.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("teaser_window_hero_1"), SuperHeroIndicator.TYPHOON_LEVEL);
            _mine.SetActive(false);
            _airport.SetActive(false);
            _goodStall.SetActive(false);
            _events.SetActive(false);
            _dock.SetActive(false);
            _chest.SetActive(false);
        }
        else if ((int) payload == TEASER_MINE)
        {
            _mine.SetActive(true);
            _mineRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), MineBuilding.MINE_LEVEL);
            _typhoon.SetActive(false);
            _airport.SetActive(false);
            _goodStall.SetActive(false);
            _events.SetActive(false);
            _dock.SetActive(false);
            _chest.SetActive(false);
        }
        else if ((int) payload == TEASER_AIRPORT)
        {
            // The airport and good-stall branches set no text, so their restriction objects keep
            // whatever text they already have.
            _airport.SetActive(true);
            _typhoon.SetActive(false);
            _mine.SetActive(false);
            _goodStall.SetActive(false);
            _events.SetActive(false);
            _dock.SetActive(false);
            _chest.SetActive(false);
        }
        else if ((int) payload == TEASER_GOOD_STALL)
        {
            _goodStall.SetActive(true);
            _typhoon.SetActive(false);
            _mine.SetActive(false);
            _airport.SetActive(false);
            _events.SetActive(false);
            _dock.SetActive(false);
            _chest.SetActive(false);
        }
        else if ((int) payload == TEASER_EVENTS)
        {
            _events.SetActive(true);
            // The events panel uses the literal level 10 rather than a constant from another
            // class.
            _eventsRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), 10);
            _typhoon.SetActive(false);
            _mine.SetActive(false);
            _airport.SetActive(false);
            _goodStall.SetActive(false);
            _dock.SetActive(false);
            _chest.SetActive(false);
        }
        else if ((int) payload == TEASER_DOCK)
        {
            _dock.SetActive(true);
            // The level shown comes from DockBuilding.BOATS_LEVEL.
            _dockRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), DockBuilding.BOATS_LEVEL);
            _typhoon.SetActive(false);
            _mine.SetActive(false);
            _airport.SetActive(false);
            _goodStall.SetActive(false);
            _events.SetActive(false);
            _chest.SetActive(false);
        }
        else if ((int) payload == TEASER_CHEST)
        {
            _chest.SetActive(true);
            // The level shown comes from FlyingChest.CHEST_LEVEL.
            _chestRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), FlyingChest.CHEST_LEVEL);
            _typhoon.SetActive(false);
            _mine.SetActive(false);
            _airport.SetActive(false);
            _goodStall.SetActive(false);
            _events.SetActive(false);
            _dock.SetActive(false);
        }
    }
}
