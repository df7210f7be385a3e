/*
 * Drives the orders screen: a map of regions holding one pin per pending order, and an info panel
 * that shows the selected order's cost, reward, hero and its send or cancel state. Init redraws
 * the regions and pins and then selects an order. Selecting an order highlights its region button,
 * rebuilds the info panel through RedrawOrderInfo, and stores the order and region ids that Update
 * and the send, cancel and speed-up handlers read later. Pins live in a dictionary keyed by order
 * id; each is cloned from a hidden template object and parented to one of the region's pin slots.
 * Update runs the send pause and cancel countdowns every frame, and when the truck is waiting to
 * unload, sending charges the cost and defers the job until the unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SmartLocalization;
using ProgressBar;

/// <summary>
/// OrdersWindow class.
/// </summary>
public class OrdersWindow : Window
{
	/// <summary>
	/// Delay for new orders
	/// </summary>
	public const int ORDER_TRIP_TIME = 13000;

	/// <summary>
	/// Information about region on the map.
	/// </summary>
	[Serializable]
	public class RegionInfo
	{
		/// <summary>
		/// Localization key, looked up through LanguageManager when the region caption is filled in
		/// for the selected order.
		/// </summary>
		public string regionName;
		/// <summary>
		/// Map object whose Button animator SelectOrder switches between the "Pressed" look for the
		/// selected region and "Normal" for the previously selected one.
		/// </summary>
		public GameObject regionObject;
		/// <summary>
		/// Pin slots of this region, indexed by an order's pin value; DrawPin parents each new pin
		/// under the matching slot and ClearPinPositions walks all of them.
		/// </summary>
		public List<PinInfo> pins;
	}

	/// <summary>
	/// Information about order pin.
	/// </summary>
	[Serializable]
	public class PinInfo
	{
		/// <summary>
		/// Localization key for the city caption shown when an order placed in this slot is
		/// selected.
		/// </summary>
		public string cityName;
		/// <summary>
		/// Parent transform for the pin instance of an order that uses this slot.
		/// </summary>
		public GameObject pinObject;
	}

	/// <summary>
	/// List of regions and relative pin information.
	/// </summary>
	public List<RegionInfo> regions;

	/// <summary>
	/// Dictionary to store order id - associated pin relation.
	/// </summary>
	private Dictionary<int, GameObject> _pins = new Dictionary<int, GameObject>();

	/// <summary>
	/// The currenlty selected order id.
	/// </summary>
	private int _currentlySelectedOrder = -1;

	/// <summary>
	/// The currently selected region id.
	/// </summary>
	private int _currentlySelectedRegion = -1;

	/// <summary>
	/// Next order availability time.
	/// </summary>
	private long _nextOrderAvailabilityTime = -1;

	/// <summary>
	/// Reference to example pin for normal order.
	/// </summary>
	private GameObject _exampleNormalPin;

	/// <summary>
	/// Reference to example pin for ready order.
	/// </summary>
	private GameObject _exampleReadyPin;

	/// <summary>
	/// Reference to example pin for canceled order.
	/// </summary>
	private GameObject _exampleCanceledPin;

	/// <summary>
	/// Reference to example pin for super-order.
	/// </summary>
	private GameObject _exampleSuperNormalPin;

	/// <summary>
	/// Reference to example pin for ready super-order.
	/// </summary>
	private GameObject _exampleSuperReadyPin;

	/// <summary>
	/// Reference to example image for yes-item.
	/// </summary>
	private GameObject _exampleOrderItemYes;

	/// <summary>
	/// Reference to example image for no-item.
	/// </summary>
	private GameObject _exampleOrderItemNo;

	/// <summary>
	/// Reference to example image for yes-hero.
	/// </summary>
	private GameObject _exampleSuperOrderHeroYes;

	/// <summary>
	/// Reference to example image for no-hero.
	/// </summary>
	private GameObject _exampleSuperOrderHeroNo;

	/// <summary>
	/// Reference to example image for yes-superItem.
	/// </summary>
	private GameObject _exampleSuperOrderItemYes;

	/// <summary>
	/// Reference to example image for no-superItem.
	/// </summary>
	private GameObject _exampleSuperOrderItemNo;

	/// <summary>
	/// Reference to exp reward icon.
	/// </summary>
	private GameObject _orderExp;

	/// <summary>
	/// Reference to money reward icon.
	/// </summary>
	private GameObject _orderMoney;

	/// <summary>
	/// Reference to special item reward.
	/// </summary>
	private GameObject _orderSuperItem;

	/// <summary>
	/// Reference to cancel order button.
	/// </summary>
	private GameObject _orderCancelButton;

	/// <summary>
	/// Reference to panel for items for simple order.
	/// </summary>
	private GameObject _orderItemsContainer;

	/// <summary>
	/// Reference to panel for items for super-order.
	/// </summary>
	private GameObject _orderSuperItemsContainer;

	/// <summary>
	/// Reference to panel with cancel status and buttons.
	/// </summary>
	private GameObject _orderCancelContainer;

	/// <summary>
	/// Reference to caption "you will spend".
	/// </summary>
	private GameObject _costCaption;

	/// <summary>
	/// Reference to caption "you will get".
	/// </summary>
	private GameObject _rewardCaption;

	/// <summary>
	/// Reference to send order button in the inactive state.
	/// </summary>
	private GameObject _sendButtonInactive;

	/// <summary>
	/// Reference to send order button in the inactive state with progress bar.
	/// </summary>
	private GameObject _sendButtonInactiveProgress;

	/// <summary>
	/// Reference to send order button in the inactive state with progress bar - progress bar element.
	/// </summary>
	private GameObject _sendButtonInactiveProgressFiller;

	/// <summary>
	/// Reference to send order button in the inactive state with progress bar - progress bar value.
	/// </summary>
	private GameObject _sendButtonInactiveProgressLabel;

	/// <summary>
	/// Reference to send order button in the active state.
	/// </summary>
	private GameObject _sendButtonActive;

	/// <summary>
	/// Reference to send order button in the active state with progress bar.
	/// </summary>
	private GameObject _sendButtonActiveProgress;

	/// <summary>
	/// Reference to send order button in the active state with progress bar - progress bar element.
	/// </summary>
	private GameObject _sendButtonActiveProgressFiller;

	/// <summary>
	/// Reference to send order button in the active state with progress bar - progress bar value.
	/// </summary>
	private GameObject _sendButtonActiveProgressLabel;

	/// <summary>
	/// Reference to hero progress panel.
	/// </summary>
	private GameObject _heroProgress;

	/// <summary>
	/// The hero avatar.
	/// </summary>
	private GameObject _heroAvatar;

	/// <summary>
	/// The special hero avatar.
	/// </summary>
	private GameObject _specialHeroAvatar;

	/// <summary>
	/// The super hero avatar.
	/// </summary>
	private GameObject _superHeroAvatar;

	/// <summary>
	/// The hero message circles.
	/// </summary>
	private GameObject _messageCircles;

	/// <summary>
	/// The special hero message circles.
	/// </summary>
	private GameObject _specialMessageCircles;

	/// <summary>
	/// The super hero message circles.
	/// </summary>
	private GameObject _superMessageCircles;

	/// <summary>
	/// Reference to locked hero icon.
	/// </summary>
	private GameObject _lockedHero;

	/// <summary>
	/// Reference to locked special hero icon.
	/// </summary>
	private GameObject _specialLockedHero;

	/// <summary>
	/// Reference to locked super hero icon.
	/// </summary>
	private GameObject _superLockedHero;

	/// <summary>
	/// Reference to hero icon.
	/// </summary>
	private GameObject _heroPlace;

	/// <summary>
	/// Reference to special hero icon.
	/// </summary>
	private GameObject _specialHeroPlace;

	/// <summary>
	/// Reference to super hero icon.
	/// </summary>
	private GameObject _superHeroPlace;

	/// <summary>
	/// Reference to text bubble.
	/// </summary>
	private GameObject _textBubble;

	/// <summary>
	/// Reference to special text bubble.
	/// </summary>
	private GameObject _specialTextBubble;

	/// <summary>
	/// Reference to super text bubble.
	/// </summary>
	private GameObject _superTextBubble;

	/// <summary>
	/// Reference to hero dialog line.
	/// </summary>
	private GameObject _heroText;

	/// <summary>
	/// Reference to special hero dialog line.
	/// </summary>
	private GameObject _specialHeroText;

	/// <summary>
	/// Reference to super hero dialog line.
	/// </summary>
	private GameObject _superHeroText;

	/// <summary>
	/// Reference to message caption.
	/// </summary>
	private GameObject _messageCaption;

	/// <summary>
	/// Reference to special message caption.
	/// </summary>
	private GameObject _specialMessageCaption;

	/// <summary>
	/// Reference to super message caption.
	/// </summary>
	private GameObject _superMessageCaption;

	/// <summary>
	/// Reference to region name.
	/// </summary>
	private GameObject _regionName;

	/// <summary>
	/// Reference to special region name.
	/// </summary>
	private GameObject _specialRegionName;

	/// <summary>
	/// Reference to super region name.
	/// </summary>
	private GameObject _superRegionName;

	/// <summary>
	/// Reference to city name.
	/// </summary>
	private GameObject _cityName;

	/// <summary>
	/// Reference to special city name.
	/// </summary>
	private GameObject _specialCityName;

	/// <summary>
	/// Reference to super city name.
	/// </summary>
	private GameObject _superCityName;

	/// <summary>
	/// Reference to cancel order text.
	/// </summary>
	private GameObject _cancelOrderText;

	/// <summary>
	/// Reference to special cancel order text.
	/// </summary>
	private GameObject _specialCancelOrderText;

	/// <summary>
	/// Reference to super cancel order text.
	/// </summary>
	private GameObject _superCancelOrderText;

	/// <summary>
	/// Reference to cancel order "speed up" button.
	/// </summary>
	private GameObject _cancelSpeedUpButton;

	/// <summary>
	/// Reference to cancel order ad button.
	/// </summary>
	private GameObject _cancelSpeedUpAdButton;

	/// <summary>
	/// The tab switcher componnent.
	/// </summary>
	private TabSwitcher _tabSwitcher;

	/// <summary>
	/// The regions inited counter.
	/// </summary>
	private int _regionsInited = 0;

	/// <summary>
	/// Initialization method for order window screen.
	/// </summary>
	void Awake()
	{
		// Each example pin is a hidden template: it is found once at a fixed path and deactivated,
		// and DrawPin clones it and activates only the clone. If an object is renamed or moved in
		// the hierarchy, Find returns null and this method throws.
		_exampleNormalPin = transform.Find("Map/MapMask/MapRegion1/PinPosition2/PinNormal").gameObject;
		_exampleNormalPin.SetActive(false);
		_exampleReadyPin = transform.Find("Map/MapMask/MapRegion1/PinPosition1/PinNormalReady").gameObject;
		_exampleReadyPin.SetActive(false);
		_exampleCanceledPin = transform.Find("Map/MapMask/MapRegion1/PinPosition3/PinCancelled").gameObject;
		_exampleCanceledPin.SetActive(false);
		_exampleSuperNormalPin = transform.Find("Map/MapMask/MapRegion2/PinPosition1/PinNewHero").gameObject;
		_exampleSuperNormalPin.SetActive(false);
		_exampleSuperReadyPin = transform.Find("Map/MapMask/MapRegion2/PinPosition2/PinNewHeroReady").gameObject;
		_exampleSuperReadyPin.SetActive(false);
		// The item templates sit inside the same containers that later receive their clones, so
		// they are deactivated here and only the instantiated copies are switched on.
		_exampleOrderItemYes = transform.Find("OrderInfo/OrderPanel/OrderItemYes").gameObject;
		_exampleOrderItemYes.SetActive(false);
		_exampleOrderItemNo = transform.Find("OrderInfo/OrderPanel/OrderItemNo").gameObject;
		_exampleOrderItemNo.SetActive(false);
		_exampleSuperOrderHeroYes = transform.Find("OrderInfo/SuperOrderPanel/SuperOrderHeroYes").gameObject;
		_exampleSuperOrderHeroYes.SetActive(false);
		_exampleSuperOrderHeroNo = transform.Find("OrderInfo/SuperOrderPanel/SuperOrderHeroNo").gameObject;
		_exampleSuperOrderHeroNo.SetActive(false);
		_exampleSuperOrderItemYes = transform.Find("OrderInfo/SuperOrderPanel/SuperOrderItemYes").gameObject;
		_exampleSuperOrderItemYes.SetActive(false);
		_exampleSuperOrderItemNo = transform.Find("OrderInfo/SuperOrderPanel/SuperOrderItemNo").gameObject;
		_exampleSuperOrderItemNo.SetActive(false);
		_orderExp = transform.Find("OrderInfo/Reward/Exp").gameObject;
		_orderMoney = transform.Find("OrderInfo/Reward/Gold").gameObject;
		_orderSuperItem = transform.Find("OrderInfo/Reward/SuperItem").gameObject;
		// The special reward icon gets a fixed localized hint and no item, since this Init call
		// passes null for the item.
		_orderSuperItem.transform.Find("GoldCounter").GetComponent<ItemWithHint>().Init(null, LanguageManager.Instance.GetTextValue("orders_center_reward_special_hint"), _orderSuperItem.transform.Find("GoldCounter").GetComponent<RectTransform>());
		_orderCancelButton = transform.Find("OrderInfo/CancelButton").gameObject;
		_orderItemsContainer = transform.Find("OrderInfo/OrderPanel").gameObject;
		_orderSuperItemsContainer = transform.Find("OrderInfo/SuperOrderPanel").gameObject;
		_orderCancelContainer = transform.Find("OrderInfo/CanceledOrder").gameObject;
		_costCaption = transform.Find("OrderInfo/RewardCaption").gameObject;
		_rewardCaption = transform.Find("OrderInfo/Reward/RewardCaption").gameObject;
		// The send button exists in two states, each with its own progress bar: the inactive one
		// counts down a cancellation, the active one counts down the pause after an order has been
		// sent.
		_sendButtonInactive = transform.Find("ButtonInactive").gameObject;
		_sendButtonInactiveProgress = transform.Find("ButtonInactive/ExpProgress").gameObject;
		_sendButtonInactiveProgressFiller = transform.Find("ButtonInactive/ExpProgress/Filler").gameObject;
		_sendButtonInactiveProgressLabel = transform.Find("ButtonInactive/ExpProgress/Label").gameObject;
		_sendButtonActive = transform.Find("ButtonActive").gameObject;
		_sendButtonActiveProgress = transform.Find("ButtonActive/ExpProgress").gameObject;
		_sendButtonActiveProgressFiller = transform.Find("ButtonActive/ExpProgress/Filler").gameObject;
		_sendButtonActiveProgressLabel = transform.Find("ButtonActive/ExpProgress/Label").gameObject;
		_heroProgress = transform.Find("OrderInfo/HeroPresentProgress").gameObject;
		// Avatars, message circles, bubbles, captions and texts come in three sets, for normal,
		// special and super orders, and RedrawOrderInfo picks which of them to show by comparing
		// the order pattern.
		_heroAvatar = transform.Find("Map/MapMask/HeroAvatar").gameObject;
		_specialHeroAvatar = transform.Find("Map/MapMask/SpecialorderHeroAvatar").gameObject;
		_superHeroAvatar = transform.Find("Map/MapMask/SuperorderHeroAvatar").gameObject;
		_messageCircles = transform.Find("Map/MapMask/MessageCircles").gameObject;
		_specialMessageCircles = transform.Find("Map/MapMask/SpecialorderMessageCircles").gameObject;
		_superMessageCircles = transform.Find("Map/MapMask/SuperorderMessageCircles").gameObject;
		_heroPlace = transform.Find("Map/MapMask/HeroAvatar/HeroMask/HeroLeft").gameObject;
		_specialHeroPlace = transform.Find("Map/MapMask/SpecialorderHeroAvatar/HeroMask/HeroLeft").gameObject;
		_superHeroPlace = transform.Find("Map/MapMask/SuperorderHeroAvatar/HeroMask/HeroLeft").gameObject;
		_lockedHero = transform.Find("Map/MapMask/HeroAvatar/HeroMask/LockedHero").gameObject;
		_specialLockedHero = transform.Find("Map/MapMask/SpecialorderHeroAvatar/HeroMask/LockedHero").gameObject;
		_superLockedHero = transform.Find("Map/MapMask/SuperorderHeroAvatar/HeroMask/LockedHero").gameObject;
		_textBubble = transform.Find("Map/MapMask/HeroTextBubble").gameObject;
		_specialTextBubble = transform.Find("Map/MapMask/SpecialorderHeroTextBubble").gameObject;
		_superTextBubble = transform.Find("Map/MapMask/SuperorderHeroTextBubble").gameObject;
		_heroText = transform.Find("Map/MapMask/HeroTextBubble/MessageText").gameObject;
		_specialHeroText = transform.Find("Map/MapMask/SpecialorderHeroTextBubble/MessageText").gameObject;
		_superHeroText = transform.Find("Map/MapMask/SuperorderHeroTextBubble/MessageText").gameObject;
		_messageCaption = transform.Find("Map/MapMask/HeroTextBubble/MessageCaption").gameObject;
		_specialMessageCaption = transform.Find("Map/MapMask/SpecialorderHeroTextBubble/MessageCaption").gameObject;
		_superMessageCaption = transform.Find("Map/MapMask/SuperorderHeroTextBubble/MessageCaption").gameObject;
		_regionName = transform.Find("Map/MapMask/HeroTextBubble/MessageCaption/MapRegionName").gameObject;
		_specialRegionName = transform.Find("Map/MapMask/SpecialorderHeroTextBubble/MessageCaption/MapRegionName").gameObject;
		_superRegionName = transform.Find("Map/MapMask/SuperorderHeroTextBubble/MessageCaption/MapRegionName").gameObject;
		_cityName = transform.Find("Map/MapMask/HeroTextBubble/MessageCaption/CityName").gameObject;
		_specialCityName = transform.Find("Map/MapMask/SpecialorderHeroTextBubble/MessageCaption/CityName").gameObject;
		_superCityName = transform.Find("Map/MapMask/SuperorderHeroTextBubble/MessageCaption/CityName").gameObject;
		_cancelOrderText = transform.Find("Map/MapMask/HeroTextBubble/CancelOrderMessage").gameObject;
		_specialCancelOrderText = transform.Find("Map/MapMask/SpecialorderHeroTextBubble/CancelOrderMessage").gameObject;
		_superCancelOrderText = transform.Find("Map/MapMask/SuperorderHeroTextBubble/CancelOrderMessage").gameObject;
		_cancelSpeedUpButton = transform.Find("OrderInfo/CanceledOrder/GreenButton").gameObject;
		_cancelSpeedUpAdButton = transform.Find("OrderInfo/CanceledOrder/GreenButtonAd").gameObject;
		// The Map TabSwitcher highlights pins by order id, because DrawPin stores each order id in
		// the pin's customTabId.
		_tabSwitcher = transform.Find("Map").GetComponent<TabSwitcher>();
	}

	/// <summary>
	/// Per-frame update call
	/// </summary>
	void Update()
	{
		// Hide tooltips when user click on hero avatar.
		if (GameManager.instance.GUI.TutorialPopup.activeSelf && GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_27"))
		{
			// While the tutorial popup is open after Tutorial_27 is completed, it is hidden unless
			// the currently selected UI object sits under an instance of the super pin template;
			// Instantiate names clones with a "(Clone)" suffix, which is what the name check
			// matches.
			if (EventSystem.current.currentSelectedGameObject == null ||
				(EventSystem.current.currentSelectedGameObject != null &&
				!Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "PinNewHero(Clone)", true)))
			{
				GameManager.instance.GUI.HideTutorialPopup();
			}
		}

		// Update wait timer of new orders.
		if (_sendButtonActiveProgress.activeSelf)
		{
			// This countdown runs only while the active button's progress bar is shown; once the
			// current time reaches the stored availability time the bar is hidden, which also
			// stops SendCurrentOrder from ignoring clicks.
			long _current = Helpers.GetCurrentTimeInMilliseconds();
			if (_current < _nextOrderAvailabilityTime)
			{
				long remaining = _nextOrderAvailabilityTime - _current;
				_sendButtonActiveProgressFiller.GetComponent<Image>().fillAmount = remaining / 13000.0f;
				// Worked example: with 4500 ms remaining the fill is 4500 / 13000, about 0.35, and
				// the label is 4500 / 1000 = 4 (integer division on long) plus 1, so "5".
				_sendButtonActiveProgressLabel.GetComponent<Text>().text = (Mathf.CeilToInt(remaining / 1000) + 1).ToString();
			}
			else
			{
				_sendButtonActiveProgress.SetActive(false);
			}
		}

		// Cancel countdown for the selected order; it indexes the orders dictionary with
		// _currentlySelectedOrder, so that id has to exist whenever the inactive button and its
		// progress bar are both visible.
		if (_sendButtonInactive.activeSelf && _sendButtonInactiveProgress.activeSelf)
		{
			long _current = Helpers.GetCurrentTimeInMilliseconds();
			// The cancel times are stored in seconds and multiplied by 1000 to compare with the
			// millisecond clock.
			if (_current < GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time * 1000)
			{
				long remaining = GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time * 1000 - _current;
				// The fill is the remaining share of the whole cancel period: start 1000 s, finish
				// 4600 s and now 2800 s give 1800000 / 3600000 = 0.5.
				_sendButtonInactiveProgressFiller.GetComponent<Image>().fillAmount = (float)remaining / (float)(GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time * 1000 - GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].cancel_start_time * 1000);
				_sendButtonInactiveProgressLabel.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(Mathf.CeilToInt(remaining / 1000) + 1);
			}
		}

		// Update cancel times.
		GameManager.instance.gameState.CheckCanceledOrders(() => 
		{
			RedrawUnavailablePins();
			if (!GameManager.instance.gameState.ordersHolder.dict.ContainsKey(_currentlySelectedOrder))
			{
				SelectOrder(GameManager.instance.gameState.ordersHolder.list[0].id);
			}
		});
	}

	/// <summary>
	/// General window initialization.
	/// </summary>
	/// <param name="payload">Parameters.</param>
	/// <param name="callback">Callback.</param>
	public override void Init(object payload, Action callback)
	{
		// Base initialization comes first, before the payload is read.
		base.Init(payload, callback);

		// An integer payload of zero or more preselects that order; any other payload keeps the id
		// left over from the last time the window was open.
		if (payload != null && payload is int && (int)payload >= 0)
		{
			_currentlySelectedOrder = (int)payload;
		}

		SoundPlayer.instance.PlayOrderHouse();
		// Regions are redrawn before pins, and pins before the selection, because SelectOrder
		// highlights an order's tab through the pins that RedrawPins creates.
		RedrawMapRegions();
		RedrawPins();
		// The preselected id is used only if the order still exists; otherwise the first order of
		// the list is chosen, so the list must not be empty here.
		SelectOrder(GameManager.instance.gameState.ordersHolder.dict.ContainsKey(_currentlySelectedOrder) ? _currentlySelectedOrder : GameManager.instance.gameState.ordersHolder.list[0].id);
	}

	/// <summary>
	/// Redraws the map regions in the colors 'clickable' and 'not'.
	/// </summary>
	public void RedrawMapRegions()
	{
		// The list holds zero-based indexes of unlocked regions, while the map objects are named
		// MapRegion1 to MapRegion7, hence the i + 1 below.
		List<int> regions = OrdersGenerator.GetUnlockedRegions(true);
		// When the unlocked count matches the count stored by the last full pass, nothing is
		// redrawn; for example, 3 unlocked regions after a pass that counted 3 return here at
		// once.
		if (_regionsInited == regions.Count)
		{
			return;
		}
		_regionsInited = 0;
		// The count is rebuilt from zero on each full pass over the seven map regions.
		for (int i = 0; i < 7; i++)
		{
			// Pending triggers are reset first so that a trigger queued earlier cannot fire after
			// the new state is set.
			Button regionButton = transform.Find("Map/MapMask/MapRegion" + (i + 1)).GetComponent<Button>();
			regionButton.animator.ResetTrigger("Normal");
			regionButton.animator.ResetTrigger("Highlighted");
			regionButton.animator.ResetTrigger("Pressed");
			regionButton.animator.ResetTrigger("Disabled");
			if (regions.Contains(i))
			{
				// All four transition triggers get the same name so an unlocked region keeps the
				// same look whether it is hovered, pressed or disabled.
				regionButton.animationTriggers.normalTrigger = "Normal";
				regionButton.animationTriggers.highlightedTrigger = "Normal";
				regionButton.animationTriggers.pressedTrigger = "Normal";
				regionButton.animationTriggers.disabledTrigger = "Normal";
				regionButton.animator.SetTrigger("Normal");
				// The short cross-fade moves the animator into the state at once instead of
				// waiting for the trigger to be consumed.
				regionButton.animator.CrossFade("Normal", 0.01f);
				_regionsInited++;
			}
			else
			{
				// Locked regions map every interaction state to "Disabled" and are not counted.
				regionButton.animationTriggers.normalTrigger = "Disabled";
				regionButton.animationTriggers.highlightedTrigger = "Disabled";
				regionButton.animationTriggers.pressedTrigger = "Disabled";
				regionButton.animationTriggers.disabledTrigger = "Disabled";
				regionButton.animator.SetTrigger("Disabled");
				regionButton.animator.CrossFade("Disabled", 0.01f);
			}
		}
	}

	/// <summary>
	/// Recheck pins, if one unavalaible - recretes.
	/// </summary>
	public void RedrawUnavailablePins()
	{
		// Check old pins.
		foreach (int key in _pins.Keys)
		{
			// Only one stale pin is removed per call; the break leaves the loop right after the
			// dictionary is changed, so the enumeration never continues over a modified
			// collection.
			if (!GameManager.instance.gameState.ordersHolder.dict.ContainsKey(key))
			{
				GameObject.Destroy(_pins[key]);
				_pins.Remove(key);
				break;
			}
		}

		// Add new.
		bool needChooseAnotherOrder = !_pins.ContainsKey(_currentlySelectedOrder);
		// Stays -1 when no new pin is drawn in this call.
		int newSelectedPin = -1;

		foreach (int key in GameManager.instance.gameState.ordersHolder.dict.Keys)
		{
			// Only orders whose finish is not -1 get pins; at most one missing pin is drawn per
			// call, and its id becomes the candidate for selection.
			if (!_pins.ContainsKey(key) && GameManager.instance.gameState.ordersHolder.dict[key].finish != -1)
			{
				DrawPin(key, GameManager.instance.gameState.ordersHolder.dict[key]);
				newSelectedPin = key;
				break;
			}
		}

		// Whether the selected order had a pin was checked before the new pin was added; if it had
		// none, the newly drawn order is selected, which needs a pin to have been drawn here,
		// since SelectOrder looks the id up in the orders dictionary.
		if (needChooseAnotherOrder)
		{
			SelectOrder(newSelectedPin);
		}
	}

	/// <summary>
	/// Clears all pin positions on regions and draws pins for all unavaliable orders.
	/// </summary>
	public void RedrawPins()
	{
		// The pin dictionary and the slot contents are cleared before all pins are drawn again, so
		// DrawPin's Add never meets an existing key.
		ClearPinPositions();
		foreach (int orderId in GameManager.instance.gameState.ordersHolder.dict.Keys)
		{
			// Orders with finish equal to -1 get no pin.
			if (GameManager.instance.gameState.ordersHolder.dict[orderId].finish != -1)
			{
				DrawPin(orderId, GameManager.instance.gameState.ordersHolder.dict[orderId]);
			}
		}
	}

	/// <summary>
	/// Draw pin for specific order.
	/// </summary>
	/// <param name="orderId">Order id.</param>
	/// <param name="order">Order info.</param>
	public void DrawPin(int orderId, UserOrder order)
	{
		GameObject pin;

		// Create pin.
		if (order.cancel_finish_time > 0)
		{
			// The pin template is chosen in order: a cancel finish time above zero wins, then
			// super orders, then the rest, split by whether the player holds every cost item.
			pin = Instantiate(_exampleCanceledPin);
		}
		else if (order.pattern == UserOrder.PATTERN_SUPER)
		{
			SpecialOrderConfiguration _config = GameConfiguration.specialOrderConfiguration.dict[order.start_order_id];
			int _reputation = GameManager.instance.gameState.getItemCount(HeroConfiguration.HeroIdToHeroReputation(_config.restriction_hero_id));
			// Hero level is one plus the whole hundreds of reputation, so 250 reputation gives
			// level 3; the super pin shows as ready only when the cost is covered and this level
			// reaches the configured restriction level.
			int _level = Mathf.FloorToInt(_reputation / 100.0f) + 1;

			if (GameManager.instance.gameState.HasItems<UserOrderCost>(order.cost) && _level >= _config.restriction_hero_level)
			{
				pin = Instantiate(_exampleSuperReadyPin);
			}
			else
			{
				pin = Instantiate(_exampleSuperNormalPin);
			}
		}
		else if (GameManager.instance.gameState.HasItems<UserOrderCost>(order.cost))
		{
			pin = Instantiate(_exampleReadyPin);
		}
		else
		{
			pin = Instantiate(_exampleNormalPin);
		}

		// Config pin.
		pin.GetComponent<TabSwitcher>().customTabId = orderId;
		pin.SetActive(true);
		// The order's region and pin values index into the regions list and its slots; SetParent
		// with false keeps the template's local position, rotation and scale under the slot.
		pin.transform.SetParent(regions[order.region].pins[order.pin].pinObject.transform, false);

		if (order.cancel_finish_time == 0)
		{
			// Canceled pins (cancel_finish_time not zero) keep the template's image; all others
			// show the hero icon derived from the order's result items.
			pin.transform.Find("Hero").GetComponent<Image>().sprite = GameManager.instance.GetImage("tab_her_" + Helpers.GetHeroId(order.result) + "_i");

			if (order.pattern != UserOrder.PATTERN_SPECIAL && order.pattern != UserOrder.PATTERN_SUPER)
			{
				// The "Super" badge stays visible only for special and super patterns.
				pin.transform.Find("Super").gameObject.SetActive(false);
			}
		}

		// The handler captures this order's id, and clicking the pin that is already selected does
		// nothing.
		pin.GetComponent<Button>().onClick.AddListener(
			() =>
			{
				if (_currentlySelectedOrder != orderId)
				{
					SelectOrder(orderId);
				}
			}
		);
		// Save pin.
		_pins.Add(orderId, pin);
	}

	/// <summary>
	/// Selects the order.
	/// </summary>
	/// <param name="orderId">Order identifier.</param>
	public void SelectOrder(int orderId)
	{
		// The tab switcher and the info panel are updated before the region highlight and the
		// stored ids change, so RedrawOrderInfo works on the id passed in, not on the stored
		// selection.
		_tabSwitcher.SelectTab(orderId);
		RedrawOrderInfo(orderId);

		// Throws if orderId is not in the orders dictionary, for example when it is -1.
		UserOrder _order = GameManager.instance.gameState.ordersHolder.dict[orderId];
		if (_currentlySelectedRegion != _order.region)
		{
			// Switch region on map.
			// Set previous region to normal state.
			if (_currentlySelectedRegion != -1)
			{
				// The previous region button goes back to "Normal" for every interaction state.
				Button _oldRegionButton = regions[_currentlySelectedRegion].regionObject.GetComponent<Button>();
				_oldRegionButton.animator.ResetTrigger("Normal");
				_oldRegionButton.animator.ResetTrigger("Highlighted");
				_oldRegionButton.animator.ResetTrigger("Pressed");
				_oldRegionButton.animator.ResetTrigger("Disabled");
				_oldRegionButton.animationTriggers.normalTrigger = "Normal";
				_oldRegionButton.animationTriggers.highlightedTrigger = "Normal";
				_oldRegionButton.animationTriggers.pressedTrigger = "Normal";
				_oldRegionButton.animationTriggers.disabledTrigger = "Normal";
				_oldRegionButton.animator.SetTrigger("Normal");
				_oldRegionButton.animator.CrossFade("Normal", 0.1f);
			}

			// Select new region on map.
			Button _regionButton = regions[_order.region].regionObject.GetComponent<Button>();
			_regionButton.animator.ResetTrigger("Normal");
			_regionButton.animator.ResetTrigger("Highlighted");
			_regionButton.animator.ResetTrigger("Pressed");
			_regionButton.animator.ResetTrigger("Disabled");
			// Every trigger of the new region maps to "Pressed", so it stays highlighted even when
			// it is hovered or released.
			_regionButton.animationTriggers.normalTrigger = "Pressed";
			_regionButton.animationTriggers.highlightedTrigger = "Pressed";
			_regionButton.animationTriggers.pressedTrigger = "Pressed";
			_regionButton.animationTriggers.disabledTrigger = "Pressed";
			_regionButton.animator.SetTrigger("Pressed");
			_regionButton.animator.CrossFade("Pressed", 0.1f);
		}
		// Save selected order.
		_currentlySelectedOrder = orderId;
		// The region id is stored so that the next call knows which button to reset.
		_currentlySelectedRegion = _order.region;

		// Runs last, once both stored ids hold the new order and region.
		GameManager.instance.TutorialEngine.Process();
	}

	/// <summary>
	/// Selects the region.
	/// </summary>
	/// <param name="regionId">Region identifier.</param>
	public void SelectRegion(int regionId)
	{
		// Region ids coming from the map are compared as regionId - 1 against the zero-based order
		// region, and only orders with pins (finish not -1) count.
		List<UserOrder> ordersInRegion = GameManager.instance.gameState.ordersHolder.list.Where((UserOrder userOrder) => userOrder.region == regionId - 1 && userOrder.finish != -1).ToList();
		if (ordersInRegion.Count > 1)
		{
			// With several orders in the region, orders whose cost the player already covers are
			// preferred.
			List<UserOrder> availableOrders = ordersInRegion.Where((UserOrder userOrder) => GameManager.instance.gameState.HasItems<UserOrderCost>(userOrder.cost)).ToList();
			int nextOrder = -1;
			if (availableOrders.Count > 1)
			{
				// With two or more covered orders, a random one is drawn repeatedly until it
				// differs from the current selection.
				while (nextOrder == -1 || nextOrder == _currentlySelectedOrder)
				{
					nextOrder = availableOrders[UnityEngine.Random.Range(0, availableOrders.Count)].id;
				}
			}
			else if (availableOrders.Count > 0 && _currentlySelectedOrder != availableOrders[0].id)
			{
				// A single covered order is taken only if it is not already selected.
				nextOrder = availableOrders[0].id;
			}
			if (nextOrder == -1)
			{
				// Otherwise any order in the region is drawn at random and redrawn until it
				// differs from the current one; with orders 4 and 9 in the region and 4 selected,
				// the draw repeats until it yields 9.
				nextOrder = ordersInRegion[UnityEngine.Random.Range(0, ordersInRegion.Count)].id;
				while (nextOrder == _currentlySelectedOrder)
				{
					nextOrder = ordersInRegion[UnityEngine.Random.Range(0, ordersInRegion.Count)].id;
				}
			}

			if (_currentlySelectedOrder != nextOrder)
			{
				SelectOrder(nextOrder);
			}
		}
		else if (ordersInRegion.Count > 0)
		{
			// A region with exactly one order selects it unless it is already selected.
			if (_currentlySelectedOrder != ordersInRegion[0].id)
			{
				SelectOrder(ordersInRegion[0].id);
			}
		}
		else
		{
			// An empty region shows its configured hint text near the map region, and only when
			// the region is not in the unlocked list.
			List<int> unlockedRegions = OrdersGenerator.GetUnlockedRegions(true);
			if (!unlockedRegions.Contains(regionId))
			{
				GameManager.instance.GUI.ShowAnimTextMessage(transform.Find("Map/MapMask/MapRegion" + regionId).position, GameConfiguration.GetTranslation(GameConfiguration.regionsConfiguration.dict[regionId].hint));
			}
		}
	}

	/// <summary>
	/// Redraws the order information.
	/// </summary>
	/// <param name="orderId">Order identifier.</param>
	public void RedrawOrderInfo(int orderId)
	{
		// Whole seconds, the unit of the cancel times used below.
		int _currentTime = Helpers.GetCurrentTime();

		// Both item containers are cleaned through the helper before this call instantiates a new
		// set of item icons into one of them.
		Helpers.RemoveAllInactiveChildren(_orderItemsContainer);
		Helpers.RemoveAllInactiveChildren(_orderSuperItemsContainer);

		UserOrder _order = GameManager.instance.gameState.ordersHolder.dict[orderId];
		// If order canceled.
		if (_order.cancel_finish_time > 0)
		{
			// Canceled branch: the reward, cost and hero elements are hidden, the cancel panel and
			// the normal text bubble with its cancel message are shown, and the send button
			// switches to its inactive state with the countdown bar that Update then drives.
			_regionName.SetActive(false);
			_cityName.SetActive(false);
			_orderExp.SetActive(false);
			_orderMoney.SetActive(false);
			_orderSuperItem.SetActive(false);
			_heroProgress.SetActive(false);
			_orderItemsContainer.SetActive(false);
			_orderSuperItemsContainer.SetActive(false);
			_orderCancelContainer.SetActive(true);
			_costCaption.SetActive(false);
			_rewardCaption.SetActive(false);
			_sendButtonInactive.SetActive(true);
			_sendButtonInactiveProgress.SetActive(true);
			_sendButtonActive.SetActive(false);
			_textBubble.SetActive(true);
			_specialTextBubble.SetActive(false);
			_superTextBubble.SetActive(false);
			_heroAvatar.SetActive(false);
			_specialHeroAvatar.SetActive(false);
			_superHeroAvatar.SetActive(false);
			_messageCircles.SetActive(false);
			_specialMessageCircles.SetActive(false);
			_superMessageCircles.SetActive(false);
			_heroText.SetActive(false);
			_specialHeroText.SetActive(false);
			_superHeroText.SetActive(false);
			_messageCaption.SetActive(false);
			_specialMessageCaption.SetActive(false);
			_superMessageCaption.SetActive(false);
			_cancelOrderText.SetActive(true);
			_specialCancelOrderText.SetActive(true);
			_superCancelOrderText.SetActive(true);
			_orderCancelButton.SetActive(true);
			// The cancel button stays visible but cannot be pressed for an order that is already
			// canceled.
			_orderCancelButton.GetComponent<Button>().interactable = false;

			// The diamond cost of speeding up is computed from the seconds left; the layouts are
			// rebuilt right away so the button fits the new text in this frame.
			_cancelSpeedUpButton.transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(_order.cancel_finish_time - _currentTime).ToString();
			LayoutRebuilder.ForceRebuildLayoutImmediate(_cancelSpeedUpButton.transform.Find("Count").transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_cancelSpeedUpButton.transform as RectTransform);

			// Configure cancel ad button.
			if (AdsHelpers.HasVideoToPlay())
			{
				_cancelSpeedUpAdButton.SetActive(true);
				// The ad reward is configured in seconds and shown in whole minutes: 900 becomes
				// 15, and the label reads "-15m".
				int _configValue = Mathf.FloorToInt(Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward")) / 60.0f);
				_cancelSpeedUpAdButton.transform.Find("Timer/Text").GetComponent<Text>().text = "-" + _configValue + "m";

				// Listeners are cleared first because this branch runs on every redraw of a
				// canceled order; without this, each redraw would add another handler to the same
				// button.
				_cancelSpeedUpAdButton.GetComponent<Button>().onClick.RemoveAllListeners();
				_cancelSpeedUpAdButton.GetComponent<Button>().onClick.AddListener(() =>
				{
						AdsHelpers.PlayVideo(() =>
						{
							// After the video, the captured order's cancel finish time is moved
							// earlier by the configured number of seconds.
							_order.cancel_finish_time -= Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward"));
							AdsHelpers.AfterReward();
							// Update is called directly so the countdown bar and label show the
							// shortened time without waiting for the next frame.
							Update();
						});
				});
			}
			else
			{
				_cancelSpeedUpAdButton.SetActive(false);
			}

			// Starting values for the countdown are set here so the bar is right before Update
			// first runs; with 1800 s left of a 3600 s period the fill is 0.5.
			_sendButtonInactive.transform.Find("ExpProgress/Label").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(_order.cancel_finish_time - _currentTime);
			_sendButtonInactive.transform.Find("ExpProgress/Filler").GetComponent<Image>().fillAmount = (float)(_order.cancel_finish_time - _currentTime) / (float)(_order.cancel_finish_time - _order.cancel_start_time);
		}
		else
		{
			// For orders that are not canceled, each of the three sets of bubble, caption and
			// avatar objects is shown only when its pattern matches the order, while all three
			// sets get the same region and city names.
			_textBubble.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
			_specialTextBubble.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
			_superTextBubble.SetActive(_order.pattern == UserOrder.PATTERN_SUPER);
			_regionName.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
			_specialRegionName.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
			_superRegionName.SetActive(_order.pattern == UserOrder.PATTERN_SUPER);
			_cityName.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
			_specialCityName.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
			_superCityName.SetActive(_order.pattern == UserOrder.PATTERN_SUPER);

			_regionName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[_order.region].regionName);
			_specialRegionName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[_order.region].regionName);
			_superRegionName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[_order.region].regionName);
			_cityName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[_order.region].pins[_order.pin].cityName);
			_specialCityName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[_order.region].pins[_order.pin].cityName);
			_superCityName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[_order.region].pins[_order.pin].cityName);

			_heroAvatar.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
			_specialHeroAvatar.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
			_superHeroAvatar.SetActive(_order.pattern == UserOrder.PATTERN_SUPER);
			_messageCircles.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
			_specialMessageCircles.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
			_superMessageCircles.SetActive(_order.pattern == UserOrder.PATTERN_SUPER);
			_messageCaption.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
			_specialMessageCaption.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
			_superMessageCaption.SetActive(_order.pattern == UserOrder.PATTERN_SUPER);

			_cancelOrderText.SetActive(false);
			_specialCancelOrderText.SetActive(false);
			_superCancelOrderText.SetActive(false);
			_orderExp.SetActive(true);
			_orderMoney.SetActive(true);
			// The special reward icon appears only for special orders.
			_orderSuperItem.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);

			// Experience and money counts are read from the order's result items; any other result
			// items are skipped here.
			for (int i = 0; i < _order.result.Count; i++)
			{
				if (_order.result[i].item_id == ItemConfiguration.ITEM_EXP)
				{
					int exp = _order.result[i].item_count;
					_orderExp.transform.Find("Text").GetComponent<Text>().text = exp.ToString();
				}
				else if (_order.result[i].item_id == ItemConfiguration.ITEM_MONEY)
				{
					int gold = _order.result[i].item_count;

					if (GameManager.instance.gameState.HasActiveSubscriptions())
					{
						// With an active subscription, the displayed gold is the increased amount
						// from the subscription configuration.
						gold = SubscriptionConfiguration.IncreaseRewardCount(gold);
					}

					_orderMoney.transform.Find("Text").GetComponent<Text>().text = gold.ToString();
				}
			}

			// Simple order.
			if (_order.pattern == UserOrder.PATTERN_NORMAL || _order.pattern == UserOrder.PATTERN_SPECIAL)
			{
				// Draw progress panel.
				UserOrderResult reputationResult = _order.result.Where((UserOrderResult item) => ItemConfiguration.IsHeroReputation(item.item_id)).ToList()[0];
				// The first result item that is a hero reputation decides the hero; the
				// ToList()[0] call throws if the order has none.
				int heroId = HeroConfiguration.HeroReputationToHeroId(reputationResult.item_id);
				int reputation = GameManager.instance.gameState.getItemCount(reputationResult.item_id);
				// Here level is the whole hundreds without the +1, so the bar shows the remainder
				// and the label adds one: 250 reputation gives a bar value of 50 and the label
				// "3".
				int level = Mathf.FloorToInt(reputation / 100.0f);

				int currentReputationValue = reputation - level * 100;
				_heroProgress.SetActive(true);
				_heroProgress.GetComponent<ProgressBarBehaviour>().SetCurrentValue(currentReputationValue);
				_heroProgress.transform.Find("Image/Text").GetComponent<Text>().text = (level + 1).ToString();

				_rewardCaption.SetActive(true);
				_orderItemsContainer.SetActive(true);
				_orderSuperItemsContainer.SetActive(false);
				_orderCancelContainer.SetActive(false);
				_costCaption.SetActive(true);
				_sendButtonInactive.SetActive(false);
				_sendButtonActive.SetActive(true);
				_orderCancelButton.SetActive(true);

				// Only normal orders with a start_order_id of 0 can be canceled.
				if (_order.pattern == UserOrder.PATTERN_NORMAL && _order.start_order_id == 0)
				{
					_orderCancelButton.GetComponent<Button>().interactable = true;
				}
				else
				{
					_orderCancelButton.GetComponent<Button>().interactable = false;
				}

				// Draw items on receive.
				for (int i = 0; i < _order.cost.Count; i++)
				{
					GameObject _currentItem;
					// Each cost item is cloned from the "yes" or the "no" template, depending on
					// whether the player holds at least the needed count.
					if (GameManager.instance.gameState.getItemCount(_order.cost[i].item_id) >= _order.cost[i].item_count)
					{
						_currentItem = Instantiate(_exampleOrderItemYes, _orderItemsContainer.transform);
					}
					else
					{
						_currentItem = Instantiate(_exampleOrderItemNo, _orderItemsContainer.transform);
					}
					_currentItem.SetActive(true);
					_currentItem.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_order.cost[i].item_id).IconName);
					_currentItem.transform.Find("ItemCounter/Need").GetComponent<Text>().text = _order.cost[i].item_count.ToString();
					_currentItem.transform.Find("ItemCounter/Have").GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(_order.cost[i].item_id).ToString();
					_currentItem.GetComponent<ItemWithHint>().Init(GameConfiguration.GetItem(_order.cost[i].item_id), _currentItem.GetComponent<RectTransform>());
					// The counter layouts are rebuilt from the inside out so their sizes are
					// correct in the same frame.
					LayoutRebuilder.ForceRebuildLayoutImmediate(_currentItem.transform.Find("ItemCounter/Need").transform as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_currentItem.transform.Find("ItemCounter/Have").transform as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_currentItem.transform.Find("ItemCounter").transform as RectTransform);
				}

				_lockedHero.SetActive(false);
				_specialLockedHero.SetActive(false);
				_superLockedHero.SetActive(false);
				_heroPlace.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
				_specialHeroPlace.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
				_superHeroPlace.SetActive(false);

				// The hero slots are cleaned before a new hero prefab is placed in the slot that
				// matches the pattern.
				Helpers.RemoveAllInactiveChildren(_heroPlace);
				Helpers.RemoveAllInactiveChildren(_specialHeroPlace);
				Helpers.RemoveAllInactiveChildren(_superHeroPlace);

				// The hero prefab is loaded from Resources by id, for example "Heroes/Hero3"; if
				// no such prefab exists, the cast yields null and Instantiate throws.
				GameObject _heroInstance = Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
				_heroInstance.transform.SetParent(_order.pattern == UserOrder.PATTERN_NORMAL ? _heroPlace.transform : _specialHeroPlace.transform, false);
				_heroInstance.SetActive(true);

				// Randomize hero text.
				string _heroContextMessage = null;
				// Text choice: special orders use their configured text, normal orders show a
				// tutorial hint until Tutorial_08 is completed, and after that a random phrase for
				// this hero or a generic one with hero_id 0.
				if (_order.pattern == UserOrder.PATTERN_SPECIAL)
				{
					_heroContextMessage = GameConfiguration.GetTranslation(GameConfiguration.specialOrderConfiguration.dict[_order.start_order_id].text);
				}
				else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_08"))
				{
					_heroContextMessage = LanguageManager.Instance.GetTextValue("tutorial9_hint2");
				}
				else
				{
					// The filtered phrase list must not be empty, since indexing an empty list
					// throws.
					List<HeroOrderTextConfiguration> phrases = GameConfiguration.heroOrderTextConfiguration.list.Where((HeroOrderTextConfiguration orderText) => orderText.hero_id == heroId || orderText.hero_id == 0).ToList();
					_heroContextMessage = GameConfiguration.GetTranslation(phrases[UnityEngine.Random.Range(0, phrases.Count)].text);
				}

				// The message is prefixed with the hero's translated name and a colon.
				if (_heroContextMessage != null)
				{
					_heroText.SetActive(_order.pattern == UserOrder.PATTERN_NORMAL);
					_specialHeroText.SetActive(_order.pattern == UserOrder.PATTERN_SPECIAL);
					_superHeroText.SetActive(false);
					_heroText.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[heroId].name) + ": " + _heroContextMessage;
					_specialHeroText.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[heroId].name) + ": " + _heroContextMessage;
					LayoutRebuilder.ForceRebuildLayoutImmediate(_heroText.transform as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_specialHeroText.transform as RectTransform);
				}
				else
				{
					_heroText.SetActive(false);
					_specialHeroText.SetActive(false);
					_superHeroText.SetActive(false);
				}

				// The send button is active either way; the progress bar is shown while the send
				// pause is still running, and Update hides it once the stored time is reached.
				if (_currentTime >= _nextOrderAvailabilityTime)
				{
					_sendButtonInactive.SetActive(false);
					_sendButtonActive.SetActive(true);
					_sendButtonActiveProgress.SetActive(false);
				}
				else
				{
					_sendButtonInactive.SetActive(false);
					_sendButtonActive.SetActive(true);
					_sendButtonActiveProgress.SetActive(true);
				}
			}
			else
			{
				_heroProgress.SetActive(false);
				_orderItemsContainer.SetActive(false);
				_orderSuperItemsContainer.SetActive(true);
				_orderCancelContainer.SetActive(false);
				_costCaption.SetActive(true);
				_rewardCaption.SetActive(true);

				// Config super order.
				SpecialOrderConfiguration _config = GameConfiguration.specialOrderConfiguration.dict[_order.start_order_id];
				int _reputation = GameManager.instance.gameState.getItemCount(HeroConfiguration.HeroIdToHeroReputation(_config.restriction_hero_id));
				// Same level rule as in DrawPin: one plus the whole hundreds of the restriction
				// hero's reputation.
				int _level = Mathf.FloorToInt(_reputation / 100.0f) + 1;
				// A super order can be sent only when its cost is covered and the level is
				// reached; otherwise the inactive button is shown without a countdown bar.
				if (GameManager.instance.gameState.HasItems<UserOrderCost>(_order.cost) && _level >= _config.restriction_hero_level)
				{
					if (_currentTime >= _nextOrderAvailabilityTime)
					{
						_sendButtonInactive.SetActive(false);
						_sendButtonActive.SetActive(true);
						_sendButtonActiveProgress.SetActive(false);
					}
					else
					{
						_sendButtonInactive.SetActive(false);
						_sendButtonActive.SetActive(true);
						_sendButtonActiveProgress.SetActive(true);
					}
				}
				else
				{
					_sendButtonActive.SetActive(false);
					_sendButtonInactive.SetActive(true);
					_sendButtonInactiveProgress.SetActive(false);
				}

				// Super orders cannot be canceled, so the cancel button is hidden and disabled.
				_orderCancelButton.SetActive(false);
				_orderCancelButton.GetComponent<Button>().interactable = false;
				_heroPlace.SetActive(false);
				_specialHeroPlace.SetActive(false);
				_superHeroPlace.SetActive(false);

				_heroText.SetActive(false);
				_specialHeroText.SetActive(false);
				_superHeroText.SetActive(true);
				// Super orders show a fixed localized line in the super bubble instead of a hero
				// phrase.
				_superHeroText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("orders_center_super");
				LayoutRebuilder.ForceRebuildLayoutImmediate(_heroText.transform as RectTransform);

				// Draw progress panel.
				UserOrderResult reputationResult = _order.result.Where((UserOrderResult item) => ItemConfiguration.IsHeroReputation(item.item_id)).ToList()[0];
				int heroId = HeroConfiguration.HeroReputationToHeroId(reputationResult.item_id);

				// Draw avatars.
				_lockedHero.SetActive(false);
				_specialLockedHero.SetActive(false);
				_superLockedHero.SetActive(true);
				// The locked avatar shows the new hero's image, named from the hero id, for
				// example "hero3_new".
				_superLockedHero.GetComponent<Image>().sprite = GameManager.instance.GetImage("hero" + heroId + "_new");

				// Show needed level.
				GameObject _currentHeroItem;
				// One entry shows the required hero level and uses the "yes" template when the
				// current level reaches it; its hint formats the player's current level into the
				// hero's hint text.
				if (_level >= _config.restriction_hero_level)
				{
					_currentHeroItem = Instantiate(_exampleSuperOrderHeroYes, _orderSuperItemsContainer.transform);
				}
				else
				{
					_currentHeroItem = Instantiate(_exampleSuperOrderHeroNo, _orderSuperItemsContainer.transform);
				}
				_currentHeroItem.SetActive(true);
				_currentHeroItem.GetComponent<ItemWithHint>().Init(null, String.Format(GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[_config.restriction_hero_id].hint), _level), _currentHeroItem.GetComponent<RectTransform>());
				_currentHeroItem.transform.Find("Level/Text").GetComponent<Text>().text = _config.restriction_hero_level.ToString();
				_currentHeroItem.transform.Find("GameObject/Image").GetComponent<Image>().sprite = GameManager.instance.GetImage("tab_her_" + _config.restriction_hero_id + "_i");

				// Show needed items.
				for (int i = 0; i < _order.cost.Count; i++)
				{
					GameObject _currentItem;
					// Cost items use the super templates with the same rule as normal orders:
					// "yes" when the player has at least the needed count.
					if (GameManager.instance.gameState.getItemCount(_order.cost[i].item_id) >= _order.cost[i].item_count)
					{
						_currentItem = Instantiate(_exampleSuperOrderItemYes, _orderSuperItemsContainer.transform);
					}
					else
					{
						_currentItem = Instantiate(_exampleSuperOrderItemNo, _orderSuperItemsContainer.transform);
					}
					_currentItem.SetActive(true);
					_currentItem.GetComponent<ItemWithHint>().Init(GameConfiguration.GetItem(_order.cost[i].item_id), _currentItem.GetComponent<RectTransform>());
					_currentItem.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_order.cost[i].item_id).IconName);
				}
			}
		}
	}

	/// <summary>
	/// Sends current order.
	/// </summary>
	public void SendCurrentOrder()
	{
		// While the send pause bar is visible, the call is ignored.
		if (_sendButtonActiveProgress.activeSelf)
		{
			// Order is limited by time. Cannot send yet.
			return;
		}

		// If truck with completed order is here.
		if (GameManager.instance.Truck.IsWaitingForUnLoading())
		{
			// The order id is copied now because the selection may change before the truck
			// finishes unloading and the callback runs.
			int _orderToSend = _currentlySelectedOrder;
			GameManager.instance.gameState.TryToBuy<UserOrderCost>(GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].cost, "Order", GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].pattern.ToString(), () =>
			{
					// On a successful purchase, the job is queued to run after the truck unloads,
					// the truck is clicked and the window closes.
					GameManager.instance.Truck.SetOnTruckUnload(() => { sendJob(_orderToSend); });
					GameManager.instance.Truck.OnClick(true);
					closeWindow(true);
			}, false, false);
		}
		else
		{
			// With no truck waiting to unload, the job is sent at once.
			sendJob(_currentlySelectedOrder);
		}
	}

	/// <summary>
	/// Send order to to truck
	/// </summary>
	/// <param name="orderId">Order id</param>
	private void sendJob(int orderId)
	{
		GameManager.instance.gameState.SendOrder(GameManager.instance.gameState.ordersHolder.dict[orderId], () =>
		{
			// Starts the send pause: the next order can go 13000 ms (ORDER_TRIP_TIME) after now,
			// and Update counts down against this value.
			_nextOrderAvailabilityTime = Helpers.GetCurrentTimeInMilliseconds() + ORDER_TRIP_TIME;
			GameManager.instance.Truck.SendAway(GameManager.instance.gameState.ordersHolder.dict[orderId]);

			if (GameManager.instance.gameState.ordersHolder.dict[orderId].pattern == UserOrder.PATTERN_SPECIAL || GameManager.instance.gameState.ordersHolder.dict[orderId].pattern == UserOrder.PATTERN_SUPER)
			{
				// Special and super orders play a dialog whose translated configuration text is
				// parsed as JSON.
				JSONObject _json = new JSONObject(GameConfiguration.GetTranslation(GameConfiguration.specialOrderConfiguration.dict[GameManager.instance.gameState.ordersHolder.dict[orderId].start_order_id].dialog));
				var _messages = new List<KeyValuePair<int, string>>();
				int _i = 0;
				// Entries keyed "0", "1", ... are read in order until the first missing key, and
				// each becomes a side and message pair.
				while (_json[_i.ToString()] != null)
				{
					// A side of 0 is passed on as -1; the same mapping applies to the left and
					// right values below.
					_messages.Add(new KeyValuePair<int, string>((int)_json[_i]["side"].n == 0 ? -1 : (int)_json[_i]["side"].n, _json[_i]["message"].str));
					_i++;
				}
				int heroId = GameConfiguration.specialOrderConfiguration.dict[GameManager.instance.gameState.ordersHolder.dict[orderId].start_order_id].hero_id;

				int _left = (int)_json["left"].n == 0 ? -1 : (int)_json["left"].n;
				int _right = (int)_json["right"].n == 0 ? -1 : (int)_json["right"].n;
				if (GameManager.instance.gameState.ordersHolder.dict[orderId].pattern == UserOrder.PATTERN_SUPER)
				{
					// For super orders, the HeroShare window opens with the configured hero id
					// once the dialog finishes.
					GameManager.instance.GUI.ShowDialogPanel(_left, _right, _messages, () =>
					{
						GameManager.instance.GUI.showWindow("HeroShare", heroId, () => {});
					});
				}
				else
				{
					GameManager.instance.GUI.ShowDialogPanel(_left, _right, _messages, () => {});
				}
			}

			// Candidates for the next selection are orders with pins whose cost the player can
			// cover.
			List<UserOrder> correctOtherOrders = GameManager.instance.gameState.ordersHolder.list.Where((UserOrder userOrder) => GameManager.instance.gameState.HasItems<UserOrderCost>(userOrder.cost) && userOrder.finish != -1).ToList();
			// && binds tighter than ||, so the fallback to the full order list happens when there
			// are no candidates or the only candidate is the order just sent.
			if (correctOtherOrders.Count == 0 || correctOtherOrders.Count == 1 && correctOtherOrders[0] == GameManager.instance.gameState.ordersHolder.dict[orderId])
			{
				correctOtherOrders = GameManager.instance.gameState.ordersHolder.list;
			}

			// Each other order with a pin is selected in turn, so the last match in list order
			// stays selected; the sent order is skipped.
			if (correctOtherOrders.Count > 1 || correctOtherOrders.Count == 1 && correctOtherOrders[0] != GameManager.instance.gameState.ordersHolder.dict[orderId])
			{
				foreach (UserOrder userOrder in correctOtherOrders)
				{
					if (userOrder.id != orderId && userOrder.finish != -1)
					{
						SelectOrder(userOrder.id);
					}
				}
			}

			// Counts the delivery toward the supplier achievement before the window closes.
			GameManager.instance.gameState.achievementCounter.IncrementAchievement((int)TrackableAchievements.SUPPLIER, 1);
			closeWindow(true);
		});
	}

	/// <summary>
	/// Cancels the current order.
	/// </summary>
	public void CancelCurrentOrder()
	{
		// After the game state cancels the order, its pin is destroyed and drawn again so DrawPin
		// picks the template from the order's new state, and reselecting refreshes the info panel.
		GameManager.instance.gameState.CancelOrder(GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder]);
		GameObject.Destroy(_pins[_currentlySelectedOrder]);
		_pins.Remove(_currentlySelectedOrder);
		DrawPin(_currentlySelectedOrder, GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder]);
		SelectOrder(_currentlySelectedOrder);
	}

	/// <summary>
	/// Instantly speed up current canceled order.
	/// </summary>
	public void SpeedUpCurrentCanceledOrder()
	{
		int _currentTime = Helpers.GetCurrentTime();
		UserOrder _order = GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder];
		// The speed-up costs diamonds, priced from the seconds left on the cancellation.
		GameManager.instance.gameState.TryToBuy<ItemWithCount>(new List<ItemWithCount>() {
			new ItemWithCount
			{
				item_id = ItemConfiguration.ITEM_DIAMONDS,
				item_count = Helpers.GetSpeedUpCost(_order.cancel_finish_time - _currentTime)
			}
		}, "SpeedUp", "Order", () =>
		{
			// On a successful purchase, the cancel finish time becomes the time read at the start
			// of this call, so no cancel time remains.
			GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time = _currentTime;
		}, true, false);
	}

	/// <summary>
	/// Clears the pin positions
	/// </summary>
	private void ClearPinPositions()
	{
		// The dictionary is cleared together with the slot contents, so stale ids cannot block
		// DrawPin's Add.
		_pins.Clear();
		for (int i = 0; i < regions.Count; i++)
		{
			for (int j = 0; j < regions[i].pins.Count; j++)
			{
				Helpers.RemoveAllInactiveChildren(regions[i].pins[j].pinObject);
			}
		}
	}

	/// <summary>
	/// Sets the next order availability time.
	/// </summary>
	/// <param name="time">Time.</param>
	public void SetNextOrderAvailabilityTime(long time)
	{
		// Sets the millisecond time that Update compares with the clock while the send pause bar
		// is visible.
		_nextOrderAvailabilityTime = time;
	}

	/// <summary>
	/// Gets the currenly selected order.
	/// </summary>
	/// <returns>The currenly selected order.</returns>
	public UserOrder GetCurrenlySelectedOrder()
	{
		// Returns null when nothing valid is selected, for example the initial -1 or an order that
		// has since left the dictionary.
		if (!GameManager.instance.gameState.ordersHolder.dict.ContainsKey(_currentlySelectedOrder))
		{
			return null;
		}
		return GameManager.instance.gameState.ordersHolder.dict[_currentlySelectedOrder];
	}
}
