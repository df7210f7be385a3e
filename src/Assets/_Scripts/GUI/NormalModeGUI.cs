/*
 * Shows the main-screen HUD: four resource counters (money, crystals, tickets, energy), the bottom
 * button bar and a badge for the running user action. Each counter keeps three values: the target
 * from game state, the value where the current animation began, and the value on screen. Gains are
 * queued through UpdateGUICounter or UpdateGUICountersToActual, and Update counts them up over
 * NUMBERS_ANIMATION_TIME; decrease events from EventManager shift all three values at once, so a
 * spend shows instantly. Start seeds the values from game state, and UpdateForLocation switches
 * the visible buttons between the map and dungeon layouts.
 */
using UnityEngine;
using UnityEngine.UI;

public class NormalModeGUI : MonoBehaviour
{
	[Header("BottomButtons")]
	public Button friendsButton;
	public Button editorButton;
	public Button eventButton;
	public Button boatButton;
	public Button truckButton;
	public Button diaryButton;
	public Button shopButton;
	public Button dungeonButton;
	public Button homeButtonSmall;
	public Button homeButton;
	public Button shopDungeonButton;

	[Header("Hide Elements")]
	public GameObject friend;
	public GameObject actions;
	public GameObject leftSidebar;

	[Header("Top Right Elements")]
	public GameObject moneyCounter;
	public GameObject crystalsCounter;
	public GameObject ticketsCounter;
	public GameObject energyCounter;

	[Header("Resource Labels")]
	public Text moneyLabel;
	public Text crystalsLabel;
	public Text ticketsLabel;
	public Text energyLabel;

	[Header("Left Bar Indicators")]
	public SuperHeroIndicator superHeroIndicator;
	public ElevatorIndicator elevatorIndicator;

	/// <summary>
	/// Awake finds this badge under "Actions/Cascade" and caches its time and profit texts from its
	/// children, so UpdateActionBadge needs no lookups.
	/// </summary>
	private GameObject _actionBadge;
	private Text _actionTime;
	private Text _actionProfit;
	/// <summary>
	/// Last remaining time drawn on the badge; the texts are rewritten only when this changes. It
	/// starts at 0.
	/// </summary>
	private int _previousActionTimeRemain;

	/// <summary>
	/// Seconds a gain takes to count up from the saved value to the target.
	/// </summary>
	private const float NUMBERS_ANIMATION_TIME = 0.8f;
	/// <summary>
	/// Each counter has the same set of fields: current is the game-state target, saved is where
	/// the running animation began, and displayed is what the label shows. All start at -1, so
	/// Update sees no gap before Start seeds them. The timer counts seconds since the animation
	/// began, and the flag records that the label layout was rebuilt once.
	/// </summary>
	private int _currentMoneyCount = -1;
	private int _savedMoneyCount = -1;
	private int _displayedMoneyCount = -1;
	private float _moneyTimer = 0;
	private bool _moneySizeRebuilded = false;

	private int _currentCrystalsCount = -1;
	private int _savedCrystalsCount = -1;
	private int _displayedCrystalsCount = -1;
	private float _crystalsTimer = 0;
	private bool _crystalSizeRebuilded = false;

	private int _currentTicketsCount = -1;
	private int _savedTicketsCount = -1;
	private int _displayedTicketsCount = -1;
	private float _ticketsTimer = 0;
	private bool _ticketSizeRebuilded = false;

	private int _currentEnergyCount = -1;
	private int _savedEnergyCount = -1;
	private int _displayedEnergyCount = -1;
	private float _energyTimer = 0;
	private bool _energySizeRebuilded = false;

	private void Awake()
	{
		_actionBadge = transform.Find("Actions/Cascade").gameObject;
		_actionTime = _actionBadge.transform.Find("Image/Text").GetComponent<Text>();
		_actionProfit = _actionBadge.transform.Find("TextProfitCount").GetComponent<Text>();
	}

	private void Start()
	{
		EventManager.StartListening("EventManager.ItemCountDecreased." + ItemConfiguration.ITEM_MONEY, OnMoneyDecreased);
		EventManager.StartListening("EventManager.ItemCountDecreased." + ItemConfiguration.ITEM_DIAMONDS, OnCrystalsDecreased);
		EventManager.StartListening("EventManager.ItemCountDecreased." + ItemConfiguration.ITEM_TICKET, OnTicketsDecreased);
		EventManager.StartListening("EventManager.ItemCountDecreased." + ItemConfiguration.ITEM_ENERGY, OnEnergyDecreased);

		// Seeds target, start and shown value from the game state, read for the friend's farm when
		// atFriendsFarm is set, so no animation plays on load.
		UpdateGUICounter(true, ItemConfiguration.ITEM_MONEY, 0);
		UpdateGUICounter(true, ItemConfiguration.ITEM_DIAMONDS, 0);
		UpdateGUICounter(true, ItemConfiguration.ITEM_TICKET, 0);
		UpdateGUICounter(true, ItemConfiguration.ITEM_ENERGY, 0);

		// Clears the flags so Update rebuilds each label's layout once the seeded text sits on an
		// active label.
		_moneySizeRebuilded = false;
		_crystalSizeRebuilded = false;
		_ticketSizeRebuilded = false;
		_energySizeRebuilded = false;
	}

	/// <summary>
	/// With initial true, the counter jumps straight to the game-state amount and itemCount is
	/// ignored. Otherwise itemCount is added to the target and a fresh animation starts from the
	/// value on screen. Ids other than the four resources change nothing.
	/// </summary>
	public void UpdateGUICounter(bool initial, int itemId, int itemCount = 0)
	{
		if (initial)
		{
			if (itemId == ItemConfiguration.ITEM_MONEY)
			{
				_currentMoneyCount = _savedMoneyCount = _displayedMoneyCount = GameManager.instance.gameState.getItemCount(itemId, GameManager.instance.atFriendsFarm);
				moneyLabel.text = _displayedMoneyCount.ToString();
			}
			else if (itemId == ItemConfiguration.ITEM_DIAMONDS)
			{
				_currentCrystalsCount = _savedCrystalsCount = _displayedCrystalsCount = GameManager.instance.gameState.getItemCount(itemId, GameManager.instance.atFriendsFarm);
				crystalsLabel.text = _displayedCrystalsCount.ToString();
			}
			else if (itemId == ItemConfiguration.ITEM_TICKET)
			{
				_currentTicketsCount = _savedTicketsCount = _displayedTicketsCount = GameManager.instance.gameState.getItemCount(itemId, GameManager.instance.atFriendsFarm);
				ticketsLabel.text = _displayedTicketsCount.ToString();
			}
			else if (itemId == ItemConfiguration.ITEM_ENERGY)
			{
				_currentEnergyCount = _savedEnergyCount = _displayedEnergyCount = GameManager.instance.gameState.getItemCount(itemId, GameManager.instance.atFriendsFarm);
				energyLabel.text = _displayedEnergyCount.ToString();
			}
		}
		else
		{
			if (itemId == ItemConfiguration.ITEM_MONEY)
			{
				// Restarting from the shown value keeps the count smooth when a new gain arrives
				// mid-animation. For example, with 150 shown on the way to 200, a gain of 50
				// animates 150 → 250 over a new 0.8 s.
				_savedMoneyCount = _displayedMoneyCount;
				_currentMoneyCount += itemCount;
				_moneyTimer = 0f;
			}
			else if (itemId == ItemConfiguration.ITEM_DIAMONDS)
			{
				_savedCrystalsCount = _displayedCrystalsCount;
				_currentCrystalsCount += itemCount;
				_crystalsTimer = 0f;
			}
			else if (itemId == ItemConfiguration.ITEM_TICKET)
			{
				_savedTicketsCount = _displayedTicketsCount;
				_currentTicketsCount += itemCount;
				_ticketsTimer = 0f;
			}
			else if (itemId == ItemConfiguration.ITEM_ENERGY)
			{
				_savedEnergyCount = _displayedEnergyCount;
				_currentEnergyCount += itemCount;
				_energyTimer = 0f;
			}
		}
	}

	/// <summary>
	/// Only gains are forwarded from here; when the game-state amount is equal or lower, the
	/// counter is left to the decrease events.
	/// </summary>
	public void UpdateGUICountersToActual()
	{
		int currentMoneyCount = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_MONEY, GameManager.instance.atFriendsFarm);

		if (currentMoneyCount > _currentMoneyCount)
		{
			UpdateGUICounter(false, ItemConfiguration.ITEM_MONEY, currentMoneyCount - _currentMoneyCount);
		}

		int currentCrystalsCount = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_DIAMONDS, GameManager.instance.atFriendsFarm);

		if (currentCrystalsCount > _currentCrystalsCount)
		{
			UpdateGUICounter(false, ItemConfiguration.ITEM_DIAMONDS, currentCrystalsCount - _currentCrystalsCount);
		}

		int currentTicketsCount = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_TICKET, GameManager.instance.atFriendsFarm);

		if (currentTicketsCount > _currentTicketsCount)
		{
			UpdateGUICounter(false, ItemConfiguration.ITEM_TICKET, currentTicketsCount - _currentTicketsCount);
		}

		int currentEnergyCount = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_ENERGY, GameManager.instance.atFriendsFarm);

		if (currentEnergyCount > _currentEnergyCount)
		{
			UpdateGUICounter(false, ItemConfiguration.ITEM_ENERGY, currentEnergyCount - _currentEnergyCount);
		}
	}

	private void Update()
	{
		// Runs only while the shown value is below the target. Mathf.Lerp clamps t to 1, so once
		// the timer reaches 0.8 s the shown value equals the target and the branch stops. For
		// example, with saved 100 and target 200, after 0.4 s t is 0.5 and the label shows 150.
		if (_displayedMoneyCount < _currentMoneyCount)
		{
			_moneyTimer += Time.deltaTime;

			float t = _moneyTimer / NUMBERS_ANIMATION_TIME;

			_displayedMoneyCount = Mathf.RoundToInt(Mathf.Lerp(_savedMoneyCount, _currentMoneyCount, t));

			moneyLabel.text = _displayedMoneyCount.ToString();
		}

		if (_displayedCrystalsCount < _currentCrystalsCount)
		{
			_crystalsTimer += Time.deltaTime;

			float t = _crystalsTimer / NUMBERS_ANIMATION_TIME;

			_displayedCrystalsCount = Mathf.RoundToInt(Mathf.Lerp(_savedCrystalsCount, _currentCrystalsCount, t));

			crystalsLabel.text = _displayedCrystalsCount.ToString();
		}

		if (_displayedTicketsCount < _currentTicketsCount)
		{
			_ticketsTimer += Time.deltaTime;

			float t = _ticketsTimer / NUMBERS_ANIMATION_TIME;

			_displayedTicketsCount = Mathf.RoundToInt(Mathf.Lerp(_savedTicketsCount, _currentTicketsCount, t));

			ticketsLabel.text = _displayedTicketsCount.ToString();
		}

		if (_displayedEnergyCount < _currentEnergyCount)
		{
			_energyTimer += Time.deltaTime;

			float t = _energyTimer / NUMBERS_ANIMATION_TIME;

			_displayedEnergyCount = Mathf.RoundToInt(Mathf.Lerp(_savedEnergyCount, _currentEnergyCount, t));

			energyLabel.text = _displayedEnergyCount.ToString();
		}

		// Forces one layout pass on the label and its parent the first frame the label is active,
		// so the counter box fits the text; later text changes do not trigger it again.
		if (!_moneySizeRebuilded && moneyLabel.gameObject.activeSelf)
		{
			_moneySizeRebuilded = true;
			LayoutRebuilder.ForceRebuildLayoutImmediate(moneyLabel.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(moneyLabel.transform.parent as RectTransform);
		}

		if (!_crystalSizeRebuilded && crystalsLabel.gameObject.activeSelf)
		{
			_crystalSizeRebuilded = true;
			LayoutRebuilder.ForceRebuildLayoutImmediate(crystalsLabel.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(crystalsLabel.transform.parent as RectTransform);
		}

		if (!_ticketSizeRebuilded && ticketsLabel.gameObject.activeSelf)
		{
			_ticketSizeRebuilded = true;
			LayoutRebuilder.ForceRebuildLayoutImmediate(ticketsLabel.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(ticketsLabel.transform.parent as RectTransform);
		}

		if (!_energySizeRebuilded && energyLabel.gameObject.activeSelf)
		{
			_energySizeRebuilded = true;
			LayoutRebuilder.ForceRebuildLayoutImmediate(energyLabel.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(energyLabel.transform.parent as RectTransform);
		}
	}

	/// <summary>
	/// Moves target, start and shown value down by the gap between the old target and the
	/// game-state amount, so the spend shows at once and any running count-up keeps its remaining
	/// distance. For example, with target 200, shown 150, saved 100 and game state now 180, the
	/// delta of 20 gives 180, 130 and 80. The other three handlers work the same way.
	/// </summary>
	private void OnMoneyDecreased()
	{
		int moneyDelta = _currentMoneyCount - GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_MONEY, GameManager.instance.atFriendsFarm);

		_currentMoneyCount -= moneyDelta;
		_displayedMoneyCount -= moneyDelta;
		_savedMoneyCount -= moneyDelta;

		moneyLabel.text = _displayedMoneyCount.ToString();
	}

	private void OnCrystalsDecreased()
	{
		int crystalsDelta = _currentCrystalsCount - GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_DIAMONDS, GameManager.instance.atFriendsFarm);

		_currentCrystalsCount -= crystalsDelta;
		_displayedCrystalsCount -= crystalsDelta;
		_savedCrystalsCount -= crystalsDelta;

		crystalsLabel.text = _displayedCrystalsCount.ToString();
	}

	private void OnTicketsDecreased()
	{
		int ticketsDelta = _currentTicketsCount - GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_TICKET, GameManager.instance.atFriendsFarm);

		_currentTicketsCount -= ticketsDelta;
		_displayedTicketsCount -= ticketsDelta;
		_savedTicketsCount -= ticketsDelta;

		ticketsLabel.text = _displayedTicketsCount.ToString();
	}

	private void OnEnergyDecreased()
	{
		int energyDelta = _currentEnergyCount - GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_ENERGY, GameManager.instance.atFriendsFarm);

		_currentEnergyCount -= energyDelta;
		_displayedEnergyCount -= energyDelta;
		_savedEnergyCount -= energyDelta;

		energyLabel.text = _displayedEnergyCount.ToString();
	}

	/// <summary>
	/// Only the dungeon and map locations change anything; any other value leaves the HUD as it is.
	/// </summary>
	public void UpdateForLocation(int location)
	{
		switch (location)
		{
			// In the dungeon layout most map buttons are hidden and the small home button is
			// rebound to GoToMainScene. Its listeners are cleared first, so repeat calls do not
			// stack handlers.
			case MainGUI.LOCATION_DUNGEON:
				friendsButton.gameObject.SetActive(true);
				editorButton.gameObject.SetActive(false);
				eventButton.gameObject.SetActive(false);
				boatButton.gameObject.SetActive(false);
				truckButton.gameObject.SetActive(false);
				diaryButton.gameObject.SetActive(false);
				shopButton.gameObject.SetActive(false);
				dungeonButton.gameObject.SetActive(false);
				homeButtonSmall.gameObject.SetActive(true);
				homeButtonSmall.onClick.RemoveAllListeners();
				homeButtonSmall.onClick.AddListener(GameManager.instance.GoToMainScene);
				// At a friend's farm the large home button shows; otherwise the dungeon shop
				// button shows but cannot be pressed.
				homeButton.gameObject.SetActive(GameManager.instance.atFriendsFarm);
				shopDungeonButton.gameObject.SetActive(!GameManager.instance.atFriendsFarm);
				shopDungeonButton.interactable = false;
				leftSidebar.SetActive(false);
				energyCounter.SetActive(true);
				ticketsCounter.SetActive(false);
				GameManager.instance.GUI.FriendsIndicator.gameObject.SetActive(false);
			break;
			case MainGUI.LOCATION_MAP:
				friendsButton.gameObject.SetActive(true);
				editorButton.gameObject.SetActive(true);
				eventButton.gameObject.SetActive(GameManager.instance.gameState.HasActiveEvent);
				boatButton.gameObject.SetActive(true);
				truckButton.gameObject.SetActive(true);
				diaryButton.gameObject.SetActive(true);
				shopButton.gameObject.SetActive(true);
				// The dungeon button appears only from user level 6.
				bool isDungeonEnabled = GameManager.instance.gameState.getUserLevel() >= 6;
				dungeonButton.gameObject.SetActive(isDungeonEnabled);
				// The dungeon indicator is visible only when atFriendsFarm is set.
				GameManager.instance.GUI.DungeonIndicator.gameObject.SetActive(GameManager.instance.atFriendsFarm);
				homeButtonSmall.gameObject.SetActive(false);
				homeButton.gameObject.SetActive(false);
				shopDungeonButton.gameObject.SetActive(false);
				leftSidebar.SetActive(true);
				energyCounter.SetActive(false);
				ticketsCounter.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Hides the badge when no user action is active. Otherwise it shows the remaining time as
	/// HH:MM:SS and the profit string of the action's item pack.
	/// </summary>
	public void UpdateActionBadge()
	{
		UserAction currentUserAction = GameManager.instance.gameState.GetActiveUserAction();
		_actionBadge.SetActive(currentUserAction != null);

		if (currentUserAction != null)
		{
			int serverTime = Helpers.GetCurrentTime();
			int actionTimeRemain = currentUserAction.finish_time - serverTime;
			// Skips the config lookup and the text writes when the remaining seconds match the
			// previous call.
			if (_previousActionTimeRemain != actionTimeRemain)
			{
				_previousActionTimeRemain = actionTimeRemain;

				ItemPackResultConfiguration itemPackResult = GameConfiguration.GetItemPackResultForAction(currentUserAction.action_id);

				_actionTime.text = Helpers.SecondsToHHMMSS(currentUserAction.finish_time - serverTime);
				_actionProfit.text = itemPackResult.ProfitString;
			}
		}
	}
}
