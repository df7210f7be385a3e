/*
 * Runs the game's user interface: pop-up windows, side panels, the experience bar, button badges
 * and the switch between normal, edit and start-map edit modes. Awake registers this object on
 * GameManager, creates every window named in AlwaysWindows from Resources and caches the panels by
 * name. Other windows load on their first showWindow call, and those named in DynamicWindows are
 * destroyed again in OnWindowClose. A window requested while another is open waits in a first-in,
 * first-out queue, and OnWindowClose shows the queued windows one at a time. UpdateIndicators
 * recomputes the badges from game state; it reruns on item-count and order events and after each
 * level-up, while setMode and ApplyBuilding drive the flow for placing buildings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ProgressBar;

/// <summary>
/// MonoBehaviour on the GUI root. Every window and comix it creates becomes a child of this
/// transform, which is why transform.Find by name can locate them.
/// </summary>
public class MainGUI : MonoBehaviour
{
    /// <summary>
    /// Live windows keyed by name. Awake fills it from AlwaysWindows and showWindow adds the rest
    /// on first use; names in DynamicWindows are removed again on close. The visibility checks scan
    /// only this dictionary, so an object created outside it never counts as an open window.
    /// </summary>
    private Dictionary<string, GameObject> Windows = new Dictionary<string, GameObject>();
    /// <summary>
    /// Static and shared by every MainGUI. Windows named here are destroyed and dropped from
    /// Windows when they close, so the next showWindow loads the prefab again from Resources.
    /// </summary>
    public static List<string> DynamicWindows = new List<string>(); //элементы, которые создаем динамически
    public static List<string> StaticWindows = new List<string>();
    /// <summary>
    /// Awake instantiates each of these from Resources/Windows/&lt;name&gt;. Dictionary.Add throws
    /// on a repeated name, so every entry must be unique. WINDOW_BUY is not listed, so it is
    /// created on its first showWindow.
    /// </summary>
    public static List<string> AlwaysWindows = new List<string>()
    {
        WINDOW_FINALIZE, WINDOW_SETTINGS, WINDOW_DOCK, WINDOW_ERROR, WINDOW_EXIT, WINDOW_CHEATS, WINDOW_ABOUT,
        WINDOW_ORDERS, WINDOW_EVENT, WINDOW_SHOP, WINDOW_DIARY, WINDOW_BANK, WINDOW_FLYING_CHEST, WINDOW_ADS_CHEST,
        WINDOW_FRIENDS, WINDOW_LOTTERY, WINDOW_MINE, WINDOW_SAVINGS, WINDOW_EVENT_FINISH, WINDOW_EVENT_INFO,
        WINDOW_RATE_ME, WINDOW_COLLECTION_PRIZE, WINDOW_COLLECTION_ITEM, WINDOW_NO_ENERGY, WINDOW_TUTOR_ANIM,
        WINDOW_DAILY, WINDOW_ACTION, WINDOW_HERO, WINDOW_LEVELUP, WINDOW_TEASER, WINDOW_TEASER_DUNGEON, WINDOW_STORAGE,
        WINDOW_ACHIEVEMENTS, WINDOW_DUNGEON_VISIT, WINDOW_FRIEND_VISIT, WINDOW_CANCEL_CRAFT, WINDOW_SPECIAL_OFFER_POPUP
    };

    public const int LOCATION_MAP = 1;
    public const int LOCATION_DUNGEON = 2;

    /// <summary>
    /// Mode ids stored in currentGameMode and accepted by setMode. Any other value passes setMode's
    /// guards but matches no case, so nothing changes.
    /// </summary>
    public const int MODE_NORMAL = 1;
    public const int MODE_EDIT = 2;
    public const int MODE_STARTMAP_EDIT = 3;
    /// <summary>
    /// Aliases that share the mode values: the edit alias equals MODE_EDIT and the craft alias
    /// equals MODE_STARTMAP_EDIT, so comparing against either name gives the same result.
    /// </summary>
    public const int GAME_MODE_EDIT = MODE_EDIT;
    public const int GAME_MODE_CRAFT = MODE_STARTMAP_EDIT;

    /// <summary>
    /// A third set of names for the same three mode values, read as GameMode.GAME, EDIT and MOVE.
    /// </summary>
    public static class GameMode
    {
        public const int GAME = MODE_NORMAL;
        public const int EDIT = MODE_EDIT;
        public const int MOVE = MODE_STARTMAP_EDIT;
    }

    //для панелей
    public const string BOTTOM_ITEMS_PANEL = "BottomItemsPanel";
    /// <summary>
    /// Keys into Panels. They must match the GameObject names in PanelsCollection, because Awake
    /// keys that dictionary by GameObject name.
    /// </summary>
    public const string CRAFT_PANEL = "Craft";

    /// <summary>
    /// Names given to the comix objects; the IsComix*Closed checks search for children with these
    /// names.
    /// </summary>
    public const string COMIX_0 = "Comix0";
    public const string COMIX_1 = "Comix1";
    public const string COMIX_2 = "Comix2";
    public const string COMIX_3 = "Comix3";

    /// <summary>
    /// Each window name serves as the prefab path under Resources/Windows, the GameObject name and
    /// the key in Windows.
    /// </summary>
    public const string WINDOW_DIARY = "Diary";
    public const string WINDOW_BANK = "Bank";
    public const string WINDOW_FLYING_CHEST = "BubbleChest";
    public const string WINDOW_ADS_CHEST = "VideoAD";
    public const string WINDOW_FRIENDS = "FriendPanel";
    public const string WINDOW_LOTTERY = "Lottery";
    public const string WINDOW_MINE = "Mine";
    public const string WINDOW_SAVINGS = "SavingsWindow";
    public const string WINDOW_EVENT_FINISH = "EventFinishWindow";
    public const string WINDOW_EVENT_INFO = "EventInfoWindow";
    public const string WINDOW_RATE_ME = "RateMe";
    public const string WINDOW_COLLECTION_PRIZE = "CollectionPrizeInfo";
    public const string WINDOW_COLLECTION_ITEM = "CollectionItemInfo";
    public const string WINDOW_NO_ENERGY = "NoEnergyWindow";
    public const string WINDOW_TUTOR_ANIM = "TutorAnimWindow";
    public const string WINDOW_DAILY = "DailyBonusWindow";
    public const string WINDOW_ACTION = "PopUp_action";
    public const string WINDOW_HERO = "HeroShare";
    public const string WINDOW_LEVELUP = "LevelUpWindow";
    public const string WINDOW_TEASER = "TeaserWindow";
    public const string WINDOW_TEASER_DUNGEON = "TeaserDungeon";
    public const string WINDOW_STORAGE = "StorageWindow";
    public const string WINDOW_ACHIEVEMENTS = "Achievements";
    public const string WINDOW_DUNGEON_VISIT = "DungeonVisit";
    public const string WINDOW_FRIEND_VISIT = "FriendVisitWindow";
    public const string WINDOW_SHOP = "ShopWindow";
    public const string WINDOW_FINALIZE = "FinalizeWindow";
    public const string WINDOW_SETTINGS = "SettingsWindow";
    public const string WINDOW_DOCK = "DockWindow";
    public const string WINDOW_ERROR = "ErrorWindow";
    public const string WINDOW_EXIT = "ExitWindow";
    public const string WINDOW_CHEATS = "CheatsWindow";
    public const string WINDOW_ABOUT = "AboutWindow";
    public const string WINDOW_ORDERS = "Orders";
    public const string WINDOW_EVENT = "EventWindow";
    public const string WINDOW_BUY = "BuyWindow";
    public const string WINDOW_CANCEL_CRAFT = "CancelCraftWindow";
    public const string WINDOW_SPECIAL_OFFER_POPUP = "PopUp_Pack";

    [Header("Modes objects")]
    public NormalModeGUI normalMode;

    public EditModeGUI editMode;
    public GameObject editStartMode;
    /// <summary>
    /// Within this class only setMode writes this value.
    /// </summary>
    [HideInInspector] public int currentGameMode = MODE_NORMAL;
    public GameObject backgroundOverlay;
    /// <summary>
    /// Filled in Awake from PanelsCollection and keyed by GameObject name.
    /// </summary>
    [HideInInspector] public Dictionary<string, GameObject> Panels = new Dictionary<string, GameObject>();

    /// <summary>
    /// setMode copies its fromShop argument here and normal mode clears it. ApplyBuilding reads it
    /// to decide whether placing a building charges its cost and offers to place another copy.
    /// </summary>
    [HideInInspector] public bool editFromShop = false;

    /// <summary>
    /// Windows waiting for the screen to clear, in request order. QueueWindow appends to the end
    /// and OnWindowClose takes from the front.
    /// </summary>
    private List<WindowsQueueElement> _windowsQueue = new List<WindowsQueueElement>();

    [Header("Game Objects")]
    public GameObject FlyingChest;

    public GameObject AdsChest;
    public GameObject FlyStorage;
    public GameObject TutorialArrow;
    public GameObject DialogPanel;
    public GameObject TutorialPopup;

    /// <summary>
    /// Nothing in this class assigns it. CloseCurrentWindow forwards a tap to it when it is set.
    /// </summary>
    [HideInInspector] public GameObject CurrentVisibleWindow;
    /// <summary>
    /// Registered into Panels in Awake; each GameObject name must be unique.
    /// </summary>
    public GameObject[] PanelsCollection;
    public GameObject timerIndicators;

    [Header("Indicators")]
    public ButtonIndicator FriendsIndicator;

    public ButtonIndicator BoatsIndicator;
    public ButtonIndicator OrdersIndicator;
    public ButtonIndicator DiaryIndicator;
    public ButtonIndicator ShopIndicator;
    public ButtonIndicator DungeonIndicator;
    public ButtonIndicator EventIndicator;    
    /// <summary>
    /// CanHidePanels hides panels only while this flag is set.
    /// </summary>
    [HideInInspector] public bool AnyPanelIsActiveOnTouchDown = false;
    [HideInInspector] public bool AnythingWasTouchedOnTouchDown; //since AnyPanelIsVisibleOnTouchDown doesn't work well on not static panels and building touch priority is escalated
    [HideInInspector] public bool AnyGUIElementIsDragged;
    [HideInInspector] public Draggable CurrentDraggable;
    /// <summary>
    /// Experience total the bar currently shows. UpdateExpBar seeds it from game state on the
    /// initial call and afterwards only adds the expCount passed in, without re-reading the stored
    /// count.
    /// </summary>
    [HideInInspector] public int CurrentExpBarValue;
    GameObject _expBar;
    /// <summary>
    /// Level-up work that UpdateExpBar stores when a gain crosses a level; onExpBarFillComplete
    /// runs it. A second level-up before it runs replaces it.
    /// </summary>
    Action _expBarCompleteCallback;

    GameObject _bottomGUI;
    GameObject _heroQuestIndicator;

    /// <summary>
    /// Starts as true but Awake sets it to false.
    /// </summary>
    [HideInInspector] public bool CheatsEnabled = true;

    [Header("Long tap")]
    public LongTapArrow longTapArrow;

    /// <summary>
    /// One-shot hook. OnWindowClose calls it when the last window closes with nothing queued, then
    /// clears it.
    /// </summary>
    [HideInInspector] public Action OnCloseAllWindows;
    /// <summary>
    /// Set at the end of Start, after the windows are toggled and the exp bar is set up, just
    /// before GameManager.CheckReady runs.
    /// </summary>
    [HideInInspector] public bool IsReady;
    /// <summary>
    /// Points at UpdateIndicators after Awake, so callers can request a badge refresh through a
    /// delegate.
    /// </summary>
    public Action UpdateIndicatorsAction;

    void Awake()
    {
        // Registered first, so the rest of the game can reach this GUI through GameManager from
        // this point on.
        GameManager.instance.GUI = this;

        foreach (string windowName in AlwaysWindows)
        {
            Debug.Log("WINDOW NAME " + windowName);
            // Each prefab is parented to this GUI and renamed to remove Unity's (Clone) suffix, so
            // transform.Find(name) and the Windows key refer to the same object.
            GameObject newWindow =
                Instantiate(Resources.Load<GameObject>("Windows/" + windowName), this.transform);
            newWindow.name = windowName;
            Windows.Add(windowName, newWindow);
        }

        for (int i = 0; i < PanelsCollection.Length; i++)
        {
            // Panels.Add throws if two panel objects share a name.
            Panels.Add(PanelsCollection[i].name, PanelsCollection[i]);
            // Switching on and then off makes Unity run each panel component's Awake and OnEnable
            // once, and leaves the panel hidden.
            PanelsCollection[i].SetActive(true);
            PanelsCollection[i].SetActive(false);
        }

        // Fixed paths under NormalModeGUI. Find returns null for a missing path, so reading
        // .gameObject throws here if the hierarchy changes.
        _expBar = transform.Find("NormalModeGUI/ExpProgress").gameObject;
        _bottomGUI = transform.Find("NormalModeGUI/BottomGUI").gameObject;
        _heroQuestIndicator = transform.Find("NormalModeGUI/LeftSidebar/QuestIndicator").gameObject;
        UpdateIndicatorsAction = UpdateIndicators;
        CheatsEnabled = false;
    }

    // Use this for initialization
    void Start()
    {
        // Switches every window created in Awake on and then off, so its components initialise and
        // all windows start hidden.
        foreach (KeyValuePair<string, GameObject> kvp in Windows)
        {
            kvp.Value.SetActive(true);
            kvp.Value.SetActive(false);
        }

        // The overlay starts off. showWindow turns it on for the first open window, and
        // OnWindowClose turns it off when none remain.
        backgroundOverlay.SetActive(false);

        // Connects the start-map editor buttons (shown in MODE_STARTMAP_EDIT) to game-state and
        // background actions; the Add button opens the shop window.
        GameObject startButton = Helpers.getChildByName(editStartMode, "SaveButton");
        startButton.GetComponent<Button>().onClick.AddListener(GameManager.instance.gameState.saveToStartBuildings);

        GameObject deleteButton = Helpers.getChildByName(editStartMode, "DeleteButton");
        deleteButton.GetComponent<Button>().onClick
            .AddListener(GameManager.instance.background.deleteCurrentBuilding);

        GameObject placeButton = Helpers.getChildByName(editStartMode, "PlaceButton");
        placeButton.GetComponent<Button>().onClick
            .AddListener(GameManager.instance.background.placeCurrentBuilding);

        GameObject rotateButton = Helpers.getChildByName(editStartMode, "RotateButton");
        rotateButton.GetComponent<Button>().onClick
            .AddListener(GameManager.instance.background.rotateCurrentBuilding);

        GameObject addButton = Helpers.getChildByName(editStartMode, "AddButton");
        addButton.GetComponent<Button>().onClick
            .AddListener(delegate { showWindow(WINDOW_SHOP); });
        // The initial call reads the total exp and sets the level label directly, with no level-up
        // sequence.
        UpdateExpBar(true);
        // Keeps the badges current whenever item counts or orders change.
        EventManager.StartListening("EventManager.ItemCountChanged", UpdateIndicators);
        EventManager.StartListening("EventManager.OrdersUpdated", UpdateIndicators);
        IsReady = true;
        GameManager.instance.CheckReady();
    }

    // Update is called once per frame
    void Update()
    {
        // Refreshes the action badge every frame, separately from UpdateIndicators.
        normalMode.UpdateActionBadge();
    }

    // Обновляем кнопки в GUI относительно того, где сейчас наша игра - у друга или у нас
    public void UpdateGUIButtons()
    {
        if (GameManager.instance.atFriendsFarm)
            SetGUIForFriend();
        else
            SetGUIForMe();
    }

    // Обработка нажатия кнопки "Домой"
    public void OnHomeButtonClick()
    {
        // Shows the friend-visit window in its back-home form, then switches the game state back
        // to the player's own save and clears any tutorial arrow and popup.
        GameManager.instance.GUI.showWindow(WINDOW_FRIEND_VISIT, FriendVisitWindow.BACK_HOME, null);
        GameManager.instance.changeUser(null, null, GameManager.instance.saveHolder.save, false);
        TutorialBase.RemoveArrow();
        GameManager.instance.GUI.HideTutorialPopup();
    }

    // Запускаем генерацию следующего действия в случае, если текущее действие было получено
    public void CheckActions()
    {
        // Looks only at the newest entry in actionsHolder. Nothing happens until its
        // new_finish_time has passed. An unclaimed action (get == 0) of type 4 is added again with
        // the same configuration. Any other unclaimed action is followed by the first pack, in
        // list order, whose action_type is at least as high, whose priority number is strictly
        // lower and which passes its restrictions. A claimed action, or an empty list, leads to
        // PickAnyStartingAction.
        int now = Helpers.GetCurrentTime();

        if (GameManager.instance.gameState.actionsHolder.list.Count > 0)
        {
            UserAction lastAction = GameManager.instance.gameState.actionsHolder.list.Last();
            // The dictionary lookup throws if the action's id is missing from the pack
            // configuration.
            ItemPackConfiguration lastActionConfig = GameConfiguration.itemPackConfiguration.dict[lastAction.action_id];

            if (now >= lastAction.new_finish_time)
            {
                if (lastAction.get == 0)
                {
                    if (lastActionConfig.action_type == 4) // Если попандер - всегда добавляем новый
                    {
                        GameManager.instance.gameState.AddAction(lastActionConfig);
                    }
                    else
                    {
                        // Example: the last action has type 2 and priority 5. A pack with type 3
                        // and priority 4 qualifies; a pack with type 1, or with priority 5, does
                        // not. If no pack qualifies, nothing is added and the expired action stays
                        // last.
                        foreach (ItemPackConfiguration itemPack in GameConfiguration.itemPackConfiguration.list)
                        {
                            if (
                                itemPack.action_type >= lastActionConfig.action_type &&
                                itemPack.priority < lastActionConfig.priority &&
                                GameConfiguration.CheckActionRestrictions(itemPack))
                            {
                                GameManager.instance.gameState.AddAction(itemPack);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    GameManager.instance.gameState.PickAnyStartingAction();
                }
            }
        }
        else
        {
            GameManager.instance.gameState.PickAnyStartingAction();
        }

        // The badge refreshes whichever branch ran, including when nothing was added.
        normalMode.UpdateActionBadge();
    }

    public void TruckButtonClick()
    {
        GameManager.instance.Truck.OnClick(false, string.Empty, 0);
    }

    public void UFOButtonClick()
    {
        // Forwards the tap to the first placed event building. GetBuildingsByType must return at
        // least one building, otherwise [0] throws; the elevator button below works the same way.
        GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_EVENT)[0]].
            ProcessTouch(false, string.Empty, 0);
    }

    public void ElevatorButtonClick()
    {
        GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_ELEVATOR)[0]].
                ProcessTouch(false, string.Empty, 0);
    }

    public void CheatClick()
    {
        Debug.Log("CHEAT NOT HERE ANIMORE");
    }

    /// <summary>
    /// Swaps the diary button from book to hero art and puts a new copy of
    /// Resources/Heroes/Hero&lt;heroId&gt; under HeroMask. The progress bar is set to the
    /// reputation within the current 100-point level.
    /// </summary>
    public void ShowDiaryHero(int heroId, int oldReputation)
    {
        normalMode.diaryButton.transform.Find("Diary_Button_Book").gameObject.SetActive(false);
        normalMode.diaryButton.transform.Find("Diary_Button_Hero").gameObject.SetActive(true);
        Helpers.RemoveAllInactiveChildren(normalMode.diaryButton.transform.Find("Diary_Button_Hero/HeroMask").gameObject);
        GameObject hero =
            Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
        hero.transform.SetParent(normalMode.diaryButton.transform.Find("Diary_Button_Hero/HeroMask"), false);
        hero.SetActive(true);

        // Example: oldReputation 250 gives heroLevel 2 and 50 points into that level; exactly 300
        // gives 0 points.
        int heroLevel = Mathf.FloorToInt(oldReputation / 100.0f);
        int currentHeroLevelReputation = oldReputation - (heroLevel * 100);
        normalMode.diaryButton.transform.Find("Diary_Button_Hero/HeroPresentProgress")
            .GetComponent<ProgressBarBehaviour>().SetCurrentValue(currentHeroLevelReputation);
    }

    /// <summary>
    /// Shows the hero's new reputation on the diary button, plays the hearts animation and starts
    /// HideDiaryIcon, which puts the button back after two seconds.
    /// </summary>
    public void AnimateHeroReputation(int heroId)
    {
        int totalReputation =
            GameManager.instance.gameState.getItemCount(HeroConfiguration.HeroIdToHeroReputation(heroId));
        int heroLevel = Mathf.FloorToInt(totalReputation / 100.0f);
        int currentHeroLevelReputation = totalReputation - (heroLevel * 100);

        normalMode.diaryButton.GetComponent<Animator>().Play("GuiHeartsAdd", -1, 0);
        // A remainder of 0 means a level was just completed, so the bar is drawn full rather than
        // empty. For example, 300 reputation shows 100% and 320 shows 20%.
        normalMode.diaryButton.transform.Find("Diary_Button_Hero/HeroPresentProgress").GetComponent<ProgressBarBehaviour>()
            .SetFillerSizeAsPercentage(currentHeroLevelReputation != 0 ? currentHeroLevelReputation : 100);
        // Started by name; each call starts another independent timer.
        StartCoroutine("HideDiaryIcon");
    }

    public void UpdateDiaryIndicator()
    {
        // Clears the hero progress and shows a red count of hero rewards not yet taken. When that
        // count is 0 the badge is hidden.
        normalMode.diaryButton.transform.Find("Diary_Button_Hero/HeroPresentProgress").GetComponent<ProgressBarBehaviour>().SetCurrentValue(0);
        DiaryIndicator.gameObject.SetActive(GameManager.instance.gameState.heroRewards.list.Count(heroReward => heroReward.is_taken == 0) > 0);

        DiaryIndicator.GetComponent<ButtonIndicator>().setState(
            ButtonIndicator.STATE_RED,
            ButtonIndicator.CONTENT_STATE_NUMBER,
            GameManager.instance.gameState.heroRewards.list.Count(heroReward => heroReward.is_taken == 0)
        );
    }

    /// <summary>
    /// Two seconds after AnimateHeroReputation, resets the animator to its Empty state, brings back
    /// the book icon and recomputes the diary badge the same way as UpdateDiaryIndicator.
    /// </summary>
    IEnumerator HideDiaryIcon()
    {
        yield return new WaitForSeconds(2f);
        normalMode.diaryButton.GetComponent<Animator>().Play("Empty", -1, 0);
        normalMode.diaryButton.transform.Find("Diary_Button_Book").gameObject.SetActive(true);
        normalMode.diaryButton.transform.Find("Diary_Button_Hero").gameObject.SetActive(false);

        DiaryIndicator.gameObject.SetActive(GameManager.instance.gameState.heroRewards.list.Count(heroReward => heroReward.is_taken == 0) > 0);

        DiaryIndicator.GetComponent<ButtonIndicator>().setState(
            ButtonIndicator.STATE_RED,
            ButtonIndicator.CONTENT_STATE_NUMBER,
            GameManager.instance.gameState.heroRewards.list.Count(heroReward => heroReward.is_taken == 0)
        );
    }

    // Показать / скрыть кнопки с иконками в правом верхнем углу
    public void UpdateIndicators()
    {
        // Inside the dungeon this hides the dungeon badge and leaves every other badge as it was.
        if (GameManager.instance.atDungeon)
        {
            DungeonIndicator.gameObject.SetActive(false);
            return;
        }

        // Nothing is computed until GameManager finishes initialising, because the lookups below
        // read game state and placed buildings.
        if (!GameManager.instance.InitializationIsDone)
            return;

        // Level of the player's own state, even while visiting a friend. It controls the dungeon,
        // friends and ticket elements below.
        int currentUserLevel = GameManager.instance.alwaysMyGameState.getUserLevel(-1, false);

        int currentTime = Helpers.GetCurrentTime();

        // The shop badge shows how many building groups have not been viewed yet.
        ShopIndicator.gameObject.SetActive(GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Count > 0);

        if (GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Count > 0)
        {
            ShopIndicator.GetComponent<ButtonIndicator>().setState(
                ButtonIndicator.STATE_RED,
                (int)ButtonIndicator.IndicatorType.DisappearedOnRead,
                GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Count
            );
        }

        // The super order counts as one extra ready order when the player's hero level meets its
        // restriction and all of its costs are held.
        int readyOrders = GameManager.instance.gameState.GetReadyOrdersCount();
        int isSuperOrderReady = 0;
        UserOrder superOrder = GameManager.instance.gameState.GetSuperOrder();

        if (superOrder != null)
        {
            SpecialOrderConfiguration sOrderConfig = GameConfiguration.specialOrderConfiguration.dict[GameManager.instance.gameState.GetSuperOrder().start_order_id];
            int heroReputation = GameManager.instance.gameState.getItemCount(HeroConfiguration.HeroIdToHeroReputation(sOrderConfig.restriction_hero_id));
            // Hero levels here are 1-based: 250 reputation gives floor(2.5) + 1 = 3, so a
            // restriction_hero_level of 4 keeps the super order from counting as ready.
            int heroLevel = Mathf.FloorToInt(heroReputation / 100.0f) + 1;
            isSuperOrderReady = heroLevel < sOrderConfig.restriction_hero_level ? 0 :
                                GameManager.instance.gameState.HasItems<UserOrderCost>(superOrder.cost) ? 1 : 0;
        }

        // The orders badge and the desk highlight are off at a friend's farm. Otherwise a truck
        // waiting to unload takes precedence and shows the timer style with no count.
        if (!GameManager.instance.atFriendsFarm && (readyOrders + isSuperOrderReady > 0 || GameManager.instance.Truck.IsWaitingForUnLoading()))
        {
            OrdersIndicator.gameObject.SetActive(true);
            if (GameManager.instance.Truck.IsWaitingForUnLoading())
            {
                OrdersIndicator.setState(
                    ButtonIndicator.STATE_GREEN,
                    (int) ButtonIndicator.IndicatorType.Timer,
                    0
                );
            }
            else
            {
                OrdersIndicator.setState(
                    ButtonIndicator.STATE_GREEN,
                    (int)ButtonIndicator.IndicatorType.TriggeredOnCount,
                    readyOrders + isSuperOrderReady
                );
            }

            // Assumes a DESK building exists, otherwise [0] throws. Every
            // GetBuildingsByType(...)[0] below makes the same assumption.
            GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]]
                .SetBuildingIndicator(true);
        }
        else
        {
            OrdersIndicator.gameObject.SetActive(false);
            GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]]
                .SetBuildingIndicator(false);
        }

        // Склад
        GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].UpdateState();
        GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_HOUSE)[0]].UpdateState();

        // Грузовик
        GameManager.instance.Truck.UpdateState();

        // Подсветка дома Кото
        UserBuilding kotoBuilding = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
        // The next level's cost is looked up with configuration id + 1. The highlight needs the
        // player's own farm, tutorial 07 reached (either a remembered step or a completed quest)
        // and every cost item held.
        List<BuildingCostConfiguration> nextLvl = GameConfiguration.GetBuildingCost(kotoBuilding.configuration.id + 1);
        GameManager.instance.location.PlacedBuildings[kotoBuilding].SetBuildingIndicator(
                !GameManager.instance.atFriendsFarm &&
                (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains("Tutorial_07_1") ||
                 GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_07")) &&
                GameManager.instance.gameState.HasItems<BuildingCostConfiguration>(nextLvl)
        );

        // Кнопка причала на основном экране
        UserBuilding dockBuilding = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0];

            // True for a boat that has not started (start_time <= 0) and has some cost line with
            // item_count 0 while the player holds at least need_item_count of that item.
            bool boatsFinished =
                GameManager.instance.gameState.boatsHolder.list.Any(userBoat => userBoat.start_time <= 0 && userBoat.cost.Any(userBoatCost => userBoatCost.item_count == 0 && GameManager.instance.gameState.getItemCount(userBoatCost.item_id) >= userBoatCost.need_item_count));
            // True for a started boat whose finish_time has passed.
            bool boatsReady =
                GameManager.instance.gameState.boatsHolder.list.Any(userBoat => userBoat.start_time > 0 && currentTime >= userBoat.finish_time);
            // True when some boat help from friends is still waiting to be accepted.
            bool hasHelpForBoat = GameManager.instance.helpsToMe.Count(
                                  help => help["accepted"].i == (int) AcceptedType.WaitingForAccept &&
                                  help["help_type"].str == "boat") > 0;

            // All three boat conditions count only once tutorial 17 has been reached.
            bool dockGotSomeHelp = (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains("Tutorial_17_2") ||
                          GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_17")) &&
                         (boatsFinished || boatsReady || hasHelpForBoat);

            // At a friend's farm the result is replaced: the dock lights up when that friend has
            // an open boat help request (out_user_id 0).
            if (GameManager.instance.atFriendsFarm)
            {
                var questHelpRequests = GameManager.instance.friendsHelpRequests.Where(
                        request => request["id"].i.ToString() == GameManager.instance.friendId &&
                                   request["help_type"].str == "boat" && request["out_user_id"].i == 0).ToList();
                dockGotSomeHelp = questHelpRequests.Count > 0;
            }

        GameManager.instance.location.PlacedBuildings[dockBuilding].SetBuildingIndicator(dockGotSomeHelp);

        // The boats badge shows a fixed count of 1, not the number of boats.
        if (dockGotSomeHelp)
        {
            BoatsIndicator.gameObject.SetActive(true);
            BoatsIndicator.setState(ButtonIndicator.STATE_GREEN, (int)ButtonIndicator.IndicatorType.TriggeredOnCount, 1);
        }
        else
        {
            BoatsIndicator.gameObject.SetActive(false);
        }

        // Event, dungeon-button and collection badges are refreshed only on the player's own farm;
        // at a friend's farm they keep their previous state here.
        if (!GameManager.instance.atFriendsFarm)
        {
            GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_EVENT)[0]].UpdateState();

            normalMode.eventButton.gameObject.SetActive(GameManager.instance.gameState.HasActiveEvent);
            if (GameManager.instance.gameState.HasActiveEvent)
            {
                UserUfo ufo = GameManager.instance.gameState.GetCurrentUfo(GameManager.instance.gameState.GetCurrentEvent());
                // True when some UFO cost line is not fully loaded and the player holds at least
                // that line's full item_count.
                bool canOrderPartnersToLaunch =
                    ufo.cost.Any(ufoCost => ufoCost.item_count != ufoCost.item_count_loaded &&
                                            GameManager.instance.gameState.getItemCount(ufoCost.item_id) >= ufoCost.item_count);

                // The badge needs both an expired UFO timer and a cost line that can be loaded.
                if (currentTime >= ufo.finish_time && canOrderPartnersToLaunch != false)
                {
                    EventIndicator.gameObject.SetActive(true);
                    EventIndicator.setState(
                        ButtonIndicator.STATE_GREEN,
                        (int)ButtonIndicator.IndicatorType.TriggeredOnCount,
                        1
                    );
                }
                else
                {
                    EventIndicator.gameObject.SetActive(false);
                }
            }
            else
            {
                EventIndicator.gameObject.SetActive(false);
            }

            // The dungeon button appears from ElevatorBuilding.ELEVATOR_LEVEL on. Its badge counts
            // collection rewards not yet taken.
            normalMode.dungeonButton.gameObject.SetActive(currentUserLevel >= ElevatorBuilding.ELEVATOR_LEVEL);
            int notTakenCollectionRewards = GameManager.instance.gameState.GetCollectionNotTakenRewards();
            DungeonIndicator.gameObject.SetActive(notTakenCollectionRewards > 0);
            DungeonIndicator.setState(
                ButtonIndicator.STATE_GREEN,
                (int)ButtonIndicator.IndicatorType.TriggeredOnCount,
                notTakenCollectionRewards
            );
        }

        // The friends button is hidden below level 7.
        if (currentUserLevel < 7)
        {
            normalMode.friendsButton.gameObject.SetActive(false);
        }
        else
        {
            normalMode.friendsButton.gameObject.SetActive(true);
            // Adds 1 for the tutorial neighbour until both its help and its reward are done, but
            // only from FriendsWindow.HELP_LEVEL on.
            int neighborInteractions = currentUserLevel < FriendsWindow.HELP_LEVEL ||
                                            (GameManager.instance.alwaysMyGameState.TutorialNeighbourHelped &&
                                                GameManager.instance.alwaysMyGameState.TutorialNeighbourRewardTaken)
                                        ? 0
                                        : 1;
            int incomingRequestsCount = GameManager.instance.inRequests.Count;
            // Counts distinct senders of unaccepted helps: helps from users 5, 5 and 8 count as 2.
            int helpsCount = GameManager.instance.helpsToMe.Where(help => help["accepted"].i == 0).Select(help => help["out_user_id"].i).GroupBy(x => x).Select(x => x.First()).ToList().Count;
            // Counts distinct friends with an open request plus distinct friends in helpRewards; a
            // friend in both lists counts twice.
            int readyFriendCrops = GameManager.instance.friendsHelpRequests.Where(help => help["out_user_id"].i == 0)
                                               .GroupBy(help => help["in_user_id"].i)
                                               .Select(x => x.First())
                                               .ToList().Count
                                 + GameManager.instance.helpRewards.GroupBy(help => help["in_user_id"].i)
                                                         .Select(x => x.First())
                                                         .ToList()
                                                        .Count;

            // All four counts are non-negative, so the badge gets its state exactly when it is
            // shown.
            FriendsIndicator.gameObject.SetActive(
                neighborInteractions > 0 || incomingRequestsCount > 0 || helpsCount > 0 || readyFriendCrops > 0
            );

            if (neighborInteractions + incomingRequestsCount + helpsCount + readyFriendCrops > 0)
            {
                FriendsIndicator.setState(
                    ButtonIndicator.STATE_RED,
                    (int)ButtonIndicator.IndicatorType.TriggeredOnCount,
                    neighborInteractions + incomingRequestsCount + helpsCount + readyFriendCrops
                );
            }
        }

        // The super hero stage is optional, unlike the desk and house above.
        var stages = GameManager.instance.gameState.GetBuildingsByType((int)BuildingsTypes.SUPER_HERO_STAGE);
        if (stages.Count > 0)
            GameManager.instance.location.PlacedBuildings[stages[0]].UpdateState();

        // The tickets counter uses the same level-7 threshold as the friends button.
        normalMode.ticketsCounter.SetActive(currentUserLevel >= 7);
        
        normalMode.superHeroIndicator.Check();
        normalMode.elevatorIndicator.Check();

        // The hero quest indicator is refreshed last, including while visiting a friend.
        checkHeroQuests();
    }

    private void checkHeroQuests()
    {
        // Shows the portrait of the first quest not yet shown (is_shown 0) with an alert badge, or
        // hides the indicator when there is no such quest.
        List<UserHeroQuest> quests = GameManager.instance.gameState.heroQuests.list.Where(quest => quest.is_shown == 0).ToList();
        if (quests.Count > 0)
        {
            _heroQuestIndicator.SetActive(true);
            _heroQuestIndicator.transform.Find("HeroPortrait").GetComponent<Image>().sprite =
                GameManager.instance.GetImage("tab_her_" + quests[0].hero_id + "_i");
            _heroQuestIndicator.transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_ALERT, 0);
        }
        else
        {
            _heroQuestIndicator.SetActive(false);
        }
    }

    public void ShowHeroQuest()
    {
        // Opens the hero window for the first unshown quest and marks that quest shown, so the
        // indicator moves on to the next one. Assumes at least one such quest exists; with none,
        // quests[0] throws.
        List<UserHeroQuest> quests = GameManager.instance.gameState.heroQuests.list.Where(quest => quest.is_shown == 0).ToList();
        showWindow(WINDOW_HERO, quests[0], delegate { });
        GameManager.instance.gameState.heroQuests.dict[quests[0].id].is_shown = 1;
        checkHeroQuests();
    }

    /// <summary>
    /// Runs the level-up work stored by UpdateExpBar, and does nothing when no level was crossed.
    /// </summary>
    private void onExpBarFillComplete()
    {
        if (_expBarCompleteCallback != null)
            _expBarCompleteCallback();
    }

    /// <summary>
    /// Moves the exp bar by expCount. The bar shows progress between the current and next level's
    /// exp thresholds from GameConfiguration.levels. The level label's text is what records the
    /// level shown before the change.
    /// </summary>
    public void UpdateExpBar(bool initial = false, int expCount = 0)
    {
        if (initial)
            CurrentExpBarValue = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_EXP, GameManager.instance.atFriendsFarm);

        CurrentExpBarValue += expCount;

        ProgressBarBehaviour progressBar = _expBar.GetComponent<ProgressBarBehaviour>();
        // The previous level is parsed from the label, so the label must always hold a plain
        // integer.
        int userLevelBefore = Convert.ToInt32(_expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text);
        int userLevel = GameManager.instance.gameState.getUserLevel(CurrentExpBarValue, GameManager.instance.atFriendsFarm);
        // Needs a configuration entry for userLevel + 1, so the highest level must also have a
        // following entry.
        LevelConfiguration nextLevelConfiguration = GameConfiguration.levels.dict[userLevel + 1];
        LevelConfiguration currentLevelConfiguration = GameConfiguration.levels.dict[userLevel];

        // Example: level 3 starts at 100 exp and level 4 at 250, so expToNextLevel is 150. With
        // 160 exp the bar fills to (160 - 100) / 150 * 100 = 40%.
        float expToNextLevel = nextLevelConfiguration.exp - currentLevelConfiguration.exp;

        if (initial)
        {
            _expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text = userLevel.ToString();
            progressBar.SetMaximumTextValue(expToNextLevel);
            progressBar.SetFillerSizeAsPercentage((CurrentExpBarValue - currentLevelConfiguration.exp) / expToNextLevel * 100);
            return;
        }

        // Crossing a level fills the bar to 100% and postpones the rest until the fill completes.
        if (userLevel > userLevelBefore)
        {
            Crashlytics.SetKeyValue("Level", GameManager.instance.gameState.getUserLevel(-1, GameManager.instance.atFriendsFarm).ToString());
            GameManager.instance.gameState.OrdersFromLevelUp = 0;
            progressBar.SetFillerSizeAsPercentage(100);
            // Raises the label by exactly one level and calls UpdateExpBar again with no gain. If
            // the exp crossed several levels, that call finds the label still behind and stores
            // the next level-up. Example: with the label at 3 and exp worth level 5, the window
            // for level 4 shows first, then the one for level 5.
            _expBarCompleteCallback = delegate
            {
                Debug.Log("Showing LevelUp window to level: " + (userLevelBefore + 1));
                // Queued, so it waits behind any window already open.
                QueueWindow(WINDOW_LEVELUP, GameConfiguration.levels.dict[userLevelBefore + 1],
                            delegate {});

                OrdersGenerator.CheckCount();
                BoatsGenerator.CheckBoats();
                UFOGenerator.CheckEvents();
                GameManager.instance.location.PlacedBuildings[
                    GameManager.instance.gameState.GetBuildingsByType((int)BuildingsTypes.DOCK)[0]
                ].GetComponent<DockBuilding>().UpdateState();
                _expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text =
                    (Convert.ToInt32(_expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text) + 1).ToString();
                progressBar.ResetBarValues();
                progressBar.SetMaximumTextValue(expToNextLevel);
                UpdateExpBar();
                UpdateIndicators();
                CheckActions();

                // The flying chest is switched on only when the new level equals its start level.
                if (userLevelBefore + 1 == global::FlyingChest.CHEST_FLY_START_LEVEL)
                {
                    FlyingChest.SetActive(true);
                }
                RateMeWindow.CheckRateMeWindow();
                global::AdsChest.CheckConditions();
                GameManager.instance.location.PlacedBuildings[
                    GameManager.instance.gameState.GetBuildingsByType((int)BuildingsTypes.ELEVATOR)[0]
                ].UpdateState();
            };
        }
        else
            progressBar.SetFillerSizeAsPercentage((CurrentExpBarValue - currentLevelConfiguration.exp) / expToNextLevel * 100);
    }

    // Перейти в режим редактирования
    public void setEditMode()
    {
        setMode(MODE_EDIT, false);
    }

    // Установить режим приложения
    public void setMode(int mode = MODE_NORMAL, bool fromShop = false)
    {
        // Non-normal modes are refused while visiting a friend and while level-up exp is flying;
        // normal mode is never refused.
        if (GameManager.instance.atFriendsFarm && mode != MODE_NORMAL)
        {
            return;
        }

        if (FlyingIcon.ExpForNewLevelIsFlying && mode != MODE_NORMAL)
        {
            return;
        }

        // MODE_STARTMAP_EDIT only swaps the GUI roots and leaves the panels, the girl and the map
        // setting as they were.
        switch (mode)
        {
            case MODE_NORMAL:
                {
                    currentGameMode = mode;
                    editFromShop = false;
                    normalMode.gameObject.SetActive(true);
                    editMode.gameObject.SetActive(false);
                    editStartMode.SetActive(false);
                    // Normal mode passes true to SetMapForEditMode and MODE_EDIT passes false.
                    GameManager.instance.location.SetMapForEditMode(true);
                    break;
                }
            case MODE_EDIT:
                {
                    // Edit mode first hides all panels and stops the girl walking.
                    HideAllPanels();
                    GameManager.instance.background.girl.StopWalking();
                    currentGameMode = mode;
                    editFromShop = fromShop;
                    normalMode.gameObject.SetActive(false);
                    editMode.gameObject.SetActive(true);
                    editStartMode.SetActive(false);
                    GameManager.instance.location.SetMapForEditMode(false);
                    editMode.SetEditButtons();
                    break;
                }
            case MODE_STARTMAP_EDIT:
                {
                    currentGameMode = mode;
                    editFromShop = fromShop;
                    normalMode.gameObject.SetActive(false);
                    editMode.gameObject.SetActive(false);
                    editStartMode.SetActive(true);
                    break;
                }
        }
    }

    /// <summary>
    /// Confirms the building placed in edit mode. From the shop it charges the cost (unless the
    /// building came from storage), clears quest and bedroom badges, places the building and then
    /// offers another copy. A further copy comes from storage while stock remains; otherwise it is
    /// bought again if affordable, or edit mode ends and the bank opens on the tab for the missing
    /// currency.
    /// </summary>
    public void ApplyBuilding(bool exitEditMode = true)
    {
        if (editFromShop)
        {
            AnalyticsProcessor.TrackBuildingStart(GameManager.instance.background.currentlySelected.userBuilding.configuration.group_type);

            // Buildings placed from storage are not charged here.
            if (!GameManager.instance.fromStorage)
            {
                GameManager.instance.gameState.DecreaseItems<BuildingCostConfiguration>(
                    GameConfiguration.GetBuildingCost(
                        GameManager.instance.background.currentlySelected.userBuilding.building_id
                    ),
                    "Building",
                    GameManager.instance.background.currentlySelected.userBuilding.building_id.ToString(),
                    false
                );
                DecreasingIcon.AnimateIcons(GameConfiguration.GetBuildingCost(
                    GameManager.instance.background.currentlySelected.userBuilding.building_id),
                    GameManager.instance.background.currentlySelected.transform
                );
            }

            // Hack to make quest arrow disappear on building purchase
            if (GameManager.instance.background.currentlySelected.userBuilding.configuration.type == (int) ConfigurationTypes.Quest)
            {
                var buildingId = GameManager.instance.background.currentlySelected.userBuilding.configuration.id;
                var quests = GameManager.instance.gameState.heroQuests.list.Where(quest => quest.building_id == buildingId).ToList();

                while (quests.Count > 0)
                {
                    if (GameManager.instance.gameState.heroQuests.list.Contains(quests[0]))
                        GameManager.instance.gameState.heroQuests.dict[quests[0].id].is_shown = 1;
                    quests.RemoveAt(0);
                }
            }
            checkHeroQuests();

            // Bedrooms stop counting as unwatched once this purchase reaches the level's bed
            // limit: with max_beds 3 and 2 beds owned, 2 + 1 = 3 removes them and refreshes the
            // badges.
            if (GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Contains((int) ConfigurationGroups.Bedrooms))
            {
                int numberOfBoughtBedrooms = GameManager.instance.gameState.GetBuildingsBySubType(BuildingConfiguration.BUILDING_SUBTYPE_BED).Count + 1;
                if (numberOfBoughtBedrooms >= LevelConfiguration.getCurrentLevelConfiguration().max_beds)
                {
                    GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Remove((int)ConfigurationGroups.Bedrooms);
                    UpdateIndicators();
                }
            }
        }

        // With nothing selected, this leaves edit mode if asked to and returns before any
        // placement.
        if (GameManager.instance.background.currentlySelected == null)
        {
            if (exitEditMode)
            {
                setMode(MODE_NORMAL);
            }
            return;
        }

        // The configuration is read before placeCurrentBuilding, so the steps that follow use the
        // building just placed.
        var configuration = GameManager.instance.background.currentlySelected.userBuilding.configuration;

        GameManager.instance.background.placeCurrentBuilding();

        if (editFromShop && configuration.IsAvaliable)
        {
            if (GameManager.instance.fromStorage)
            {
                // Another copy goes up while storage still holds this group; when storage runs out
                // the player returns to normal mode.
                int storageCount = GameManager.instance.gameState.GetBuildingStorageCount(configuration.group_type);
                if (storageCount > 0)
                {
                    GameManager.instance.PlaceFromStorage(configuration);
                }
                else
                {
                    setMode(MODE_NORMAL);
                }
            }
            else
            {
                List<BuildingCostConfiguration> buildingCost = GameConfiguration.GetBuildingCost(configuration.id);

                if (GameManager.instance.gameState.HasItems<BuildingCostConfiguration>(buildingCost))
                {
                    // On success the callback creates the next copy for placement. For decorations
                    // it also adds the gold part of the cost to the decorations achievement.
                    GameManager.instance.gameState.TryToBuy<BuildingCostConfiguration>(buildingCost, 
                        "Building",
                        configuration.id.ToString(),
                        delegate()
                        {
                            GameManager.instance.CreateNewBuilding(configuration);
                            var item = Helpers.GetItemWithCount<BuildingCostConfiguration>(buildingCost, (int)ItemType.Gold);
                            if (BuildingConfiguration.IsDecoration(configuration.type) && item != null)
                                GameManager.instance.gameState.achievementCounter.IncrementAchievement((int) AchievementType.Decorations, item.item_count);
                        },
                        false,
                        false);
                }
                else
                {
                    setMode(MODE_NORMAL);

                    // The bank opens on the gold tab if the cost includes gold, and on the
                    // crystals tab otherwise.
                    if (Helpers.HasItem(buildingCost, (int)ItemType.Gold))
                        ShowBankWithGold();
                    else
                        ShowBankWithCrystals();
                }
            }
        }
        else
        {
            // Existing buildings being moved, and buildings whose configuration is not available,
            // end here.
            if (exitEditMode)
            {
                setMode(MODE_NORMAL);
            }
            GameManager.instance.TutorialEngine.Process();
        }
    }

    public void HideToStorage()
    {
        GameManager.instance.background.MoveBuildingToStorage();
    }

    public void DiscardBuilding()
    {
        GameManager.instance.background.discardCurrentBuilding();
        setMode(MODE_NORMAL);
    }

    public bool IsWindowQueuedOrShown(string windowName)
    {
        // True if the window is active or has at least one entry in the queue.
        var queued = false;
        foreach (WindowsQueueElement window in _windowsQueue)
        {
            if (window.Name == windowName)
                queued = true;
        }
        return IsWindowVisible(windowName) || queued;
    }

    public void QueueWindow(string windowName, object payload, Action action = null)
    {
        // Shows the window at once when no window is active; otherwise it waits for OnWindowClose.
        // The same name can be queued more than once.
        if (AnyWindowIsVisible())
            _windowsQueue.Add(new WindowsQueueElement(windowName, payload, action));
        else
            showWindow(windowName, payload, action);
    }

    /// <summary>
    /// Called when a window closes, and with null from OnHideTutorialPanel.
    /// </summary>
    public void OnWindowClose(string windowName)
    {
        // The queue advances only when every window is inactive and the dialog panel is closed.
        // While the dialog is open the overlay is hidden and queued windows keep waiting.
        if (!AnyWindowIsVisible())
        {
            if (!DialogPanel.activeSelf && _windowsQueue.Count > 0)
            {
                var windowToOpen = _windowsQueue[0];
                _windowsQueue.RemoveAt(0);
                showWindow(windowToOpen.Name, windowToOpen.Payload, windowToOpen.Callback);
            }
            else
            {
                backgroundOverlay.SetActive(false);
                if (_windowsQueue.Count == 0)
                {
                    // The all-closed hook fires only when the queue is empty, and is then cleared
                    // so it runs once.
                    if (OnCloseAllWindows != null) OnCloseAllWindows();

                    OnCloseAllWindows = null;
                }
            }
        }
        // A null name skips the ads-chest check, the tutorial step and the close analytics.
        if (windowName != null)
        {
            global::AdsChest.CheckConditions();
            GameManager.instance.TutorialEngine.Process();
            AnalyticsProcessor.TrackWindowClose(windowName);
        }

        // Dynamic windows are destroyed on close. Unity delays Destroy until the end of the frame,
        // so the object is also unparented at once and transform.Find stops returning it. Removing
        // the key makes the next showWindow load a new prefab.
        if (!string.IsNullOrEmpty((windowName)) && DynamicWindows.Contains(windowName))
        {
            var window = transform.Find(windowName);
            if (window != null)
            {
                Destroy(window.gameObject);
                window.SetParent(null);
            }
            if (Windows.ContainsKey(windowName))
            {
                Windows.Remove(windowName);
            }
        }

        ScheduleRemovingUnusedAssets();
    }

    /// <summary>
    /// Restarting the coroutine by name acts as a debounce: unused assets are unloaded two seconds
    /// after the last call.
    /// </summary>
    public void ScheduleRemovingUnusedAssets()
    {
        StopCoroutine("ClearUnusedAssets");
        StartCoroutine("ClearUnusedAssets");
    }

    IEnumerator ClearUnusedAssets()
    {
        yield return new WaitForSeconds(2);
        Resources.UnloadUnusedAssets();
    }

    public GameObject GetWindow(string windowName)
    {
        // Returns null for a name never shown, or for a dynamic window already destroyed.
        return !Windows.ContainsKey(windowName) ? null : Windows[windowName];
    }

    public void showWindow(string windowName)
    {
        showWindow(windowName, null, null);
    }

    /// <summary>
    /// Opens a window, creating it from Resources/Windows on first use, and passes the payload and
    /// callback to its Window.Init every time it is shown.
    /// </summary>
    public void showWindow(string windowName, object payload, Action action = null)
    {
        // The shop is blocked while exp for a new level is flying, the same guard setMode uses.
        if (windowName == WINDOW_SHOP && FlyingIcon.ExpForNewLevelIsFlying)
        {
            return;
        }

        // Turns the overlay on only for the first window; the check must happen before this window
        // is activated.
        if (!AnyWindowIsVisible())
            backgroundOverlay.SetActive(true);

		GameObject window;

        if (!Windows.ContainsKey(windowName))
        {
            window =
                Instantiate(Resources.Load<GameObject>("Windows/" + windowName), this.transform);
            Windows.Add(windowName, window);
            window.name = windowName;
            // Init runs only after the window is active, for both new and existing windows.
            window.SetActive(false);
            window.SetActive(true);
            window.GetComponent<Window>().Init(payload, action);
        }
        else {
            Windows[windowName].SetActive(true);
            Windows[windowName].GetComponent<Window>().Init(payload, action);
        }

        // Panels stay open for the cancel-craft, buy and mine windows, and for a finalize window
        // with a null payload; any other window hides them.
        if (windowName != WINDOW_CANCEL_CRAFT && windowName != WINDOW_BUY && windowName != WINDOW_MINE)
        {
            if (windowName != WINDOW_FINALIZE || payload != null)
            {
                HideAllPanels();
            }
        }

        GameManager.instance.TutorialEngine.Process();

        // The bank payload must be a boxed int tab id, because it is unboxed here; a null or any
        // other type throws. The crystals tab is reported as Crystals and every other tab as
        // Coins.
        var analyticsAdditionalParam = windowName.Equals(WINDOW_BANK) ? ((int)payload == BankWindow.TAB_CRYSTALS ? "Crystals" : "Coins") : null;
        AnalyticsProcessor.TrackWindowOpen(windowName, analyticsAdditionalParam);
    }
    
    // Методы для открытия и закрытия окон(обычных окон просмотра/покупки)
    public void CloseCurrentWindow()
    {
        // Ignored while any window is still closing; otherwise it counts as a tap outside the
        // current window.
        if (CurrentVisibleWindow != null && !AnyWindowIsClosing())
        {
            CurrentVisibleWindow.GetComponent<Window>().emptySpaceTap();
        }
    }

    public void ShowBankWithGold()
    {
        // The bank helpers pass an empty callback rather than null.
        showWindow(WINDOW_BANK, BankWindow.TAB_GOLD, delegate { });
    }

    public void ShowBankWithCrystals()
    {
        showWindow(WINDOW_BANK, BankWindow.TAB_CRYSTALS, delegate { });
    }

    public void ShowEnergyWindow(object payload)
    {
        showWindow(WINDOW_NO_ENERGY, payload, null);
    }

    public void ShowCollectionPrizeWindow(object payload)
    {
        showWindow(WINDOW_COLLECTION_PRIZE, payload, null);
    }

    public void ShowCollectionItemWindow(object payload)
    {
        showWindow(WINDOW_COLLECTION_ITEM, payload, null);
    }

    public void ShowCancelCraftWindow(object payload, Action callback)
    {
        showWindow(WINDOW_CANCEL_CRAFT, payload, callback);
    }    

    public bool AnyWindowIsClosing()
    {
        // Every registered window must carry a Window component, or these checks throw.
        return Windows.Any(keyValue => keyValue.Value.GetComponent<Window>().IsClosing);
    }

    public bool AnyWindowIsOpening()
    {
        return Windows.Any(keyValue => keyValue.Value.GetComponent<Window>().IsOpening);
    }

    /// <summary>
    /// Visibility here means activeSelf on a registered window; comix objects and the dialog panel
    /// are not checked.
    /// </summary>
    public bool AnyWindowIsVisible()
    {
        foreach (var keyValue in Windows)
        {
            if (keyValue.Value.activeSelf)
                return true;
        }
        return false;
    }

    public bool AnyWindowIsVisibleExcept(string windowName)
    {
        foreach (var keyValue in Windows)
        {
            if (keyValue.Value.activeSelf && keyValue.Key != windowName)
                return true;
        }
        return false;
    }

    public bool IsWindowVisible(string windowName)
    {
        return Windows.ContainsKey(windowName) && Windows[windowName].activeSelf;
    }

    public bool AnyPanelIsVisible()
    {
        // Based on activeSelf, unlike IsPanelVisible, which asks the Panel component.
        foreach (var keyValue in Panels)
        {
            if (keyValue.Value.activeSelf)
                return true;
        }
        return false;
    }

    public bool AnyPanelIsVisibleExcept(string panelName)
    {
        foreach (var keyValue in Panels)
        {
            if (keyValue.Value.activeSelf && keyValue.Key != panelName)
                return true;
        }
        return false;
    }

    public bool IsPanelVisible(string panelName)
    {
        // Throws for a name that is not in Panels.
        return !Panels[panelName].GetComponent<Panel>().IsHidden;
    }

    // возвращает true если на панели нажат какой-то интерактивный элемент интерфейса
    public bool AnyPanelIsTouched()
    {
        // Checks only active panels for a touched interactive element.
        return
            Panels.Any(
                keyValue => keyValue.Value.activeSelf && Helpers.CheckIfGUIElementTouched(keyValue.Value)
            );
    }

    public bool CanHidePanels(Building touchedBuilding = null, Animal touchedAnimal = null)
    {
        // A tutorial-clickable element blocks hiding. So does any active panel whose NeedsRedraw
        // returns false for the touched building or animal. Otherwise hiding needs a visible
        // panel, AnyPanelIsActiveOnTouchDown set, a touch outside every panel and no GUI drag in
        // progress.
        if (GameManager.instance.TutorialEngine.ClickableGuiElement != null)
        {
            return false;
        }

        var needHide = AnyPanelIsVisible() && AnyPanelIsActiveOnTouchDown && !AnyPanelIsTouched() && !AnyGUIElementIsDragged;

        if (touchedBuilding != null)
        {
            if (Panels.Any(keyValue => keyValue.Value.activeSelf && !keyValue.Value.GetComponent<Panel>().NeedsRedraw(touchedBuilding)))
            {
                return false;
            }
        }

        if (touchedAnimal != null)
        {
            if (Panels.Any(keyValue => keyValue.Value.activeSelf && !keyValue.Value.GetComponent<Panel>().NeedsRedraw(touchedAnimal)))
            {
                return false;
            }
        }
        return needHide;
    }

    public void HideAllPanels(bool fromTutorialEngine = false, bool skipRestoringCameraPositions = false)
    {
        // The bottom buttons come back first. Panels with a Panel component hide themselves and
        // receive the camera flag; others are simply deactivated.
        ShowBottomButtons();

        foreach (var keyValue in Panels)
        {
            if (!keyValue.Value.activeSelf)
                continue;
            var panel = keyValue.Value.GetComponent<Panel>();
            if (panel != null)
            {
                panel.Hide(skipRestoringCameraPositions);
            }
            else
            {
                keyValue.Value.SetActive(false);
            }
        }
        // Also stops any building pulse and clears the reference to it.
        if (Building.CurrentlyPulsingBuilding != null)
        {
            Building.CurrentlyPulsingBuilding.PulseWithBlack(false);
            Building.CurrentlyPulsingBuilding = null;
        }
        // The tutorial engine passes true, so this call does not start another Process.
        if (!fromTutorialEngine)
            GameManager.instance.TutorialEngine.Process();
    }

    public void HideBottomButtons()
    {
        _bottomGUI.GetComponent<BottomButtons>().Hide();
    }

    public void ShowBottomButtons()
    {
        _bottomGUI.GetComponent<BottomButtons>().Show();
    }

    public void ShowBottomPanel<T>(Building building, List<T> items, Action<object> callback)
    {
        // Returns with no change when the panel reports that it need not redraw for this building.
        if (!Panels[BOTTOM_ITEMS_PANEL].GetComponent<Panel>().NeedsRedraw(building))
            return;

        HideBottomButtons();

        // Switching off and on restarts the panel before Init, and SetAsLastSibling draws it above
        // its siblings.
        Panels[BOTTOM_ITEMS_PANEL].SetActive(false);
        Panels[BOTTOM_ITEMS_PANEL].SetActive(true);
        Panels[BOTTOM_ITEMS_PANEL].GetComponent<BottomPanel>().Init(building, items, callback);
        Panels[BOTTOM_ITEMS_PANEL].transform.SetAsLastSibling();
        GameManager.instance.TutorialEngine.Process();
    }

    public void ShowBottomPanelForCropsAndAnimals(Building building, string toolName, Action callback)
    {
        if (!Panels[BOTTOM_ITEMS_PANEL].GetComponent<Panel>().NeedsRedraw(building))
            return;

        HideBottomButtons();

        Panels[BOTTOM_ITEMS_PANEL].SetActive(false);
        Panels[BOTTOM_ITEMS_PANEL].SetActive(true);
        Panels[BOTTOM_ITEMS_PANEL].GetComponent<BottomPanel>().Init(building, toolName, callback);
        GameManager.instance.TutorialEngine.Process();
    }

    public void ShowCraftMenu(Building building, List<RecipeConfiguration> recipes, Action<object> callback)
    {
        // The craft panel is reset for the building before the bottom list. If the bottom panel
        // declines to redraw, the craft panel has still been set up again.
        Panels[CRAFT_PANEL].SetActive(false);
        Panels[CRAFT_PANEL].SetActive(true);
        Panels[CRAFT_PANEL].GetComponent<CraftPanel>().Init(building);
        ShowBottomPanel(building, recipes, callback);
    }

    public void ShowSpeedUpPanel(Building building)
    {
        // SpeedUpPanel is activated before Init, whereas the advice panel below is initialised
        // before it is activated.
        Panels["SpeedUpPanel"].SetActive(true);
        Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().Init(building);
        GameManager.instance.TutorialEngine.Process();
    }

    public void ShowSpeedUpPanel(Animal animal)
    {
        Panels["SpeedUpPanel"].SetActive(true);
        Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().Init(animal);
        GameManager.instance.TutorialEngine.Process();
    }

    public void ShowSpeedUpPanel(Extension extension)
    {
        Panels["SpeedUpPanel"].SetActive(true);
        Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().Init(extension);
        GameManager.instance.TutorialEngine.Process();
    }

    public void ShowDialogPanel(int leftHeroId, int rightHeroId, List<KeyValuePair<int, string>> phrases, Action callback)
    {
        // The dialog panel sits outside Panels and Windows. While it is active, OnWindowClose
        // keeps queued windows waiting.
        HideBottomButtons();
        Debug.Log("Showing dialog");
        DialogPanel.SetActive(true);
        DialogPanel.GetComponent<DialogPanel>().Init(leftHeroId, rightHeroId, phrases, callback);
    }

    public void ShowDialogPanelExtended(List<KeyValuePair<KeyValuePair<int, int>, string>> phrases, Action callback)
    {
        HideBottomButtons();
        DialogPanel.SetActive(true);
        DialogPanel.GetComponent<DialogPanel>().Init(phrases, callback);
    }

    public void ShowAdvicePanel(Adviser.AdviceHolder advice)
    {
        Panels["AdvicePanel"].GetComponent<AdvicePanel>().Init(advice);
        Panels["AdvicePanel"].SetActive(true);
    }

    public void HideAdvicePanel(bool hideByAction = false)
    {
        Panels["AdvicePanel"].GetComponent<AdvicePanel>().HideByAction();
    }

    public void OnHideTutorialPanel()
    {
        // Restores the bottom buttons and runs OnWindowClose with null, which can show the next
        // queued window without close analytics.
        ShowBottomButtons();
        OnWindowClose(null);
    }

    public void ShowTutorialPopup(string text, Vector2 position, bool fromSuperHero = false, bool fromNeighbor = false, bool fromTyphoon = false)
    {
        // Shows the girl when no flag is set and otherwise the portrait for each flag that is set.
        // Layouts are rebuilt from the text outward, so the bubble fits the new text in the same
        // frame.
        GameManager.instance.GUI.TutorialPopup.SetActive(true);
        GameManager.instance.GUI.TutorialPopup.transform.SetAsLastSibling();
        GameManager.instance.GUI.TutorialPopup.transform.Find("Image/Image/HeroGirl").gameObject.SetActive(
            !fromSuperHero && !fromNeighbor && !fromTyphoon);
        GameManager.instance.GUI.TutorialPopup.transform.Find("Image/Image/HeroMan").gameObject.SetActive(fromSuperHero);
        GameManager.instance.GUI.TutorialPopup.transform.Find("Image/Image/HeroGrandpa").gameObject.SetActive(fromNeighbor);
        GameManager.instance.GUI.TutorialPopup.transform.Find("Image/Image/HeroTyphoon").gameObject.SetActive(fromTyphoon);
        GameManager.instance.GUI.TutorialPopup.transform.localPosition = position;
        GameManager.instance.GUI.TutorialPopup.transform.Find("Bubble/Text").GetComponent<Text>().text = text;
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            GameManager.instance.GUI.TutorialPopup.transform.Find("Bubble/Text").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            GameManager.instance.GUI.TutorialPopup.transform.Find("Bubble").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            GameManager.instance.GUI.TutorialPopup.transform as RectTransform);
    }

    public void HideTutorialPopup()
    {
        GameManager.instance.GUI.TutorialPopup.SetActive(false);
    }

    public void ShowComix1()
    {
        // Comix objects are created directly and not added to Windows, so they neither count as
        // open windows nor join the queue. OnComixClose turns the overlay off and shows normal
        // mode again; ShowComix0 changes neither of them.
        backgroundOverlay.SetActive(true);
        normalMode.gameObject.SetActive(false);
        var newWindow =
                Instantiate(Resources.Load<GameObject>("Windows/Comix1"), this.transform);
        newWindow.name = COMIX_1;
        newWindow.SetActive(true);
    }

    public void ShowComix2()
    {
        backgroundOverlay.SetActive(true);
        normalMode.gameObject.SetActive(false);
        var newWindow =
                Instantiate(Resources.Load<GameObject>("Windows/Comix2"), this.transform);
        newWindow.name = COMIX_2;
        newWindow.SetActive(true);
    }

    public void ShowComix3()
    {
        backgroundOverlay.SetActive(true);
        normalMode.gameObject.SetActive(false);
        var newWindow =
                Instantiate(Resources.Load<GameObject>("Windows/Comix3"), this.transform);
        newWindow.name = COMIX_3;
        newWindow.SetActive(true);
    }

    public void ShowComix0()
    {
        var newWindow =
                Instantiate(Resources.Load<GameObject>( "Windows/Comix0" ), this.transform);
        newWindow.name = COMIX_0;
        newWindow.SetActive(true);
    }

    public void OnComixClose()
    {
        backgroundOverlay.SetActive(false);
        normalMode.gameObject.SetActive(true);
    }

    public bool IsComix1Closed()
    {
        // A comix counts as closed once no direct child with its name remains under this GUI.
        return transform.Find(COMIX_1) == null;
    }

    public bool IsComix2Closed()
    {
        return transform.Find(COMIX_2) == null;
    }

    public bool IsComix3Closed()
    {
        return transform.Find(COMIX_3) == null;
    }

    public bool IsComix0Closed()
    {
        return transform.Find(COMIX_0) == null;
    }

    public void ShowAnimTextMessage(Vector3 position, string text)
    {
        // The message is parented to the GUI, its scale reset to 1 and then placed at the given
        // world position.
        var animText = Instantiate(Resources.Load<AnimTextMessage>("AnimNewTextMessage"));
        animText.text = text;
        animText.transform.SetParent(gameObject.transform);
        animText.transform.localScale = Vector3.one;
        animText.transform.position = position;
    }


    public void SetGUIForMe()
    {
        // Own-farm layout: the friend header and home button are hidden and the player's own
        // controls are shown.
        normalMode.friend.SetActive(false);

        normalMode.actions.SetActive(true);
        normalMode.leftSidebar.SetActive(true);

        normalMode.editorButton.gameObject.SetActive(true);
        normalMode.boatButton.gameObject.SetActive(true);
        normalMode.truckButton.gameObject.SetActive(true);

        normalMode.diaryButton.gameObject.SetActive(true);
        normalMode.shopButton.gameObject.SetActive(true);
        normalMode.homeButton.gameObject.SetActive(false);
    }

    public void SetGUIForFriend()
    {
        Debug.Log("SET GUI FOR FRIEND");
        JSONObject currentFriend;
        // The tutorial neighbour is a built record holding only an id, so the avatar branch is
        // skipped and its level shows as 50.
        if (GameManager.instance.friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID)
        {
            currentFriend = new JSONObject();
            currentFriend.AddField("id", GameManager.instance.friendId);
        }
        else
        {
            // Otherwise takes the first friend whose id matches friendId; with no match, [0]
            // throws.
            currentFriend = GameManager.instance.userFriends.Where(
                friend => friend["id"].i.ToString() == GameManager.instance.friendId)
              .ToList()[0];
        }
        // Подставляем аватар, если получилось достать данные о пользователе по фейсбук-id
        if (currentFriend.HasField("facebook_id") &&
            !currentFriend["facebook_id"].IsNull &&
            GameManager.instance.facebookInfo.ContainsKey(currentFriend["facebook_id"].i.ToString()) &&
            GameManager.instance.facebookPictures.ContainsKey(currentFriend["facebook_id"].i.ToString()))
        {
            normalMode.friend.transform.Find("FriendAvatar").GetComponent<Image>().sprite =
                GameManager.instance.facebookPictures[currentFriend["facebook_id"].i.ToString()];
        }

        normalMode.friend.transform.Find("FriendName").GetComponent<Text>().text =
            SocialHelpers.GetUsername(currentFriend);
        SocialHelpers.SetUserpic(
            currentFriend,
            normalMode.friend.transform.Find("FriendAvatar").gameObject,
            new Dictionary<string, List<GameObject>>()
        );
        normalMode.friend.transform.Find("AddFriendButton").gameObject.SetActive(false);
        // A real friend's level comes from the exp in their record, passed through getUserLevel.
        normalMode.friend.transform.Find("FriendAvatar/FriendLevel/Lable_FriendLevel").GetComponent<Text>().text =
                GameManager.instance.friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID ? "50" : GameManager.instance.gameState.getUserLevel(Convert.ToInt32(currentFriend["exp"].i), false).ToString();

        // The name layout is rebuilt before the header is shown, so it sizes to the new name.
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            normalMode.friend.transform.Find("FriendName") as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            normalMode.friend.transform.Find("FriendName").parent as RectTransform);
        normalMode.friend.SetActive(true);

        normalMode.actions.SetActive(false);
        normalMode.leftSidebar.SetActive(false);

        normalMode.editorButton.gameObject.SetActive(false);
        normalMode.boatButton.gameObject.SetActive(false);
        normalMode.truckButton.gameObject.SetActive(false);

        normalMode.diaryButton.gameObject.SetActive(false);
        normalMode.shopButton.gameObject.SetActive(false);
        normalMode.homeButton.gameObject.SetActive(true);
        normalMode.eventButton.gameObject.SetActive(false);
        // The dungeon button and the small home button never show together: one appears outside
        // the dungeon and the other inside, both only from the elevator level on.
        normalMode.dungeonButton.gameObject.SetActive(
            !GameManager.instance.atDungeon && GameManager.instance.gameState.getUserLevel(-1, false) >= ElevatorBuilding.ELEVATOR_LEVEL
        );

        normalMode.homeButtonSmall.gameObject.SetActive(
            GameManager.instance.atDungeon && GameManager.instance.gameState.getUserLevel(-1, false) >= ElevatorBuilding.ELEVATOR_LEVEL
        );

        GameManager.instance.GUI.DungeonIndicator.gameObject.SetActive(false);
    }

    public void CloseErrorWindow()
    {
        // In the Preloader scene the error window is found by child name rather than through
        // Windows.
        var isPreloader = SceneManager.GetActiveScene().name == "Preloader";
        if (isPreloader)
        {
            var errorWnd = transform.Find(WINDOW_ERROR).gameObject;
            errorWnd.GetComponent<Window>().closeWindow();
            return;
        }
        if (Windows.ContainsKey(WINDOW_ERROR))
        {
            Windows[WINDOW_ERROR].GetComponent<Window>().closeWindow();
        }
    }

    //Закрывает все открытые окна (игровые и системные)
    public void CloseAllWindowsNow()
    {
        // Calls closeWindow(true) on every active registered window that has a Window component.
        foreach (var keyValue in Windows)
        {
            var window = keyValue.Value.GetComponent<Window>();
            if (window != null && window.gameObject.activeSelf)
            {
                window.closeWindow(true);
            }
        }
    }

    private void updateFriendGUIActionButton()
    {

    }

    /// <summary>
    /// The caller must start this coroutine. After three seconds it queues the rate-me window
    /// behind any open window.
    /// </summary>
    public IEnumerator ScheduleRateMeWindow()
    {
        yield return new WaitForSeconds(3);
        GameManager.instance.GUI.QueueWindow(WINDOW_RATE_ME, null, delegate {});
    }

    /// <summary>
    /// A queued showWindow request; OnWindowClose passes its name, payload and callback on
    /// unchanged.
    /// </summary>
    private class WindowsQueueElement
    {
        public string Name;
        public object Payload;
        public Action Callback;

        public WindowsQueueElement(string name, object payload, Action callback)
        {
            Name = name;
            Payload = payload;
            Callback = callback;
        }
    }
}
