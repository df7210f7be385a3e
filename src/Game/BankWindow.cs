/*
 * Drives a four-tab bank window for gold, crystals, VIP subscriptions and special offers. Awake
 * looks up every child object by path once, so Init and SwitchTab can only run after it. Init may
 * pick a starting tab, and SwitchTab toggles the tab graphics and calls RedrawSlots. RedrawSlots
 * shows one content group and hands off to DrawStandard, DrawVIP or DrawSpecial. Each draw method
 * fills its slots from GameConfiguration data and store products, and clears button listeners
 * before adding new ones so repeated redraws never stack handlers. Update refreshes the
 * special-offer countdown only while that tab is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class BankWindow : Window {

  /// <summary>
  /// Tab ids are list positions: Awake adds tabs to _activeTabs and _inactiveTabs in this same
  /// order, so gold is index 0 and special is index 3 in both lists.
  /// </summary>
  public const int TAB_GOLD = 0;
  public const int TAB_CRYSTALS = 1;
  public const int TAB_VIP = 2;
  public const int TAB_SPECIAL = 3;

  private GameObject _tabGoldInactive;
  private GameObject _tabGoldActive;
  private GameObject _tabCrystalsInactive;
  private GameObject _tabCrystalsActive;
  private GameObject _tabVipActive;
  private GameObject _tabVipInactive;
  private GameObject _tabSpecialActive;
  private GameObject _tabSpecialInactive;

  /// <summary>
  /// Parallel lists: index i in each belongs to the same tab, and SwitchTab reads both lists with
  /// one index.
  /// </summary>
  private List<GameObject> _activeTabs;
  private List<GameObject> _inactiveTabs;

  private GameObject _firstRow;
  private GameObject _secondRow;

  private GameObject _contentVIP;
  private GameObject _contentSpecial;
  private BankVipSlot _VIPSilverSlot;
  private BankVipSlot _VIPGoldSlot;

  /// <summary>
  /// Filled by Awake in order Slot1 to Slot6 across both rows, so list index 2 is Slot3, the slot
  /// DrawStandard hides to make room for the ad slot.
  /// </summary>
  private List<GameObject> _slots = new List<GameObject> ();
  private GameObject _slotAd;

  private List<BankSpecialCard> _specialOffers = new List<BankSpecialCard>();
  private BankSpecialCard _special1;
  private BankSpecialCard _special2;
  private BankSpecialCard _special3;
  private GameObject _timer;
  private Text _countdownTimer;

  /// <summary>
  /// Starts at 0 (TAB_GOLD) until SwitchTab runs; Update and RedrawSlots both branch on it.
  /// </summary>
  private int _currentTab;
  private Action _callback;
  /// <summary>
  /// Last remaining-seconds value written to the timer; starts at 0.
  /// </summary>
  private int _previousOfferTime;

  /// <summary>
  /// Each path must exist in the hierarchy: Transform.Find returns null for a missing child, and
  /// reading .gameObject or calling GetComponent on that null then throws.
  /// </summary>
  void Awake () {
    _activeTabs = new List<GameObject> ();
    _inactiveTabs = new List<GameObject>();

    _tabGoldInactive = transform.Find("TabGoldPassive").gameObject;
    _inactiveTabs.Add(_tabGoldInactive);
    _tabGoldActive = transform.Find("TabGoldActive").gameObject;
    _activeTabs.Add(_tabGoldActive);

    _tabCrystalsInactive = transform.Find("TabCrystalsPassive").gameObject;
    _inactiveTabs.Add(_tabCrystalsInactive);
    _tabCrystalsActive = transform.Find("TabCrystalsActive").gameObject;
    _activeTabs.Add(_tabCrystalsActive);

    _tabVipInactive = transform.Find("TabVipPassive").gameObject;
    _inactiveTabs.Add(_tabVipInactive);
    _tabVipActive = transform.Find("TabVipActive").gameObject;
    _activeTabs.Add(_tabVipActive);

    _tabSpecialInactive = transform.Find("TabSpecialPassive").gameObject;
    _inactiveTabs.Add(_tabSpecialInactive);
    _tabSpecialActive = transform.Find("TabSpecialActive").gameObject;
    _activeTabs.Add(_tabSpecialActive);

    _firstRow = transform.Find("Content1").gameObject;
    _secondRow = transform.Find("Content2").gameObject;

    _contentVIP = transform.Find("ContentVIP").gameObject;
    _contentSpecial = transform.Find("ContentPacks").gameObject;

    _slots.Add(transform.Find("Content1/Slot1").gameObject);
    _slots.Add(transform.Find("Content1/Slot2").gameObject);
    _slots.Add(transform.Find("Content1/Slot3").gameObject);
    _slots.Add(transform.Find("Content2/Slot4").gameObject);
    _slots.Add(transform.Find("Content2/Slot5").gameObject);
    _slots.Add(transform.Find("Content2/Slot6").gameObject);

    _slotAd = transform.Find("Content1/SlotAd").gameObject;

    _VIPSilverSlot = transform.Find("ContentVIP/Slot1").GetComponent<BankVipSlot>();
    _VIPGoldSlot = transform.Find("ContentVIP/Slot2").GetComponent<BankVipSlot>();
    
    _special1 = transform.Find("ContentPacks/Slot1").GetComponent <BankSpecialCard>();
    _specialOffers.Add(_special1);
    _special2 = transform.Find("ContentPacks/Slot2").GetComponent <BankSpecialCard>();
    _specialOffers.Add(_special2);
    _special3 = transform.Find("ContentPacks/Slot3").GetComponent <BankSpecialCard>();
    _specialOffers.Add(_special3);
    _timer = transform.Find("ContentPacks/Timer").gameObject;
    _countdownTimer = transform.Find("ContentPacks/Timer/TextTimer").GetComponent <Text>();
  }

  /// <summary>
  /// Writes the countdown text only when the remaining seconds differ from the last written value.
  /// For example, 125 held over several frames causes one write, and the next write comes when it
  /// reaches 124.
  /// </summary>
  void Update () {
    if (_currentTab == TAB_SPECIAL){
      var currentTimeOffer = GameManager.instance.NextSpecialOffersTime - Helpers.GetCurrentTime();
      if (currentTimeOffer != _previousOfferTime) {
        _previousOfferTime = currentTimeOffer;
        _countdownTimer.text = Helpers.SecondsToHHMMSS(GameManager.instance.NextSpecialOffersTime - Helpers.GetCurrentTime());
      }
    }
  }

  /// <summary>
  /// Only an int payload selects a tab; any other payload leaves _currentTab and the shown slots as
  /// they were, with nothing redrawn.
  /// </summary>
  public override void Init(object payload, Action callback) {
    base.Init(payload, callback);

    _callback = callback;

    if (payload is int) {
      SwitchTab((int)payload);
    }
  }

  /// <summary>
  /// An id outside 0 to 3 shows every tab as inactive, and RedrawSlots then matches no case, so the
  /// content stays as it was.
  /// </summary>
  public void SwitchTab(int tabId) {
    _currentTab = tabId;


    for (int i = 0; i < _activeTabs.Count; i++) {
      GameObject active = _activeTabs[i];
      GameObject inactive = _inactiveTabs[i];
      active.SetActive(i == tabId);
      inactive.SetActive(!(i == tabId));
    }
  
    RedrawSlots();
  }

  /// <summary>
  /// Each case sets every content group, so only one is visible. The special case leaves the timer
  /// alone; DrawSpecial turns it on only when offers exist.
  /// </summary>
  public void RedrawSlots() {
    switch (_currentTab) {
      case TAB_GOLD:
      case TAB_CRYSTALS:
        _firstRow.SetActive(true);
        _secondRow.SetActive(true);
        _contentVIP.SetActive(false);
        _contentSpecial.SetActive(false);
        _timer.SetActive(false);
        DrawStandard();
        break;
      case TAB_VIP:
        _firstRow.SetActive(false);
        _secondRow.SetActive(false);
        _contentVIP.SetActive(true);
        _contentSpecial.SetActive(false);
        _timer.SetActive(false);
        DrawVIP();
        break;
      case TAB_SPECIAL:
        _firstRow.SetActive(false);
        _secondRow.SetActive(false);
        _contentVIP.SetActive(false);
        _contentSpecial.SetActive(true);
        DrawSpecial();
        break;
    }
  }

  /// <summary>
  /// Subscription types 1 and 2 are the silver and gold tiers. With no active subscription the
  /// active id becomes 0, so neither tier is marked active unless a tier id is 0.
  /// </summary>
  private void DrawVIP () {
    var silver = GameConfiguration.GetSubscriptionByType(1);
    var gold = GameConfiguration.GetSubscriptionByType(2);
    
    Product productSilver = GameManager.instance.GetPurchaseProduct(silver.stringId);
    Product productGold = GameManager.instance.GetPurchaseProduct(gold.stringId);
    UserSubscription activeSubscription = GameManager.instance.gameState.GetActiveSubscription();

    var activeSubscriptionId = activeSubscription == null ? 0 : activeSubscription.subscriptionId;
    var isActiveSilver = silver.id == activeSubscriptionId;
    var isActiveGold = gold.id == activeSubscriptionId;

    _VIPSilverSlot.FillSlot(silver, productSilver, isActiveSilver);
    _VIPGoldSlot.FillSlot(gold, productGold, isActiveGold);

    Button VIPSilverButton = _VIPSilverSlot.GetComponent<Button>();
    Button VIPGoldButton = _VIPGoldSlot.GetComponent<Button>();
    // DrawVIP runs on every redraw, so old handlers are removed first to keep one action per
    // click.
    VIPSilverButton.onClick.RemoveAllListeners();
    VIPGoldButton.onClick.RemoveAllListeners();

    // With a subscription running, the button for the tier already held gets no listener. The
    // other tier's button only shows the localized alert and starts no purchase.
    if (GameManager.instance.gameState.HasActiveSubscriptions()) {
      if (!isActiveSilver) {
        VIPSilverButton.onClick.AddListener(() => {
          GameManager.instance.GUI.ShowAnimTextMessage(VIPSilverButton.gameObject.transform.position, 
            SmartLocalization.LanguageManager.Instance.GetTextValue ("subscribe_alert"));
        });
      }
      if (!isActiveGold) {
        VIPGoldButton.onClick.AddListener(() => {
          GameManager.instance.GUI.ShowAnimTextMessage(VIPGoldButton.gameObject.transform.position, 
            SmartLocalization.LanguageManager.Instance.GetTextValue ("subscribe_alert"));
        });
      }
    } else {

      // Without a subscription, each button starts a store purchase for its tier. The click does
      // nothing while StoreController is null.
      VIPSilverButton.onClick.AddListener(() => {
        if (GameManager.instance.StoreController != null)
          GameManager.instance.StoreController.InitiatePurchase(silver.stringId);
      });

      VIPGoldButton.onClick.AddListener(() => {
        if (GameManager.instance.StoreController != null)
          GameManager.instance.StoreController.InitiatePurchase(gold.stringId);
      });
    }
  }

  /// <summary>
  /// An empty or null offer list returns before the timer is shown. Otherwise the first three
  /// offers go to the three cards by index.
  /// </summary>
  private void DrawSpecial () {
    if (GameManager.instance.gameState.specialOffers == null || GameManager.instance.gameState.specialOffers.Count == 0) {
      Debug.Log ("");
      return;
    }

    _timer.SetActive(true);

    for (var offerIndex = 0; offerIndex < 3; offerIndex++) {
      var itemPack = GameManager.instance.gameState.specialOffers[offerIndex];
      var offerSlot = _specialOffers [offerIndex];
      var product = GameManager.instance.GetPurchaseProduct(itemPack.id.ToString ());

      offerSlot.FillOfferInfo (itemPack, product);
      var button = offerSlot.GetComponent<Button> ();
      button.onClick.RemoveAllListeners ();

      // A bought offer still shows its info, but its listeners were just cleared, so clicking it
      // does nothing.
      if (itemPack.IsBought) {
        continue;
      }

      button.onClick.AddListener (() => {
        List<ItemPackResultConfiguration> packConfiguration = GameConfiguration.GetItemPackResultConfigurations (itemPack.id);

        if (GameManager.instance.StoreController != null)
          GameManager.instance.StoreController.InitiatePurchase (itemPack.id.ToString ());

        SoundPlayer.instance.PlayFanfar();
      });
    }
  }


  /// <summary>
  /// The gold tab takes packs with id up to 6 and the crystals tab takes ids 7 to 12. Costs are
  /// matched by pack id, and results are also limited to the user's level range. itemPackCosts,
  /// itemPackResults and itemPacks are all read with the same index, so a row lines up only if the
  /// filtered lists share order and each pack has exactly one entry in each.
  /// </summary>
  private void DrawStandard() {
    int userLevel = GameManager.instance.alwaysMyGameState.getUserLevel(-1, false);
    List<ItemPackConfiguration> itemPacks = 
      (from itemPack 
        in GameConfiguration.itemPackConfiguration.list 
          where (_currentTab == TAB_GOLD && itemPack.id <= 6) 
            || (_currentTab == TAB_CRYSTALS && itemPack.id >= 7 && itemPack.id <= 12) 
      select itemPack).ToList<ItemPackConfiguration>();
    var itemPacksIds = (from itemPack in itemPacks select itemPack.id).ToList ();
    var itemPackCosts = 
      (from itemPackCost 
        in GameConfiguration.itemPackCostConfiguration.list 
          where itemPacksIds.Contains(itemPackCost.item_pack_id) 
        select itemPackCost).ToList<ItemPackCostConfiguration>();
    var itemPackResults = 
      (from itemPackResult 
        in GameConfiguration.itemPackResultConfiguration.list 
          where itemPacksIds.Contains(itemPackResult.item_pack_id) 
            && userLevel >= itemPackResult.min_user_level 
            && userLevel <= itemPackResult.max_user_level 
        select itemPackResult).ToList<ItemPackResultConfiguration>();

    var adShown = false;
    // The ad slot appears only on the crystals tab while a video is available. Its count text and
    // the granted diamond amount both come from the same "bank_ad_reward" variable.
    if (_currentTab == TAB_CRYSTALS && AdsHelpers.HasVideoToPlay(false)) {
      adShown = true;
      _slotAd.SetActive(true);

      _slotAd.transform.Find("TextProduct/TextCount").GetComponent<Text>().text = 
        GameConfiguration.GetCustomVariable("bank_ad_reward");

      _slotAd.GetComponent<Button>().onClick.RemoveAllListeners();
      _slotAd.GetComponent<Button>().onClick.AddListener(() => {
        AdsHelpers.PlayVideo(() => {
          var listOfItemWithdCount = new List<ItemWithCount>();
          listOfItemWithdCount.Add(new ItemWithCount{
            item_id = ItemConfiguration.ITEM_DIAMONDS, 
            item_count = Convert.ToInt32(GameConfiguration.GetCustomVariable("bank_ad_reward"))
          });

          GameManager.instance.gameState.AddItems (listOfItemWithdCount, "Unknown", 0, false);
          FlyingIcon.AnimateIcons(listOfItemWithdCount, _slotAd.transform);
          AdsHelpers.AfterReward();
          
          // Redraws after the reward so the ad slot is shown or hidden again, depending on whether
          // another video can play.
          RedrawSlots();
        });
      });
    } else {
      _slotAd.SetActive(false);
    }

    // itemPackIndex advances only for slots that get filled. With the ad shown, Slot3 is skipped,
    // so slots 0, 1, 3, 4 and 5 take packs 0 to 4. Without the ad, slots 0 to 5 take packs 0 to 5.
    var itemPackIndex = 0;
    for (int slotIndex = 0; slotIndex < _slots.Count; slotIndex++) {
      if (adShown && slotIndex == 2) {
        _slots[slotIndex].SetActive(false);
        continue;
      }

      var product = GameManager.instance.GetPurchaseProduct(itemPacks[itemPackIndex].id.ToString());
      _slots[slotIndex].SetActive(true);
      // Image children are numbered by slot position plus one; for example, the slot at index 3
      // holds ImageGold4 and ImageCrystal4.
      _slots[slotIndex].transform.Find("ImageGold" + (slotIndex + 1)).gameObject.SetActive(_currentTab == TAB_GOLD);
      _slots[slotIndex].transform.Find("ImageCrystal" + (slotIndex + 1)).gameObject.SetActive(_currentTab == TAB_CRYSTALS);
      _slots[slotIndex].transform.Find("TextProduct/TextCount").GetComponent<Text>().text = 
        itemPackResults[itemPackIndex].item_count.ToString();
      _slots[slotIndex].transform.Find("TextProduct/TextCurrency").GetComponent<Text>().text = 
        itemPackResults[itemPackIndex].item_id == ItemConfiguration.ITEM_MONEY ? 
          SmartLocalization.LanguageManager.Instance.GetTextValue ("bank_count_coins"): 
          SmartLocalization.LanguageManager.Instance.GetTextValue ("bank_count_crystal");

      // When the store has a product, its localized price is shown and the currency label is
      // hidden. Otherwise the configured cost is shown with a "$" label.
      if (product != null) {
        _slots[slotIndex].transform.Find("Price/TextCount").GetComponent<Text>().text = product.metadata.localizedPriceString;
        _slots[slotIndex].transform.Find("Price/TextCurrency").gameObject.SetActive(false);
      } else {
        _slots[slotIndex].transform.Find("Price/TextCount").GetComponent<Text>().text = 
          itemPackCosts[itemPackIndex].item_count.ToString();
        _slots[slotIndex].transform.Find("Price/TextCurrency").GetComponent<Text>().text = "$";
      }

      // Children are rebuilt before their parent so the parent's layout uses the new text sizes
      // within the same frame.
      LayoutRebuilder.ForceRebuildLayoutImmediate(
        _slots[slotIndex].transform.Find("TextProduct/TextCount") as RectTransform);
      LayoutRebuilder.ForceRebuildLayoutImmediate(
        _slots[slotIndex].transform.Find("TextProduct/TextCurrency") as RectTransform);
      LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[slotIndex].transform.Find("TextProduct") as RectTransform);

      LayoutRebuilder.ForceRebuildLayoutImmediate(
        _slots[slotIndex].transform.Find("Price/TextCount") as RectTransform);
      LayoutRebuilder.ForceRebuildLayoutImmediate(
        _slots[slotIndex].transform.Find("Price/TextCurrency") as RectTransform);
      LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[slotIndex].transform.Find("Price") as RectTransform);

      // The closure needs its own copy of the pack index, because itemPackIndex keeps changing
      // after the listener is added.
      var localslotIndex = slotIndex;
      var localitemPackIndex = itemPackIndex;
      _slots[slotIndex].GetComponent<Button>().onClick.RemoveAllListeners();
      _slots[slotIndex].GetComponent<Button>().onClick.AddListener(() => {
        if (GameManager.instance.StoreController != null)
          GameManager.instance.StoreController.InitiatePurchase(itemPacks[localitemPackIndex].id.ToString());
        SoundPlayer.instance.PlayFanfar();
      });
      itemPackIndex++;
    }
  }
}
