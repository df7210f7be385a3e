/*
 * Shows a chest reward window in one of two states: a free chest that opens on its own, or a
 * locked chest opened by paying diamonds or by watching a rewarded video. Init picks the state
 * from the UserChest payload. The free chest's open animation starts in WindowOpened, and the
 * locked chest's starts in OpenChestWithAnimation once BuyChest or OpenForAd calls back. The Spine
 * Complete event then places the reward icon and sets _iconPlaced. After that, a tap on empty
 * space grants the reward and closes the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using Spine.Unity;
using Spine;
using System.Linq;
using System.Collections.Generic;


public class ChestWindow : Window
{
    private GameObject _freeChest;
    private GameObject _freeChestChest;
    private GameObject _freeChestIconPlace;
    /// <summary>
    /// Set to true only by PlaceRewardIcon and cleared whenever a panel is prepared, so
    /// emptySpaceTap grants the reward only after an icon has appeared.
    /// </summary>
    private bool _iconPlaced = false;

    private GameObject _payChest;
    private GameObject _payChestChest;
    private GameObject _payChestPaper;
    private GameObject _payChestButton;
    private GameObject _payChestAdButton;
    private GameObject _payChestCloseButton;
    private GameObject _payChestHeader;
    private Text _payChestText;
    private GameObject _payChestIconPlace;

    /// <summary>
    /// Payload chest; SetPayChest and TakeChestReward change its flags in place.
    /// </summary>
    private UserChest _chest;

    /// <summary>
    /// Caches children by hierarchy path, so these paths must match the window prefab or the
    /// lookups fail.
    /// </summary>
    private void Awake()
    {
        _freeChest = transform.Find("ChestFree").gameObject;
        _freeChestChest = transform.Find("ChestFree/Chest").gameObject;
        _freeChestIconPlace = transform.Find("ChestFree/Icon").gameObject;

        _payChest = transform.Find("ChestPay").gameObject;
        _payChestChest = transform.Find("ChestPay/ChestLocked").gameObject;
        _payChestPaper = transform.Find("ChestPay/FonPaper").gameObject;
        _payChestButton = transform.Find("ChestPay/GreenButton").gameObject;
        _payChestAdButton = transform.Find("ChestPay/VideoAdButton").gameObject;
        _payChestCloseButton = transform.Find("ChestPay/Button").gameObject;
        _payChestHeader = transform.Find("ChestPay/TextHeader").gameObject;
        _payChestText = transform.Find("ChestPay/TextDesc").GetComponent<Text>();
        _payChestIconPlace = transform.Find("ChestPay/Icon").gameObject;
    }

    /// <summary>
    /// The ad offer is checked first, then the free chest, and the paid chest is the fallback. A
    /// payload that is not a UserChest leaves the panels and _chest as they were.
    /// </summary>
    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);

        if (payload is UserChest) {
            _chest = (UserChest)payload;

            var nowDay = Helpers.GetTodayUnixTime();
            // Counts taken chests across the whole hero chest list, not only this one.
            var takenCount = GameManager.instance.gameState.heroChests.list.Count(heroChest => heroChest.is_taken);

            // The video offer needs an available video (level conditions ignored), at most 3 taken
            // chests, and fewer ad chests than the configured limit; with takenCount 4 it falls
            // through to the checks below.
            if (AdsHelpers.HasVideoToPlay(true) && takenCount <= 3 && GameManager.instance.gameState.chestsForAdCount < GameConfiguration.FOR_AD_CHEST_COUNT)
            {
                SetPayChest(true);
            }
            else if (!_chest.hard_paid && nowDay != GameManager.instance.gameState.LastChestDay)
            {
                // Free only when the chest was not hard_paid and no chest was taken today, since
                // TakeChestReward stores today's value in LastChestDay.
                _freeChest.SetActive(true);
                // Resetting to the setup pose makes a reused window start from the closed chest,
                // not from the last frame of a previous Open animation.
                _freeChestChest.GetComponent<SkeletonGraphic>().Skeleton.SetToSetupPose();
                _freeChestChest.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "Idle", true);

                Helpers.RemoveAllInactiveChildren(_freeChestIconPlace);
                // Cleared so a tap during the opening animation cannot claim the reward.
                _iconPlaced = false;

                _payChest.SetActive(false);
            }
            else
            {
                SetPayChest(false);
            }
        }
    }

    /// <summary>
    /// forAd swaps the diamond button for the video button and picks the matching description text;
    /// the close button stays visible so the player can dismiss the window.
    /// </summary>
    private void SetPayChest(bool forAd)
    {
        _freeChest.SetActive(false);
        _payChest.SetActive(true);
        _payChestPaper.SetActive(true);
        _payChestButton.SetActive(!forAd);
        _payChestAdButton.SetActive(forAd);
        _payChestCloseButton.SetActive(true);
        _payChestHeader.SetActive(true);
        _payChestText.gameObject.SetActive(true);
        _payChestText.text = LanguageManager.Instance.GetTextValue(forAd ? "bubble_chest_desc_ad" : "bubble_chest_desc");
        // Shows the same OPEN_CHEST_COST that BuyChest charges.
        _payChestButton.transform.Find("Count").GetComponent<Text>().text = GameConfiguration.OPEN_CHEST_COST.ToString();

        _payChestChest.GetComponent<SkeletonGraphic>().Skeleton.SetToSetupPose();
        _payChestChest.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "Idle", true);

        Helpers.RemoveAllInactiveChildren(_payChestIconPlace);
        _iconPlaced = false;

        // Marked skipped whenever the locked chest is offered; TakeChestReward clears it again.
        _chest.is_skipped = true;
    }

    /// <summary>
    /// Counts the ad chest as soon as the video is requested; OpenChestWithAnimation is stored as
    /// the video callback and runs only when AdsHelpers.InvokeCallback is called.
    /// </summary>
    public void OpenForAd()
    {
        GameManager.instance.gameState.chestsForAdCount += 1;
        AdsHelpers.PlayVideo(OpenChestWithAnimation);
    }

    /// <summary>
    /// Before the icon appears, a tap closes the window only while the pay panel's close button is
    /// visible. Taps during a free chest's animation, or after OpenChestWithAnimation hides that
    /// button, are ignored.
    /// </summary>
    public override void emptySpaceTap()
    {
        if (_iconPlaced)
        {
            TakeChestReward();
            base.emptySpaceTap();
        }
        else if (_payChest.activeSelf && _payChestCloseButton.activeSelf)
        {
            base.emptySpaceTap();
        }
    }

    /// <summary>
    /// The free chest starts its Open animation only once the window has finished opening. The
    /// locked chest waits for payment or a video instead.
    /// </summary>
    public override void WindowOpened()
    {
        base.WindowOpened();
        if (_freeChest.activeSelf)
        {
            _freeChestChest.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "Open", false);
            // The handler removes itself on its first call, so the icon is placed once per
            // subscription.
            _freeChestChest.GetComponent<SkeletonGraphic>().AnimationState.Complete += PlaceFreeRewardIcon;
        }
    }

    /// <summary>
    /// The count covers every hero chest, so the rate check runs on each close while exactly one
    /// chest in the list is taken.
    /// </summary>
    public override void closeWindow(bool immediately = false)
    {
        base.closeWindow(immediately);

        // При открытии первого сундука вылезает окно с просьбой оценить игру
        if (GameManager.instance.gameState.heroChests.list.Count(chest => chest.is_taken) == 1)
        {
            RateMeWindow.CheckRateMeWindow();
        }
    }

    /// <summary>
    /// The TrackEntry default of null lets these handlers serve both as Spine Complete handlers and
    /// as direct calls.
    /// </summary>
    private void PlaceFreeRewardIcon(TrackEntry trackEntry = null)
    {
        _freeChestChest.GetComponent<SkeletonGraphic>().AnimationState.Complete -= PlaceFreeRewardIcon;
        PlaceRewardIcon(_freeChestIconPlace.transform);
    }

    private void PlacePayRewardIcon(TrackEntry trackEntry = null)
    {
        _payChestChest.GetComponent<SkeletonGraphic>().AnimationState.Complete -= PlacePayRewardIcon;
        PlaceRewardIcon(_payChestIconPlace.transform);
    }

    /// <summary>
    /// Loads the icon prefab from Resources and shows its premium layout for diamonds or its usual
    /// layout otherwise, filling the sprite and a count label. For example, item_count 50 is shown
    /// as "×50".
    /// </summary>
    private void PlaceRewardIcon(Transform parent)
    {
        var iconObject = Instantiate(Resources.Load("AnimNewIcon") as GameObject);

        if (_chest.item_id == (int)ItemType.Diamond)
        {
            iconObject.transform.Find("AnimItemUsual").gameObject.SetActive(false);
            iconObject.transform.Find("AnimItemPremium").gameObject.SetActive(true);
            iconObject.transform.Find("AnimItemPremium/AnimItem").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_chest.item_id).IconName);
            iconObject.transform.Find("AnimItemPremium/AnimItem/TextCount").GetComponent<Text>().text = "×" + _chest.item_count;
        }
        else
        {
            iconObject.transform.Find("AnimItemUsual").gameObject.SetActive(true);
            iconObject.transform.Find("AnimItemUsual").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_chest.item_id).IconName);
            iconObject.transform.Find("AnimItemUsual/TextCount").GetComponent<Text>().text = "×" + _chest.item_count;
            iconObject.transform.Find("AnimItemPremium").gameObject.SetActive(false);
        }
        // worldPositionStays false keeps the prefab's local layout relative to the holder.
        iconObject.transform.SetParent(parent, false);
        _iconPlaced = true;
    }

    /// <summary>
    /// Price is a single entry of OPEN_CHEST_COST diamonds, and OpenChestWithAnimation is passed to
    /// TryToBuy as its callback.
    /// </summary>
    public void BuyChest()
    {
        var items = new List<ItemWithCount> { new ItemWithCount { item_id = (int)ItemType.Diamond, item_count = GameConfiguration.OPEN_CHEST_COST } };
        GameManager.instance.gameState.TryToBuy(items, "Chest", "0", OpenChestWithAnimation, true);
    }

    /// <summary>
    /// Hides every pay-panel control, including the close button, so emptySpaceTap ignores taps
    /// until PlacePayRewardIcon sets _iconPlaced.
    /// </summary>
    private void OpenChestWithAnimation()
    {
        _payChestPaper.SetActive(false);
        _payChestButton.SetActive(false);
        _payChestAdButton.SetActive(false);
        _payChestCloseButton.SetActive(false);
        _payChestHeader.SetActive(false);
        _payChestText.gameObject.SetActive(false);

        _payChestChest.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "Open", false);
        _payChestChest.GetComponent<SkeletonGraphic>().AnimationState.Complete += PlacePayRewardIcon;
    }

    /// <summary>
    /// Grants the chest contents, then records the taken state and times. LastChestDay is what
    /// stops Init from offering another free chest the same day.
    /// </summary>
    private void TakeChestReward()
    {
        Helpers.RemoveAllInactiveChildren(_freeChestIconPlace);

        GameManager.instance.gameState.AddItems(new List<UserChest> { _chest }, "Chest" , 0, false);
        FlyingIcon.AnimateIcons(new List<UserChest> { _chest }, _freeChestIconPlace.transform);


        _chest.is_skipped = false;
        _chest.is_taken = true;
        _chest.time_opened = Helpers.GetCurrentTime();
        GameManager.instance.gameState.LastChestDay = Helpers.GetTodayUnixTime();
        GameManager.instance.gameState.LastChestTime = Helpers.GetCurrentTime();
    }
}
