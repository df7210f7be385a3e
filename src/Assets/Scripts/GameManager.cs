/*
 * Runs the game's persistent singleton controller. It loads and regularly tries to save the
 * player's state, and it switches between the home map, a friend's farm and the dungeon scene. It
 * also drives friend lists, in-app purchases, rewarded ads, special offers and local
 * notifications. Awake picks a starting state and builds prefab and sprite lookups, then Start
 * marks the manager ready; CheckReady waits until the map or dungeon and the GUI report ready
 * before running OnReady or OnDungeonReady. Friend data flows from GetFriends to GetServerFriends
 * to getFacebookUsersInfo and the picture coroutines, with GetHelpRequests chained after. On pause
 * or quit, DoQuittingJobs schedules notifications from pending timers and saves.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Facebook.Unity;
using System.Linq;
using SmartLocalization;
using UnityEngine.Networking;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Fabric;
using ChartboostSDK;
using FyberPlugin;

/// <summary>
/// Also the purchasing listener: InitializePurchasing passes this object to
/// UnityPurchasing.Initialize, so the store calls back OnInitialized, OnInitializeFailed,
/// ProcessPurchase and OnPurchaseFailed here.
/// </summary>
public class GameManager : MonoBehaviour, IStoreListener {
    /// <summary>
    /// Singleton reference set by the first Awake; this class itself reads it as
    /// instance.atFriendsFarm, instance.GUI and instance.TutorialEngine.
    /// </summary>
    public static GameManager instance = null;

    /// <summary>
    /// Windows, in seconds ahead of now, used by CheckNotifications. The short slot takes timers
    /// finishing 600 to 10800 s away (10 min to 3 h) and the long slot 10800 to 25200 s (3 h to 7
    /// h). A timer exactly 10800 s out lies in both windows.
    /// </summary>
    public const int NOTIFICATION_INTERVAL_SHORT_MINIMUM = 600;
    public const int NOTIFICATION_INTERVAL_SHORT_MAXIMUM = 10800;
    public const int NOTIFICATION_INTERVAL_LONG_MINIMUM = 10800;
    public const int NOTIFICATION_INTERVAL_LONG_MAXIMUM = 25200;
    /// <summary>
    /// Return reminders scheduled by DoQuittingJobs: each pair is a day offset from the server date
    /// and an hour passed with it, giving reminders after 1, 3, 7, 14 and 30 days with hours 20,
    /// 15, 22, 20 and 20.
    /// </summary>
    public const int NOTIFICATION_DAY_1 = 1;
    public const int NOTIFICATION_DAY_1_HOURS = 20;
    public const int NOTIFICATION_DAY_2 = 3;
    public const int NOTIFICATION_DAY_2_HOURS = 15;
    public const int NOTIFICATION_DAY_3 = 7;
    public const int NOTIFICATION_DAY_3_HOURS = 22;
    public const int NOTIFICATION_DAY_4 = 14;
    public const int NOTIFICATION_DAY_4_HOURS = 20;
    public const int NOTIFICATION_DAY_5 = 30;
    public const int NOTIFICATION_DAY_5_HOURS = 20;
    /// <summary>
    /// Scene names given to SceneManager.LoadScene: the dungeon, and the map scene used both for
    /// the own farm and for a friend's farm.
    /// </summary>
    private const string DUNGEON_SCENE = "Dungeon";
    private const string MAIN_SCENE = "UserLocation";

    /// <summary>
    /// Aliases for MainGUI mode values, so the tutorial map-edit mode and the construction mode can
    /// be referred to through GameManager.
    /// </summary>
    public static class GUIMode {
        public const int Tutorial = MainGUI.MODE_STARTMAP_EDIT;
        public const int Construction = MainGUI.MODE_EDIT;
    }

    public MainGUI GUI;

    /// <summary>
    /// Set by CheckNotifications once a notification has been placed in the short or long window;
    /// DoQuittingJobs clears both before each scan, so each scan schedules at most one of each.
    /// </summary>
    private bool _shortNotificationPlanned = false;
    private bool _longNotificationPlanned = false;

    /// <summary>
    /// Seconds between save attempts in Update. lastSaveTime starts at 0, so the first Update
    /// already passes the check and then restarts the interval.
    /// </summary>
    private const int SAVE_INTERVAL = 20;
    private int lastSaveTime; 

    /// <summary>
    /// Checked in Update and DoQuittingJobs: while wasError is set, no save is written and
    /// errorMessage is logged instead.
    /// </summary>
    private string errorMessage = string.Empty;
    private bool wasError = false;

    /// <summary>
    /// gameState is the state currently shown, which is the friend's while visiting;
    /// myGameStateAtFriend holds the player's own state during a visit. alwaysMyGameState chooses
    /// between them.
    /// </summary>
    public GameState gameState;
    public GameState myGameStateAtFriend;

    public Engine TutorialEngine;
    public BackgroundController background;
    public LocationController location;
    public Dungeon dungeon;
    public Truck Truck;

    [Header("Others")]
    public TextAsset userLocationJson;

    /// <summary>
    /// Shared statics; Update compares Hash with a fixed value and only handles the corner-tap
    /// sequence when they match.
    /// </summary>
    public static int ServerTime = 0;
    public static int UnityTimeCorrection = 0;
    public static string Hash = string.Empty;

    /// <summary>
    /// When set, DoQuittingJobs skips the final save.
    /// </summary>
    public bool reset = false;

    public List<GameObject> animalList;
    public Material moveBuildingMaterial;

    /// <summary>
    /// Found by name in Awake; its startSave, when HasStartSave is true, is the server save that
    /// LoadGameState weighs against the local file.
    /// </summary>
    [NonSerialized]
    public SaveHolder saveHolder;

    /// <summary>
    /// Time of the last GetFriends call; Update calls GetFriends again once FRIENDS_UPDATE_TIME
    /// (600 s) has passed since then.
    /// </summary>
    [HideInInspector]
    public int lastFriendsTime;
    [HideInInspector]
    public const int FRIENDS_UPDATE_TIME = 600;

    /// <summary>
    /// Stamped whenever GetHelpRequests runs; help requests are fetched after each friend refresh
    /// in GetServerFriends.
    /// </summary>
    [HideInInspector]
    public int lastHelpRequestsTime;
    [HideInInspector]
    public const int HELP_REQUESTS_UPDATE_TIME = 5 * 60; // 5 min

    /// <summary>
    /// Set in Start; CheckReady requires it together with the readiness of the scene's background
    /// or dungeon and of the GUI.
    /// </summary>
    private bool _isReady = false;
    /// <summary>
    /// True while a friend's farm is loaded through changeUser. Update and DoQuittingJobs skip
    /// saving then, and friendId and friendObject describe the friend.
    /// </summary>
    [HideInInspector]
    public bool atFriendsFarm;
    [HideInInspector]
    public string friendId;
    [HideInInspector]
    public JSONObject friendObject;

    /// <summary>
    /// Set by OnGoToDungeon just before the dungeon scene loads and cleared when going back; Update
    /// and ReadyGUIUpdate branch on it.
    /// </summary>
    [HideInInspector]
    public bool atDungeon;

    public Adviser adviser;
    public AdviceManager AdviceManager;

    public SFAchievementManager achievementManager;

    /// <summary>
    /// Last rewarded video Fyber reported as available; cleared when none is available or when one
    /// starts.
    /// </summary>
    public Ad FyberVideo;
    /// <summary>
    /// Record that sounds or music were on when a rewarded ad started, so the close handlers switch
    /// them back on.
    /// </summary>
    public bool SoundEnabledBeforeAd;
    public bool MusicEnabledBeforeAd;

    /// <summary>
    /// User building id brought back from the dungeon by GoToMainScene; when non-zero,
    /// ReadyGUIUpdate places that building in edit mode on arrival.
    /// </summary>
    public int buildingFromDungeon;
    /// <summary>
    /// Marks whether the building being placed comes from storage (PlaceFromStorage) or is new
    /// (CreateNewBuilding).
    /// </summary>
    public bool fromStorage;

    /// <summary>
    /// Filled in OnInitialized; GetPurchaseProduct returns null while StoreController is still
    /// unset.
    /// </summary>
    public IStoreController StoreController;
    public IExtensionProvider StoreExtensions;

    /// <summary>
    /// Set at the end of OnReady and cleared before each scene change; Update runs the order, boat
    /// and UFO checks only while it is true.
    /// </summary>
    [HideInInspector]
    public bool InitializationIsDone;

    /// <summary>
    /// Index into _cheatsSequence of the next corner tap Update expects.
    /// </summary>
    private int _currentCheatClickSequencePosition = 0;
    /// <summary>
    /// Corner codes to tap in order, as Update computes them from the touch position: 0 is small x
    /// and small y, 1 large x and small y, 2 small x and large y, 3 large x and large y.
    /// </summary>
    private static List<int> _cheatsSequence = new List<int>() {
        0, 0, 3, 3, 0, 1, 0, 2
    };

    /// <summary>
    /// Whole-second Time.time of the last accepted tap in the sequence; -1 until the first one.
    /// </summary>
    private int _lastCheatClickTime = -1;

    public ServerActions ServerActions;

    [Header("Prefabs")]
    [HideInInspector]
    public Dictionary<string, GameObject> buildings = new Dictionary<string, GameObject>();
    public List<Texture2D> Textures = new List<Texture2D>();
    public List<Sprite> Sprites = new List<Sprite>();
    /// <summary>
    /// Sprite lookup built from Sprites in Awake; when names repeat, the first sprite is kept.
    /// </summary>
    private Dictionary<string, Sprite> _images = new Dictionary<string, Sprite>();

    /// <summary>
    /// Animal prefabs from animalList keyed by name; names must be unique because Awake uses
    /// Dictionary.Add.
    /// </summary>
    public Dictionary<string, GameObject> animals = new Dictionary<string, GameObject>();

    /// <summary>
    /// Time when the current run without network reachability was first seen; 0 means no run is
    /// being timed.
    /// </summary>
    private int _timeFromPreviousNoNetwork = 0;

    /// <summary>
    /// Filled by GetServerFriends and sorted by descending exp; userFriends also supplies the ids
    /// that GetHelpRequests sends and the friends achievement count.
    /// </summary>
    [HideInInspector]
    public List<JSONObject> userFriends = new List<JSONObject>();

    /// <summary>
    /// Facebook ids of the player's friends from the Graph /me/friends call, without duplicates.
    /// </summary>
    [HideInInspector]
    public List<string> userFacebookFriends = new List<string>();

    [HideInInspector]
    public List<JSONObject> randomFriends = new List<JSONObject>();

    [HideInInspector]
    public List<JSONObject> outRequests = new List<JSONObject>();

    [HideInInspector]
    public List<JSONObject> inRequests = new List<JSONObject>();

    /// <summary>
    /// Help lists replaced by GetHelpRequests; helpsToMe, friendsHelpRequests and helpRewards are
    /// sorted by descending exp.
    /// </summary>
    [HideInInspector]
    public List<JSONObject> myHelpRequests = new List<JSONObject>();

    [HideInInspector]
    public List<JSONObject> helpsToMe = new List<JSONObject>();

    [HideInInspector]
    public List<JSONObject> friendsHelpRequests = new List<JSONObject>();

    [HideInInspector]
    public List<JSONObject> helpRewards = new List<JSONObject>();

    /// <summary>
    /// True from GetFriends until OnFriendInfoReady finds no picture downloads pending.
    /// </summary>
    public bool isGettingFriendsInfo = false;

    /// <summary>
    /// User info keyed by Facebook id: Graph fields when logged in, otherwise a first_name built
    /// from the server username. Keys are only added, never replaced, so each user is fetched once
    /// per run.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, JSONObject> facebookInfo = new Dictionary<string, JSONObject>();

    /// <summary>
    /// Profile picture sprites keyed by Facebook id, added only when a download succeeds.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, Sprite> facebookPictures = new Dictionary<string, Sprite>();

    /// <summary>
    /// Number of picture coroutines started and not yet finished; OnFriendInfoReady acts only when
    /// it is back to 0.
    /// </summary>
    public int friendPhotoWatingCount = 0;

    public bool ufoSended;

    /// <summary>
    /// Set at the end of OnInitialized; TryToShowSpecialOffers returns at once before that.
    /// </summary>
    public bool purchaseInitialized = false;

    /// <summary>
    /// Limits the special offer pop-up to one attempt per run; the first TryToShowSpecialOffers
    /// call that gets past its early return clears it.
    /// </summary>
    private bool showSpecialOfferInSession = true;

    /// <summary>
    /// Sets up the singleton, chooses the starting game state and builds the prefab and sprite
    /// lookups. The state is loaded first because GetFriends and the Crashlytics level key both
    /// read it.
    /// </summary>
    private void Awake() {
        // The first GameManager becomes the instance; any later copy destroys its own game object.
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
        }

        // Keeps the manager alive across the map, friend and dungeon scene loads.
        DontDestroyOnLoad(gameObject);

        saveHolder = GameObject.Find("SaveHolder").GetComponent<SaveHolder>();

        TutorialEngine = new Engine();

        // startLoad true makes LoadGameState weigh the local file save against the server save;
        // without a start save from SaveHolder an empty string is passed instead.
        LoadGameState(saveHolder.HasStartSave ? saveHolder.startSave : string.Empty, true);
        // Stamped after loading, so it applies to whichever state was chosen.
        gameState.startTime = Helpers.GetCurrentTime();

        GameObject[] loaded_buildings = Resources.LoadAll<GameObject>("Buildings");
        foreach (GameObject building in loaded_buildings) {
            buildings.Add(building.name, building);
        }

        foreach (GameObject animal in animalList) {
            animals.Add(animal.name, animal);
        }

        foreach (Sprite image in Sprites) {
            if (_images.ContainsKey(image.name) == false) {
                _images.Add(image.name, image);
            }
        }

        // Both timers start now, so Update's first periodic friend refresh comes 600 s after
        // launch; the call below covers launch itself.
        lastFriendsTime = Helpers.GetCurrentTime();
        lastHelpRequestsTime = Helpers.GetCurrentTime();

        achievementManager = new SFAchievementManager();

        // forced is false, so the Facebook friend list is only requested when the state already
        // has a Facebook id.
        GetFriends(() => { }, false);
        Fabric.Crashlytics.Crashlytics.SetUserIdentifier(DeviceIdentifier.DeviceId);
        Fabric.Crashlytics.Crashlytics.SetKeyValue("Level", alwaysMyGameState.getUserLevel().ToString());

        SFAchievementManager.UpdateGPGSAchievements();
    }

    /// <summary>
    /// Returns the player's own state even while a friend's farm is loaded, so purchase rewards and
    /// level checks use the player's data, not the friend's.
    /// </summary>
    public GameState alwaysMyGameState {
        get {
            return atFriendsFarm ? myGameStateAtFriend : gameState;
        }
    }

    /// <summary>
    /// Subscribes to scene loads and to Fyber and Chartboost ad events; OnDisable removes the same
    /// handlers, so a disabled manager gets no ad callbacks.
    /// </summary>
    private void OnEnable() {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdNotAvailable += OnAdNotAvailable;
        FyberCallback.RequestFail += OnRequestFail;
        FyberCallback.AdStarted += OnAdStarted;
        FyberCallback.AdFinished += OnAdFinished;
        Chartboost.didCompleteRewardedVideo += OnDidCompleteRewardedVideo;
        Chartboost.didCloseRewardedVideo += OnDidCloseRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo += OnShouldDisplayRewardedVideo;
    }

    private void OnDisable() {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        FyberCallback.AdAvailable -= OnAdAvailable;
        FyberCallback.AdNotAvailable -= OnAdNotAvailable;
        FyberCallback.RequestFail -= OnRequestFail;
        FyberCallback.AdStarted -= OnAdStarted;
        FyberCallback.AdFinished -= OnAdFinished;
        Chartboost.didCompleteRewardedVideo -= OnDidCompleteRewardedVideo;
        Chartboost.didCloseRewardedVideo -= OnDidCloseRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo -= OnShouldDisplayRewardedVideo;
    }

    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
    }

    /// <summary>
    /// Builds gameState from save strings. With startLoad, the local file and the given server save
    /// are both parsed and any that is not IsNormal is dropped; if both remain, GetNewestSave
    /// chooses, and if neither does, a fresh state from an empty string is used. Without startLoad
    /// only stateSave is parsed, with the same fallback. Every path then runs DoAfterCreate and
    /// attaches new system information.
    /// </summary>
    public void LoadGameState(string stateSave = "", bool startLoad = false) {
        if (startLoad) {
            string localSave = DataSaver.LoadLocalSaveString("gameState.save");

            GameState localState = new GameState(localSave);
            GameState serverState = new GameState(stateSave);

            if (!localState.IsNormal && !serverState.IsNormal) {
                gameState = new GameState(string.Empty);
                Debug.Log("BOTH SAVES FAILED");
            }
            else if (!localState.IsNormal && serverState.IsNormal) {
                gameState = serverState;
                Debug.Log("LOCAL SAVE FAILED");
            }
            else if (localState.IsNormal && !serverState.IsNormal) {
                gameState = localState;
                Debug.Log("SERVER SAVE FAILED");
            }
            else {
                // Both valid: a local save with 1200 experience and a server save with 900 keeps
                // the local one; equal experience also keeps the local one, since it is passed
                // first.
                gameState = GetNewestSave(localState, serverState);
            }
        }
        else {
            GameState result = new GameState(stateSave);

            gameState = result.IsNormal ? result : new GameState(string.Empty);
        }
        // Runs on whichever state was chosen, including the fallback, before system info is
        // attached.
        gameState.DoAfterCreate();

        gameState.systemInfo = new SystemInfoContainer();
        gameState.systemInfo.setSystemInformation();
        Debug.Log("GameState loaded");
    }

    /// <summary>
    /// Rechecks the device rotation lock each time the app regains focus, since the setting can
    /// change while the app is in the background.
    /// </summary>
    private void OnApplicationFocus(bool haveFocus) {
        if (haveFocus) {
            ToggleAutoRotation();
        }
    }

    /// <summary>
    /// Allows rotation to either landscape side only while the Android auto-rotate setting is on;
    /// when it is off, both landscape flags become false. Only the landscape flags are changed
    /// here.
    /// </summary>
    private static void ToggleAutoRotation() {
        bool autorotateToPortraitOn = DeviceAutoRotationIsOn();
        Screen.autorotateToLandscapeLeft = autorotateToPortraitOn;
        Screen.autorotateToLandscapeRight = autorotateToPortraitOn;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    /// <summary>
    /// Reads the Android system setting accelerometer_rotation through JNI using the current Unity
    /// activity's content resolver; a value of 1 means auto-rotate is on. It relies on Android Java
    /// classes, so it needs the Android player.
    /// </summary>
    private static bool DeviceAutoRotationIsOn() {
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var systemSettings = new AndroidJavaClass("android.provider.Settings$System");
            var rotationOn = systemSettings.CallStatic<int>("getInt", activity.Call<AndroidJavaObject>("getContentResolver"), "accelerometer_rotation");

            return rotationOn == 1;
        }
    }

    /// <summary>
    /// Treats the save with the higher experience item count as newer; on a tie save1 is returned.
    /// </summary>
    private GameState GetNewestSave(GameState save1, GameState save2) {
        if (save1.getItemCount(ItemConfiguration.ITEM_EXP) > save2.getItemCount(ItemConfiguration.ITEM_EXP)) {
            Debug.Log("Save1 is newer");
            return save1;
        } else if (save2.getItemCount(ItemConfiguration.ITEM_EXP) > save1.getItemCount(ItemConfiguration.ITEM_EXP)) {
            Debug.Log("Save2 is newer");
            return save2;
        }
        else {
            Debug.Log("Save1 is newer");
            return save1;
        }
    }

    /// <summary>
    /// Runs after Awake; marking the manager ready and calling CheckReady here lets OnReady run
    /// straight away if the background or dungeon and the GUI are already ready.
    /// </summary>
    private void Start() {
        ToggleAutoRotation();

        // Keeps the device screen from dimming during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        _isReady = true;
        CheckReady();

        Debug.Log("_ID Device id " + DeviceIdentifier.DeviceId);
    }

    /// <summary>
    /// Per-frame work: back-key handling, background checks for orders, boats and UFO events, timed
    /// saves and friend refreshes, the no-network timer, and the corner-tap sequence that opens the
    /// cheats window.
    /// </summary>
    private void Update() {
        // Escape is the Android back key. It is ignored while any window is opening or closing.
        // Otherwise it closes the visible window (during a tutorial only the exit window), else
        // hides any visible panel other than AdvicePanel, else shows the exit window, whose
        // confirm action quits the app.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Debug.Log(GUI.AnyWindowIsClosing());
            Debug.Log(GUI.AnyWindowIsOpening());
            Debug.Log(GUI.CurrentVisibleWindow);
            Debug.Log(TutorialIsActive);
            if (GUI != null && !GUI.AnyWindowIsClosing() && !GUI.AnyWindowIsOpening()) {
                if (GUI.CurrentVisibleWindow != null && (!TutorialIsActive || GUI.CurrentVisibleWindow.name == "ExitWindow")) {
                    GUI.CurrentVisibleWindow.GetComponent<Window>().emptySpaceTap();
                } else if (GUI.AnyPanelIsVisibleExcept("AdvicePanel")) {
                    GUI.HideAllPanels();
                } else {
                    GUI.showWindow("ExitWindow", new List<string>() { LanguageManager.Instance.GetTextValue("exit_window_title"), LanguageManager.Instance.GetTextValue("exit_window_close"), LanguageManager.Instance.GetTextValue("exit_window_dont_close") }, Application.Quit);
                }
            }
        }

        // Runs only on the own farm after OnReady; each check is skipped while its own window is
        // open.
        if (atDungeon == false && atFriendsFarm == false && InitializationIsDone && GUI != null) {
            GameObject orders = GUI.GetWindow("Orders");
            GameObject docksWindow = GUI.GetWindow("DockWindow");
            GameObject eventWindow = GUI.GetWindow("EventWindow");

            if (orders != null && !orders.activeSelf) {
                gameState.CheckCanceledOrders(GUI.UpdateIndicatorsAction);
            }

            if (docksWindow != null && !docksWindow.activeSelf) {
                docksWindow.GetComponent<DocksWindow>().CheckBoatsForDelivery();
            }

            if (eventWindow != null && !eventWindow.activeSelf) {
                eventWindow.GetComponent<EventWindow>().CheckUFOs();
            }
        }

        // Save attempt every SAVE_INTERVAL seconds. The timer restarts even when the save is
        // skipped, so a skipped save waits another 20 s. Saves are skipped after an error, outside
        // GAME mode, or on a friend's farm.
        int now = Helpers.GetCurrentTime();
        if (now >= lastSaveTime + SAVE_INTERVAL) {
            if (wasError) {
                Debug.Log("_SAVE_ There vas error, save failed");
                Debug.Log("_SAVE_ " + errorMessage);
            }
            else if (GUI != null && GUI.currentGameMode != MainGUI.GameMode.GAME) {
                Debug.Log("_SAVE_ Not normal mode, save wait");
            }
            else if (instance.atFriendsFarm) {
                Debug.Log("_SAVE_ At neighbour");
            }
            else {
                gameState.saveGameState();
                Debug.Log("_SAVE_ Save game " + Helpers.GetCurrentTime());
            }

            lastSaveTime = Helpers.GetCurrentTime();
        }

        // GetFriends resets lastFriendsTime itself, so this fires once per 600 s.
        if (now >= lastFriendsTime + FRIENDS_UPDATE_TIME) {
            GetFriends(() => { }, false);
        }

        // Times how long the network stays unreachable while the error window exists but is
        // hidden; after more than 5 s it resets the timer and throws. A frame with the network
        // reachable resets the timer.
        if (Application.internetReachability == NetworkReachability.NotReachable && GUI != null) {
            GameObject errorWindow = GUI.GetWindow("ErrorWindow");

            if (errorWindow != null && errorWindow.activeSelf == false) {
                // 0 marks that no run is being timed, so the first unreachable frame records the
                // start.
                if (_timeFromPreviousNoNetwork == 0) {
                    _timeFromPreviousNoNetwork = Helpers.GetCurrentTime();
                }

                if (Helpers.GetCurrentTime() - _timeFromPreviousNoNetwork > 5) {      // 5 sec no connection
                    _timeFromPreviousNoNetwork = 0;

                    throw new System.Exception("No avaliable network");
                }
            }
        }
        else {
            _timeFromPreviousNoNetwork = 0;
        }

        // DO NOT CHANGE FOLLOWING LINE!!!
        if (Hash != "d11eaa1546f1c3b4c614296a52f58193") {
            return;
        }

        // Only a single-finger touch that has just ended counts as a tap; its position is in
        // screen pixels with the origin at the bottom left.
        bool touched = false;
        Vector3 position = Vector3.zero;
        if (Input.touchCount == 1) {
            Touch touch = Input.GetTouch(0);

            touched = (touch.phase == TouchPhase.Ended);
            position = touch.position;
        }

        if (touched) {
            // Each corner square measures one seventh of the longer screen side. On a 1920 by 1080
            // screen angleSize is 274, so a tap at (100, 50) is code 0 and one at (1800, 1000) is
            // code 3.
            int angleSize = Mathf.Max(Screen.width, Screen.height) / 7;

            bool topLeft = position.x <= angleSize && position.y <= angleSize;
            bool topRight = position.x >= Screen.width - angleSize && position.y <= angleSize;
            bool bottomLeft = position.x <= angleSize && position.y >= Screen.height - angleSize;
            bool bottomRight = position.x >= Screen.width - angleSize && position.y >= Screen.height - angleSize;

            int typeOfClick = -1;

            if (topLeft) {
                typeOfClick = 0;
            }
            else if (topRight) {
                typeOfClick = 1;
            }
            else if (bottomLeft) {
                typeOfClick = 2;
            }
            else if (bottomRight) {
                typeOfClick = 3;
            }

            // A tap advances only if it is the expected corner and, after the first step, lands
            // within 3 whole seconds of the previous accepted tap. Any other tap restarts the
            // sequence: the position becomes 1 if the tap is itself code 0, the first element, and
            // 0 otherwise, so a tap outside every corner (code -1) also resets it.
            if (typeOfClick >= 0 && _cheatsSequence[_currentCheatClickSequencePosition] == typeOfClick) {
                int clickTime = Mathf.FloorToInt(Time.time);

                if (_currentCheatClickSequencePosition == 0 || (_lastCheatClickTime == -1 || clickTime <= _lastCheatClickTime + 3)) {
                    _currentCheatClickSequencePosition++;
                    _lastCheatClickTime = clickTime;

                    // After all eight steps the cheats window opens if the GUI is ready, and the
                    // position restarts by the same rule; the last step is code 2, not 0, so it
                    // goes back to 0.
                    if (_currentCheatClickSequencePosition >= _cheatsSequence.Count) {
                        if (GUI != null && GUI.IsReady) {
                            GUI.showWindow("CheatsWindow");
                        }

                        _currentCheatClickSequencePosition = (_cheatsSequence[0] == typeOfClick ? 1 : 0);
                    }
                }
                else {
                    _currentCheatClickSequencePosition = (_cheatsSequence[0] == typeOfClick ? 1 : 0);
                }
            }
            else {
                _currentCheatClickSequencePosition = (_cheatsSequence[0] == typeOfClick ? 1 : 0);
            }
        }
    }

    /// <summary>
    /// Sends the server ids of userFriends and replaces the four help lists from the response, then
    /// fetches user info for the help entries with an empty callback and refreshes the indicators
    /// if the GUI is ready. It reads userFriends, so it runs after GetServerFriends has replaced
    /// that list.
    /// </summary>
    public void GetHelpRequests() {
        lastHelpRequestsTime = Helpers.GetCurrentTime();

        // Ids are read as integers and joined with commas, so friends 12 and 34 are sent as 12,34.
        List<string> friendsIds = userFriends.Select(userFriend => userFriend["id"].i.ToString()).ToList();

        ServerActions.GetHelpRequests(string.Join(",", friendsIds.ToArray()), new Action<DownloadHandler>(downloadHandler => {
            JSONObject result = new JSONObject(downloadHandler.text);

            myHelpRequests = result["my_help_requests"].list;
            helpsToMe = result["helps_to_me"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            friendsHelpRequests = result["friend_help_requests"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            helpRewards = result["help_rewards"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();

            var allRequests = new List<JSONObject>();

            allRequests.AddRange(helpsToMe);
            allRequests.AddRange(friendsHelpRequests);
            allRequests.AddRange(helpRewards);

            getFacebookUsersInfo(allRequests, () => { });

            if (GUI.IsReady) {
                GUI.UpdateIndicators();
            }
        }));
    }

    /// <summary>
    /// Starts a friend refresh. If Facebook is initialised and logged in, and the state has a
    /// Facebook id or forced is true, the Graph friend list is fetched first and its ids are passed
    /// to GetServerFriends; otherwise GetServerFriends gets null. callback runs once
    /// getFacebookUsersInfo has added user entries, not when the pictures finish.
    /// </summary>
    public void GetFriends(Action callback, bool forced = false) {
        Debug.Log("GET FRIENDS");
        isGettingFriendsInfo = true;
        lastFriendsTime = Helpers.GetCurrentTime();

        if (FB.IsInitialized && FB.IsLoggedIn) {
            if (gameState.FacebookIdIsSet || forced) {
                FB.API("/me/friends", HttpMethod.GET, result => {
                    JSONObject friendsObject = new JSONObject(result.RawResult);

                    userFacebookFriends = new List<string>();
                    // Only a non-empty data array is read and repeated ids are skipped; an empty
                    // result sends null rather than an empty id list.
                    if (friendsObject.keys.Contains("data") && friendsObject["data"].IsArray && friendsObject["data"].Count > 0) {
                        for (int i = 0; i < friendsObject["data"].list.Count; i++) {
                            if (!userFacebookFriends.Contains(friendsObject["data"].list[i]["id"].str)) {
                                userFacebookFriends.Add(friendsObject["data"].list[i]["id"].str);
                            }
                        }
                    }

                    GetServerFriends(userFacebookFriends.Count > 0 ? string.Join(",", userFacebookFriends.ToArray()) : null, callback);
                });
            }
            else {
                GetServerFriends(null, callback);
            }
        }
        else {
            GetServerFriends(null, callback);
        }
    }

    /// <summary>
    /// Sets the friends achievement counter to the number of server friends; skipped while the
    /// state has no counter.
    /// </summary>
    private void UpdateFirendsAchievement() {
        if (gameState.achievementCounter == null) return;
        gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_FRIENDS, userFriends.Count);
    }

    /// <summary>
    /// Asks the server for friend data, optionally with the Facebook ids, and replaces the four
    /// lists, each sorted by descending exp. It then fetches user info for user and random friends,
    /// passing callback on, chains GetHelpRequests and updates the achievement count.
    /// </summary>
    private void GetServerFriends(string facebookFriendsIds, Action callback) {
        ServerActions.GetFriendsInformation(facebookFriendsIds, new Action<DownloadHandler>(downloadHandler => {
            JSONObject getFriendsResult = new JSONObject(downloadHandler.text);

            userFriends = getFriendsResult["user_friends"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            randomFriends = getFriendsResult["random_friends"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            outRequests = getFriendsResult["out_requests"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            inRequests = getFriendsResult["in_requests"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();

            var allFriends = new List<JSONObject>();

            allFriends.AddRange(userFriends);
            allFriends.AddRange(randomFriends);

            getFacebookUsersInfo(allFriends, callback);

            GetHelpRequests();

            UpdateFirendsAchievement();
        }));
    }

    /// <summary>
    /// Adds a facebookInfo entry for each user not yet known and starts a picture download for it,
    /// counted in friendPhotoWatingCount. When logged in, one Graph request covers every friend
    /// with a facebook_id plus the player's own id, asking for the first name and a 200 by 200
    /// picture. Otherwise entries are built from server usernames and pictures are fetched by id.
    /// OnFriendInfoReady and callback run once the entries are added, while pictures may still be
    /// loading.
    /// </summary>
    private void getFacebookUsersInfo(List<JSONObject> friends, Action callback) {

        if (FB.IsInitialized && FB.IsLoggedIn) {
            List<string> ids = friends.Where(userFriend => !userFriend["facebook_id"].IsNull).Select(userFriend => userFriend["facebook_id"].i.ToString()).ToList();
            ids.Add(AccessToken.CurrentAccessToken.UserId);

            FB.API("/?ids=" + string.Join(",", ids.ToArray()) + "&fields=id,first_name,picture.width(200).height(200)", HttpMethod.GET, friendsResult => {
                // The raw result is unescaped before parsing; the returned object's keys are the
                // requested user ids.
                JSONObject users = new JSONObject(Regex.Unescape(friendsResult.RawResult));

                if (users.IsObject) {
                    for (int j = 0; j < users.keys.Count; j++) {
                        string key = users.keys[j];

                        if (!facebookInfo.ContainsKey(key)) {
                            // The count goes up before the coroutine starts, because
                            // StartCoroutine runs it up to its first yield at once, and it
                            // decrements straight away when no picture URL is present.
                            friendPhotoWatingCount += 1;
                            facebookInfo.Add(key, users[key]);

                            StartCoroutine(getFacebookProfilePicture(users[key]));
                        }
                    }
                }

                OnFriendInfoReady();
                callback();
            });
        }
        else {
            for (int k = 0; k < friends.Count; k++) {
                if (friends[k].HasField("facebook_id") && !friends[k]["facebook_id"].IsNull) {
                    JSONObject getUserData = new JSONObject();

                    getUserData.AddField("first_name", friends[k]["username"].str);

                    if (!facebookInfo.ContainsKey(friends[k]["facebook_id"].i.ToString())) {
                        friendPhotoWatingCount += 1;
                        facebookInfo.Add(friends[k]["facebook_id"].i.ToString(), getUserData);

                        StartCoroutine(getFacebookProfilePicture(friends[k]["facebook_id"].i.ToString()));
                    }
                }
            }

            OnFriendInfoReady();
            callback();
        }
    }

    /// <summary>
    /// Completes a friend refresh only when no picture download is pending: it clears
    /// isGettingFriendsInfo and redraws the friend panel if it is open. Each picture coroutine
    /// calls it when done, so the last one to finish triggers the redraw.
    /// </summary>
    private void OnFriendInfoReady() {
        if (friendPhotoWatingCount == 0) {
            isGettingFriendsInfo = false;

            GameObject window = instance.GUI.GetWindow("FriendPanel");
            if (window != null && window.activeSelf) {
                window.GetComponent<FriendsWindow>().DrawFriends();
            }
        }
    }

    /// <summary>
    /// Downloads the picture from the URL in the Graph user info, with backslashes removed. The
    /// sprite is stored only if the request succeeded and the id is in facebookInfo; the pending
    /// count drops on every path, including info without a picture URL.
    /// </summary>
    private IEnumerator getFacebookProfilePicture(JSONObject userInfo) {
        Debug.Log(userInfo.ToString());
        if (userInfo.HasField("picture") && userInfo["picture"].HasField("data") && userInfo["picture"]["data"].HasField("url")) {
            using (UnityWebRequest www = UnityWebRequest.GetTexture(userInfo["picture"]["data"]["url"].str.Replace("\\", string.Empty))) {
                yield return www.Send();

                if (!www.isError && facebookInfo.ContainsKey(userInfo["id"].str)) {
                    // The sprite covers the whole downloaded texture, with its pivot at the
                    // bottom-left corner (0, 0).
                    facebookPictures.Add(userInfo["id"].str, Sprite.Create(DownloadHandlerTexture.GetContent(www), new Rect(0, 0, DownloadHandlerTexture.GetContent(www).width, DownloadHandlerTexture.GetContent(www).height), new Vector2(0, 0)));
                }

                friendPhotoWatingCount -= 1;
                OnFriendInfoReady();
            } 
        }
        else {
            friendPhotoWatingCount -= 1;
            OnFriendInfoReady();
        }
    }

    /// <summary>
    /// Same as the overload above, but builds the picture address from the Facebook id alone; it is
    /// used when there is no Graph login.
    /// </summary>
    private IEnumerator getFacebookProfilePicture(string facebookId) {
        using (UnityWebRequest www = UnityWebRequest.GetTexture("https://graph.facebook.com/" + facebookId + "/picture?width=200&height=200")) {
            yield return www.Send();

            if (!www.isError && facebookInfo.ContainsKey(facebookId)) {
                facebookPictures.Add(facebookId, Sprite.Create(DownloadHandlerTexture.GetContent(www), new Rect(0, 0, DownloadHandlerTexture.GetContent(www).width, DownloadHandlerTexture.GetContent(www).height), new Vector2(0, 0)));
            }
            
            friendPhotoWatingCount -= 1;
            OnFriendInfoReady();
        }
    }

    /// <summary>
    /// Schedules a notification for finishTime if it fits a free slot: the short slot for 600 to
    /// 10800 s ahead or the long slot for 10800 to 25200 s ahead, and only if the converted hour is
    /// 8 to 22. It returns true once both slots are filled, which tells DoQuittingJobs to stop
    /// scanning that list. With now 1000 and finishTime 5000 the timer is 4000 s ahead and takes
    /// the short slot; one exactly 10800 s ahead can fill both slots in one call.
    /// </summary>
    private bool CheckNotifications(int finishTime, string title, string message) {
        if (_shortNotificationPlanned && _longNotificationPlanned) {
            return true;
        }

        int now = Helpers.GetCurrentTime();

        if (!_shortNotificationPlanned && finishTime >= now + NOTIFICATION_INTERVAL_SHORT_MINIMUM && finishTime <= now + NOTIFICATION_INTERVAL_SHORT_MAXIMUM) {
            DateTime dateTime = Helpers.UnixTimeStampToDateTime(finishTime);

            if (dateTime.Hour < 23 && dateTime.Hour > 7) {
                NotificationHelper.CreateNotification(title, message, finishTime);

                _shortNotificationPlanned = true;
            }
        }

        if (!_longNotificationPlanned && finishTime >= now + NOTIFICATION_INTERVAL_LONG_MINIMUM && finishTime <= now + NOTIFICATION_INTERVAL_LONG_MAXIMUM) {
            DateTime dateTime = Helpers.UnixTimeStampToDateTime(finishTime);

            if (dateTime.Hour < 23 && dateTime.Hour > 7) {
                NotificationHelper.CreateNotification(title, message, finishTime);

                _longNotificationPlanned = true;
            }
        }

        return _shortNotificationPlanned && _longNotificationPlanned;
    }

    /// <summary>
    /// On resume (pauseStatus false) it requests get_versions from the server, loops until the
    /// request is done and sets the server time from the reply; two specific connection errors are
    /// raised as exceptions. DoQuittingJobs then runs on both pause and resume, rescheduling
    /// notifications and saving.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus == false) {
            if (pauseStatus == false) {
               UnityWebRequest www = UnityWebRequest.Get(ServerActions.GetServerMainUrl() + "?action=get_versions");
               www.Send();
               do { } while (!www.isDone);

                if (www.isError) {
                    if (www.error == "Cannot resolve destination host") {
                        throw new System.Exception("Cannot resolve destination host");
                    }
                    else if (www.error == "Cannot connect to destination host") {
                        throw new System.Exception("Server failed");
                    }
                }
                else {
                    Debug.Log("Got versions");
                    Debug.Log(www.downloadHandler.text);
                    Versions receivedVersions = JsonUtility.FromJson<Versions>(www.downloadHandler.text);
                    Helpers.SetServerTime(receivedVersions.serverTime);
                }
            }
        }

        DoQuittingJobs();
    }

    void OnApplicationQuit() {
        DoQuittingJobs();
    }

    /// <summary>
    /// Prepares for the app leaving the foreground. It discards a building left in edit mode,
    /// clears notifications and rescans pending timers through CheckNotifications in a fixed order:
    /// seeds, trees, buildings, animals, extensions, boats, crafts, orders, then the daily bonus.
    /// Earlier lists therefore get the short and long slots first. It then schedules the five
    /// return reminders and saves unless an error, a reset, move mode or a friend's farm prevents
    /// it.
    /// </summary>
    void DoQuittingJobs() {
        if (GUI.currentGameMode == MainGUI.GameMode.EDIT) {
            GUI.DiscardBuilding();
        }

        NotificationHelper.ClearNotifications();

        // Cleared together with the notifications above, so the scan starts with both slots free.
        _shortNotificationPlanned = false;
        _longNotificationPlanned = false;

        foreach (UserSeed seed in gameState.seedsHolder.list) {
            if (CheckNotifications(seed.finishTime, LanguageManager.Instance.GetTextValue("notification_title"), GameConfiguration.GetTranslation(GameConfiguration.GetItem(seed.seedId).notification.ToString()))) {
                break;
            }
        }

        foreach (UserTree userTree in gameState.treesHolder.list) {
            // Trees whose current grow count gives no reward get no notification; otherwise the
            // message uses the notification text of the reward's valuable item.
            if (GameConfiguration.GetTreeReward(gameState.buildingsHolder.dict[userTree.userBuildingId].building_id, userTree.growCount).Count == 0) {
                continue;
            }

            if (CheckNotifications(userTree.finishTime, LanguageManager.Instance.GetTextValue("notification_title"), GameConfiguration.GetTranslation(GameConfiguration.GetItem(Helpers.GetValuableItemId<TreeRewardConfiguration>(GameConfiguration.GetTreeReward(gameState.buildingsHolder.dict[userTree.userBuildingId].building_id, userTree.growCount))).notification.ToString()))) {
                break;
            }
        }

        foreach (UserBuilding building in gameState.buildingsHolder.list) {
            if (CheckNotifications(building.finish_time, LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_building_completed"))) {
                break;
            }
        }

        foreach (UserBuilding building in gameState.buildingsHolder.list) {
            if (building.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) {
                // Animal timers live on the placed AnimalBuilding in the scene, found through
                // location.PlacedBuildings.
                AnimalBuilding animalBuilding = location.PlacedBuildings[building] as AnimalBuilding;

                if (animalBuilding != null) {
                    foreach (Animal animal in animalBuilding.animals) {
                        if (CheckNotifications(animal.userAnimal.finish_time, LanguageManager.Instance.GetTextValue("notification_title"), GameConfiguration.GetTranslation(GameConfiguration.GetAnimal(animal.userAnimal.animal_id).notification.ToString()))) {
                            break;
                        }
                    }
                }
            }
        }

        foreach (UserExtension extension in gameState.extensionsHolder.list) {
            if (CheckNotifications(extension.finishTime, LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_extension_completed"))) {
                break;
            }
        }

        foreach (UserBoat boat in gameState.boatsHolder.list) {
            if (CheckNotifications(boat.finish_time, LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_boat_returned"))) {
                break;
            }
        }

        foreach (UserBuilding building in gameState.buildingsHolder.list) {
            foreach (UserCraft craft in building.crafts) {
                if (CheckNotifications(craft.finish_time, LanguageManager.Instance.GetTextValue("notification_title"), GameConfiguration.GetTranslation(building.configuration.notification.ToString()))) {
                    break;
                }
            }
        }

        foreach (UserOrder order in gameState.ordersHolder.list) {
            if (CheckNotifications(order.cancel_finish_time, LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_new_order"))) {
                break;
            }
        }

        CheckNotifications(gameState.NextDailyBonusAt, LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_daily"));

        int now = Helpers.GetCurrentTime();

        // Each reminder passes the server date plus its day offset and its configured hour to
        // Helpers.SetDateHours, converts the result with LocalTimeToUnixTime and schedules it
        // unconditionally, outside the short and long slots.
        DateTime returnDay1Date = Helpers.SetDateHours(NOTIFICATION_DAY_1_HOURS, Helpers.GetServerDateTime().AddDays(NOTIFICATION_DAY_1));
        int returnDay1Time = Helpers.LocalTimeToUnixTime(returnDay1Date);
        NotificationHelper.CreateNotification(LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day1"), returnDay1Time);

        DateTime returnDay2Date = Helpers.SetDateHours(NOTIFICATION_DAY_2_HOURS, Helpers.GetServerDateTime().AddDays(NOTIFICATION_DAY_2));
        int returnDay2Time = Helpers.LocalTimeToUnixTime(returnDay2Date);
        NotificationHelper.CreateNotification(LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day2"), returnDay2Time);

        DateTime returnDay3Date = Helpers.SetDateHours(NOTIFICATION_DAY_3_HOURS, Helpers.GetServerDateTime().AddDays(NOTIFICATION_DAY_3));
        int returnDay3Time = Helpers.LocalTimeToUnixTime(returnDay3Date);
        NotificationHelper.CreateNotification(LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day3"), returnDay3Time);

        DateTime returnDay4Date = Helpers.SetDateHours(NOTIFICATION_DAY_4_HOURS, Helpers.GetServerDateTime().AddDays(NOTIFICATION_DAY_4));
        int returnDay4Time = Helpers.LocalTimeToUnixTime(returnDay4Date);
        NotificationHelper.CreateNotification(LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day4"), returnDay4Time);

        DateTime returnDay5Date = Helpers.SetDateHours(NOTIFICATION_DAY_5_HOURS, Helpers.GetServerDateTime().AddDays(NOTIFICATION_DAY_5));
        int returnDay5Time = Helpers.LocalTimeToUnixTime(returnDay5Date);
        NotificationHelper.CreateNotification(LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day5"), returnDay5Time);

        // The final save is skipped after an error, after a reset request, in MOVE mode, or on a
        // friend's farm.
        if (wasError) {
            Debug.Log("There was an error, close without saving");
        }
        else if (reset) {
            Debug.Log("Reset app");
        }
        else if (GUI.currentGameMode == MainGUI.GameMode.MOVE) {
            Debug.Log("It was edit mode");
        }
        else if (instance.atFriendsFarm) {
            Debug.Log("At neighbour");
        }
        else {
            gameState.saveGameState();
            Debug.Log("GameState saved");
            Debug.Log("Application ending after " + Time.time + " seconds");
        }
    }

    /// <summary>
    /// True while the tutorial engine reports any working tutorial; the back key and the special
    /// offer pop-up both check it.
    /// </summary>
    public bool TutorialIsActive {
        get {
            return TutorialEngine.HasWorkingTutorials;
        }
    }

    public bool IsReady {
        get {
            return _isReady;
        }
    }

    /// <summary>
    /// Runs OnReady when the manager, the map background and the GUI are all ready, or
    /// OnDungeonReady when a ready dungeon takes the background's place. Before that it does
    /// nothing, so it can be called again each time one of them becomes ready.
    /// </summary>
    public void CheckReady() {
        if (IsReady && background != null && background.IsReady && GUI != null && GUI.IsReady) {
            OnReady();
        }
        else if (IsReady && dungeon != null && dungeon.IsReady && GUI != null && GUI.IsReady) {
            OnDungeonReady();
        }
    }

    public void OnDungeonReady() {
        ReadyGUIUpdate();
        TutorialEngine.Process();
    }

    /// <summary>
    /// Sets the GUI for the loaded location. On the map, a building brought back from the dungeon
    /// is placed at the origin and selected in edit mode; otherwise GAME mode is set.
    /// </summary>
    private void ReadyGUIUpdate() {
        if (atDungeon) {
            GUI.normalMode.UpdateForLocation(MainGUI.LOCATION_DUNGEON);
        }
        else {
            GUI.normalMode.UpdateForLocation(MainGUI.LOCATION_MAP);

            if (buildingFromDungeon != 0) {
                GUI.setEditMode();

                UserBuilding userBuilding = gameState.buildingsHolder.dict[buildingFromDungeon];

                Building building = location.PlaceNewBuilding(userBuilding, Vector2.zero);
                background.SelectedBuilding(building);
            }
            else {
                GUI.setMode(MainGUI.GameMode.GAME);
            }
        }
    }

    /// <summary>
    /// Runs once the map and GUI are ready. It sets up the GUI, starts purchasing and ad caching,
    /// and starts the tutorial, after the daily bonus window if a bonus is due. It checks orders,
    /// boats and UFO events, then sets InitializationIsDone so Update's periodic checks begin. It
    /// finishes with indicators, the session count, hiding the Android progress overlay,
    /// achievements, load-time tracking and special offers.
    /// </summary>
    public void OnReady() {
        ReadyGUIUpdate();

        // Purchasing Init
        InitializePurchasing();

        OfferWallRequester.Create().Request();
        RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();
        Chartboost.cacheRewardedVideo(CBLocation.locationFromName("CrossPromo"));
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        AdsChest.CheckConditions();

        GUI.CheckActions();

        // When a daily bonus is due, the tutorial start is handed to the GUI's all-windows-closed
        // callback, so it begins only after the bonus window is dismissed.
        if (DailyBonusWindow.CanTakeDailyBonus()) {
            GUI.OnCloseAllWindows = () => {
                TutorialEngine.Start();
                TutorialEngine.Process();
            };

            GUI.showWindow("DailyBonusWindow");
        }
        else {
            TutorialEngine.Start();
            TutorialEngine.Process();
        }

        Debug.Log("Ready for action");

        Debug.Log(LanguageManager.Instance.CurrentlyLoadedCulture.englishName);
        Debug.Log("Push Token: " + AppMetricaPush.Instance.Token);

        gameState.CheckCanceledOrders(() => {

        });

        OrdersGenerator.CheckCount();
        BoatsGenerator.CheckBoats();
        UFOGenerator.CheckEvents();

        InitializationIsDone = true;

        GUI.UpdateIndicators();

        GUI.normalMode.diaryButton.transform.Find("Diary_Button_Book").gameObject.SetActive(true);
        GUI.normalMode.diaryButton.transform.Find("Diary_Button_Hero").gameObject.SetActive(false);
        GUI.UpdateDiaryIndicator();

        int level = gameState.getUserLevel();
        // The flying chest is hidden on a friend's farm or below
        // FlyingChest.CHEST_FLY_START_LEVEL.
        if (atFriendsFarm || level < FlyingChest.CHEST_FLY_START_LEVEL) {
            GUI.FlyingChest.SetActive(false);
        }

        if (instance.TutorialEngine.IsQuestCompleted("Tutorial_00")) {
            SoundPlayer.instance.currentBackground.Play();
        }

        GUI.UpdateGUIButtons();

        // The session count becomes the higher of PlayerPrefs and the state and is written back to
        // both; 12 in PlayerPrefs and 9 in the state gives 12.
        int sessionNums = PlayerPrefs.GetInt("sessionNums");
        gameState.SessionNum = Math.Max(gameState.SessionNum, sessionNums);
        PlayerPrefs.SetInt("sessionNums", gameState.SessionNum);

        // Calls hideProgress on the current Android activity through JNI.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("hideProgress");

        gameState.achievementCounter.SetCalculatableCounts();

        achievementManager.UpdateBuildingIndicator();

        AnalyticsProcessor.TrackAppLoadTime();

        // Offers are generated before the show attempt; TryToShowSpecialOffers still waits for
        // purchasing, and OnInitialized calls it again.
        GenerateSpecialOffers();

        TryToShowSpecialOffers();

        NotificationHelper.ClearOldNotifications();
    }

    /// <summary>
    /// Registers each item pack as a consumable product under its numeric id as text, and each
    /// subscription under its string id. Store-specific ids are added only when set, so a pack
    /// without a Google id has no Google Play mapping. UnityPurchasing then calls OnInitialized or
    /// OnInitializeFailed on this object.
    /// </summary>
    public void InitializePurchasing() {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        List<ItemPackConfiguration> itemPacks = GameConfiguration.itemPackConfiguration.list;

        foreach (ItemPackConfiguration itemPack in itemPacks) {
            Debug.Log(string.Format("TRY TO ADD ITEM PACK {0} with google id {1} apple id {2}", itemPack.id, itemPack.google_id, itemPack.apple_id));

            IDs idsConfig = new IDs();

            if (!string.IsNullOrEmpty(itemPack.google_id)) {
                idsConfig.Add(itemPack.google_id, "GooglePlay");
            }

            if (!string.IsNullOrEmpty(itemPack.apple_id)) {
                idsConfig.Add(itemPack.apple_id, "AppleAppStore");
            }

            builder.AddProduct(itemPack.id.ToString(), ProductType.Consumable, idsConfig);
        }

        List<SubscriptionConfiguration> subscriptions = GameConfiguration.subscriptionConfiguration.list;

        foreach (SubscriptionConfiguration subscription in subscriptions) {
            Debug.Log(string.Format("TRY TO ADD SUBSCRIPTION {0} with google id {1} apple id {2}", subscription.stringId, subscription.google_id, subscription.apple_id));

            IDs idsConfig = new IDs();

            if (!string.IsNullOrEmpty(subscription.apple_id)) {
                idsConfig.Add(subscription.apple_id, "AppleAppStore");
            }

            if (!string.IsNullOrEmpty(subscription.google_id)) {
                idsConfig.Add(subscription.google_id, "GooglePlay");
            }

            builder.AddProduct(subscription.stringId, ProductType.Subscription, idsConfig);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Keeps the store controller, then checks every product that has a receipt. Receipts that fail
    /// validation are skipped; the rest, matched to a user subscription by Google product id,
    /// either mark it active or deactivate it. If none ends up active, all subscriptions are
    /// deactivated. It ends by marking purchasing ready and trying the special offer pop-up.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        StoreController = controller;
        StoreExtensions = extensions;

        Debug.Log("_PURCHASE ON INITIALIZED");

        bool hasActiveSubscription = false;

        // Receipts are validated against the Google Play and Apple tangle data for this app's
        // identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        // Iterate over all of supported subscriptions
        foreach (Product item in controller.products.all) {
            GooglePurchaseData purchaseData = new GooglePurchaseData(item.receipt);

            if (item.hasReceipt) {
                try {
                    validator.Validate(item.receipt);
                }
                catch (IAPSecurityException) {
                    Debug.Log("_PURCHASE invalid receipt, skipping " + item.definition.id);
                    continue;
                }

                Debug.Log("_PURCHASE autoRenewing " + purchaseData.json.autoRenewing);
                Debug.Log("_PURCHASE orderId " + purchaseData.json.orderId);
                Debug.Log("_PURCHASE packageName " + purchaseData.json.packageName);
                Debug.Log("_PURCHASE productId " + purchaseData.json.productId);
                Debug.Log("_PURCHASE purchaseTime " + purchaseData.json.purchaseTime);
                Debug.Log("_PURCHASE purchaseState " + purchaseData.json.purchaseState);

                UserSubscription subscription = gameState.GetSubscriptionByGoogleId(purchaseData.json.productId);

                // purchaseTime is read as milliseconds: its last three digits are cut to get
                // seconds, so a length of at least four is needed; 12345678 gives 12345. duration
                // is in days, so 30 gives 2592000 s.
                if (subscription != null && purchaseData.json.purchaseTime.Length > 3) {
                    bool autoRenewing = bool.Parse(purchaseData.json.autoRenewing);
                    int purchaseTime = Int32.Parse(purchaseData.json.purchaseTime.Substring(0, purchaseData.json.purchaseTime.Length - 3));
                    int endTime = subscription.configuration.duration * 24 * 60 * 60;
                    bool subscriptionHasFinished = purchaseTime + endTime < Helpers.GetCurrentTime();

                    bool isPurchased = Int32.Parse(purchaseData.json.purchaseState) == 0;
                    // Counts as cancelled when the purchase state is not 0, or when it is not
                    // auto-renewing and the paid period has run out; an auto-renewing purchase in
                    // state 0 stays active however much time has passed.
                    bool isCanceled = !isPurchased || (autoRenewing ? false : subscriptionHasFinished);

                    if (isCanceled) {
                        gameState.DeactivateSubscriptionByGoogleId(subscription.configuration.google_id);
                    } else {
                        subscription.isAcitve = true;
                        hasActiveSubscription = true;
                    }
                }
            }
        }

        if (!hasActiveSubscription) {
            gameState.DeactivateAllSubscriptions();
        }

        purchaseInitialized = true;
        TryToShowSpecialOffers();
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("IAP FAIL " + error);
    }

    /// <summary>
    /// Validates the receipt and collects the product ids it contains; an invalid receipt grants
    /// nothing. Ids containing subscription activate the matching subscription, and ids matching an
    /// item pack's Google id grant the pack's results for the player's level, add to the payment
    /// totals and mark the latest matching action as taken. Each id is sent to analytics, and the
    /// purchase is reported Complete to the store.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        bool validPurchase = true; // Presume valid for platforms with no R.V.

        List<string> transactions = new List<string>();
        string isoCurrencyCode = string.Empty;
        decimal localizedPrice = new decimal(0);

        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);

            // For informational purposes, we list the receipt(s)
            Debug.Log("Receipt is valid. Contents:");
            isoCurrencyCode = e.purchasedProduct.metadata.isoCurrencyCode;
            localizedPrice = e.purchasedProduct.metadata.localizedPrice;

            foreach (IPurchaseReceipt productReceipt in result) {
                transactions.Add(productReceipt.productID);

                Debug.Log(productReceipt.productID);
            }

        }
        catch (IAPSecurityException) { // Invalid receipt
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        if (validPurchase) {
            foreach (string id in transactions) {
                Debug.Log("Trying to process " + id);

                bool isLive = id.Contains("subscription");
                string itemPurchaseType = string.Empty;
                string currencyType = string.Empty;
                int price = 0;

                if (isLive) {
                    itemPurchaseType = "Subscription";
                    gameState.ActivateSubscriptionByGoogleId(id);

                    UpdateBank();
                }
                else if (GameConfiguration.itemPackConfiguration.list.Any(itemPackConfiguration => itemPackConfiguration.google_id == id)) {
                    // Results are filtered by the player's level against each row's inclusive
                    // minimum and maximum level, so level 10 matches a 5 to 15 row but not an 11
                    // to 20 row.
                    int userLevel = alwaysMyGameState.getUserLevel();

                    ItemPackConfiguration itemPack = GameConfiguration.itemPackConfiguration.list.Where(itemPackConfiguration => itemPackConfiguration.google_id == id).ToList()[0];

                    Debug.Log("Processing " + id);

                    if (itemPack.IsSpecialOffer) {
                        gameState.boughtSpecialOffers.Add(itemPack.id);
                    }

                    List<ItemPackResultConfiguration> results = GameConfiguration.itemPackResultConfiguration.list.Where(itemPackResult => itemPackResult.item_pack_id == itemPack.id && userLevel >= itemPackResult.min_user_level && userLevel <= itemPackResult.max_user_level).ToList();

                    alwaysMyGameState.AddItems(results, "Bank", itemPack.id);

                    FlyingIcon.AnimateIcons(results, GUI.normalMode.transform);
                    // PaySum and price both use the pack cost's item_count times 100, rounded;
                    // 4.99 gives 499.
                    alwaysMyGameState.PaySum += Mathf.RoundToInt(GameConfiguration.itemPackCostConfiguration.list.Where(itemPackCost => itemPackCost.item_pack_id == itemPack.id).ToList()[0].item_count * 100);

                    alwaysMyGameState.PayCount++;
                    Debug.Log("Pay sum: " + alwaysMyGameState.PaySum + " Pay count: " + alwaysMyGameState.PayCount);
                    price = Mathf.RoundToInt(GameConfiguration.itemPackCostConfiguration.list.Where(itemPackCost => itemPackCost.item_pack_id == itemPack.id).ToList()[0].item_count * 100);
                    itemPurchaseType = itemPack.action_type != 0 ? "Action" : "Bank";
                    currencyType = results[0].item_id == 3 ? "Crystal" : "Coins";

                    // Among actions with the pack's id, only the one finishing last is marked as
                    // taken.
                    List<UserAction> actions = alwaysMyGameState.actionsHolder.list.Where(userAction => userAction.action_id == itemPack.id).OrderByDescending(userAction => userAction.finish_time).ToList();

                    if (actions.Count > 0) {
                        actions[0].get = 1;
                    }

                    GUI.normalMode.UpdateActionBadge();
                    UpdateBank();
                }

                AnalyticsProcessor.TrackPurchase(isoCurrencyCode, localizedPrice, price, currencyType, itemPurchaseType, id);
            }
        }

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {

    }

    /// <summary>
    /// Keeps a rewarded video offer when Fyber reports one and rechecks the ads chest conditions.
    /// </summary>
    private void OnAdAvailable(Ad ad) {
        Debug.Log("Fyber OnAdAvailable");
        if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
            Debug.Log("Fyber Has Rewarded Video");
            FyberVideo = ad;
            AdsChest.CheckConditions();
        }
    }

    private void OnAdNotAvailable(AdFormat adFormat) {
        Debug.Log("Fyber OnAdNotAvailable");
        if (adFormat == AdFormat.REWARDED_VIDEO) {
            FyberVideo = null;
        }
    }

    /// <summary>
    /// After a failed request, a new rewarded video request is made with the same options as in
    /// OnReady.
    /// </summary>
    private void OnRequestFail(RequestError error) {
        Debug.Log("Fyber OnRequestError: " + error.Description);
        RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();
    }

    /// <summary>
    /// When a Fyber rewarded video starts, mutes any sounds and music that were on and records that
    /// in the BeforeAd flags; OnAdFinished switches them back on.
    /// </summary>
    private void OnAdStarted(Ad ad) {
        if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
            Debug.Log("Rewarded video started");
            FyberVideo = null;

            if (gameState.SoundsEnabled) {
                SoundEnabledBeforeAd = true;
                SoundPlayer.instance.SetSoundsEnabled(false);
            }

            if (gameState.MusicEnabled) {
                MusicEnabledBeforeAd = true;
                SoundPlayer.instance.SetMusicEnabled(false);
            }
        }
    }

    /// <summary>
    /// Requests the next rewarded video, runs the ad reward callback only for status OK with the
    /// message CLOSE_FINISHED, then restores sound and music.
    /// </summary>
    private void OnAdFinished(AdResult result) {
        if (result.AdFormat == AdFormat.REWARDED_VIDEO) {
            Debug.Log("Rewarded video closed with result: " + result.Status + " and message: " + result.Message);
            RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();

            if (result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED") {
                AdsHelpers.InvokeCallback();
            }

            if (SoundEnabledBeforeAd) {
                SoundPlayer.instance.SetSoundsEnabled(true);
            }

            if (MusicEnabledBeforeAd) {
                SoundPlayer.instance.SetMusicEnabled(true);
            }
        }
    }

    /// <summary>
    /// Chartboost completion runs the same reward callback as a finished Fyber video; sound is
    /// restored separately when the video closes.
    /// </summary>
    private void OnDidCompleteRewardedVideo(CBLocation location, int reward) {
        AdsHelpers.InvokeCallback();
    }

    private void OnDidCloseRewardedVideo(CBLocation location) {
        if (SoundEnabledBeforeAd) {
            SoundPlayer.instance.SetSoundsEnabled(true);
        }

        if (MusicEnabledBeforeAd) {
            SoundPlayer.instance.SetMusicEnabled(true);
        }
    }

    /// <summary>
    /// Called by Chartboost before it shows a rewarded video; mutes sound and music the same way as
    /// OnAdStarted and returns true so the video is shown.
    /// </summary>
    private bool OnShouldDisplayRewardedVideo(CBLocation location) {
        if (gameState.SoundsEnabled) {
            SoundEnabledBeforeAd = true;
            SoundPlayer.instance.SetSoundsEnabled(false);
        }

        if (gameState.MusicEnabled) {
            MusicEnabledBeforeAd = true;
            SoundPlayer.instance.SetMusicEnabled(false);
        }

        return true;
    }

    /// <summary>
    /// Hands a new UserBuilding for the configuration to the background for placement and marks it
    /// as not coming from storage.
    /// </summary>
    public void CreateNewBuilding(BuildingConfiguration building) {
        fromStorage = false;
        UserBuilding userBuilding = new UserBuilding(building, 0, 0);

        background.SelectNewBuilding(userBuilding);
    }

    /// <summary>
    /// Takes a stored building of the same group type from the state and hands it to the background
    /// for placement.
    /// </summary>
    public void PlaceFromStorage(BuildingConfiguration building) {
        fromStorage = true;
        UserBuilding userBuilding = gameState.GetStorageBuilding(building.group_type);

        background.SelectNewBuilding(userBuilding);
    }

    /// <summary>
    /// Switches the loaded farm and reloads the main scene. Going from the own farm to a friend
    /// keeps the own state in myGameStateAtFriend before loading the friend's save; moving between
    /// friends keeps the state already stored there. Returning home loads save but then restores
    /// the stored state and clears it. InitializationIsDone is cleared, so Update waits for the
    /// next OnReady.
    /// </summary>
    public void changeUser(string userId, JSONObject userObject, string save, bool isNeigbour) {
        if (isNeigbour && !atFriendsFarm) {
            myGameStateAtFriend = gameState;
        }

        atDungeon = false;
        atFriendsFarm = isNeigbour;
        friendId = isNeigbour ? userId : null;
        friendObject = isNeigbour ? userObject : null;

        LoadGameState(save);

        if (isNeigbour == false) {
            gameState = myGameStateAtFriend;
            myGameStateAtFriend = null;
        }

        InitializationIsDone = false;
        SceneManager.LoadScene(MAIN_SCENE);
    }

    public void GoToDungeon() {
        StartCoroutine(OnGoToDungeon());
    }

    /// <summary>
    /// Clears InitializationIsDone, shows the transition window and fades the sound, waits one
    /// second, then sets atDungeon and loads the dungeon scene.
    /// </summary>
    private IEnumerator OnGoToDungeon() {
        InitializationIsDone = false;

        GUI.showWindow("DungeonVisit", true);
        SoundPlayer.instance.FadeVolume(false);

        yield return new WaitForSeconds(1);

        atDungeon = true;
        SceneManager.LoadScene(DUNGEON_SCENE);
    }

    public void GoToMainScene() {
        GoToMainScene(0);
    }

    /// <summary>
    /// userBuildingId 0 means no building is brought back; the parameterless overload passes 0.
    /// </summary>
    public void GoToMainScene(int userBuildingId) {
        StartCoroutine(OnGoToMainScene(userBuildingId));
    }

    /// <summary>
    /// Like OnGoToDungeon in reverse: records the building for ReadyGUIUpdate before the one-second
    /// wait, then clears atDungeon and loads the map scene.
    /// </summary>
    private IEnumerator OnGoToMainScene(int userBuildingId) {
        InitializationIsDone = false;

        GUI.showWindow("DungeonVisit", false);

        buildingFromDungeon = userBuildingId;
        SoundPlayer.instance.FadeVolume(false);

        yield return new WaitForSeconds(1);

        atDungeon = false;
        SceneManager.LoadScene(MAIN_SCENE);
    }

    /// <summary>
    /// Runs action after delay seconds on this object's coroutine, which stops if the manager is
    /// destroyed or its game object is deactivated first.
    /// </summary>
    public void MakeActionWithDelay(int delay, System.Action action) {
        StartCoroutine(makeAction(delay, action));
    }

    IEnumerator makeAction(int delay, System.Action action) {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// Drag threshold computed on first use as 0.5% of the screen width (5.4 px on a 1080-wide
    /// screen) and kept afterwards, even if the screen size changes.
    /// </summary>
    private static float _moveDelta = 0;

    public static float MoveDelta {
        get {
            if (_moveDelta == 0) {
                _moveDelta = Screen.width * 0.005f; // 0.5% of screen width
            }

            return _moveDelta;
        }
    }

    /// <summary>
    /// Logs a warning for a missing name, then the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    public Sprite GetImage(string imageName) {
        if (!_images.ContainsKey(imageName)) {
            Debug.LogWarning("Image is missing: " + imageName);
        }

        return _images[imageName];
    }

    /// <summary>
    /// Regenerates offers once more than time_special seconds have passed since the last generation
    /// and schedules UpdateSpecialOffers a full period later; otherwise it schedules it for the
    /// remaining time. UpdateSpecialOffers calls back here, which keeps the cycle going. With
    /// time_special 3600, last generation at 1000 and now 2000, nothing is regenerated and the
    /// delay is 2600 s.
    /// </summary>
    public void GenerateSpecialOffers() {
        int updateTime = Convert.ToInt32(GameConfiguration.GetCustomVariable("time_special"));
        bool canGenerate = (Helpers.GetCurrentTime() - gameState.specialOfferGenerateTime > updateTime);

        if (canGenerate) {
            gameState.specialOfferGenerateTime = Helpers.GetCurrentTime();

            gameState.specialOffers = SpecialOffersGenerator.Generate();
            gameState.specialOfferShown = false;

            Invoke("UpdateSpecialOffers", updateTime);
        }
        else {
            int delay = gameState.specialOfferGenerateTime + updateTime - Helpers.GetCurrentTime();
        
            Invoke("UpdateSpecialOffers", delay);
        }
    }

    public void UpdateSpecialOffers() {
        GenerateSpecialOffers();
        UpdateBank();
    }

    /// <summary>
    /// Redraws the bank slots only while the bank window is open.
    /// </summary>
    public void UpdateBank() {
        GameObject window = GUI.GetWindow("Bank");

        if (window != null && window.activeSelf) {
            window.GetComponent<BankWindow>().RedrawSlots();
        }
    }

    /// <summary>
    /// Time when the current offers expire and GenerateSpecialOffers replaces them.
    /// </summary>
    public int NextSpecialOffersTime {
        get {
            int updateTime = Convert.ToInt32(GameConfiguration.GetCustomVariable("time_special"));

            return (gameState.specialOfferGenerateTime + updateTime);
        }
    }

    /// <summary>
    /// Returns null until the store has initialised.
    /// </summary>
    public Product GetPurchaseProduct(string productId) {
        return StoreController == null ? null : StoreController.products.WithID(productId);
    }

    /// <summary>
    /// Queues one random unbought offer pop-up, at most once per run. It returns early until
    /// purchasing is ready and offers exist, and the first call past that point clears
    /// showSpecialOfferInSession whether or not it shows a pop-up. A pop-up also needs level 8 or
    /// higher, no active tutorial, the own farm and offers not yet marked as shown.
    /// </summary>
    public void TryToShowSpecialOffers() {
        if (!purchaseInitialized || gameState.specialOffers == null) {
            return;
        }

        bool isAvaliable = gameState.getUserLevel() >= 8;

        List<ItemPackConfiguration> availableSpecialOffers = new List<ItemPackConfiguration>();

        foreach (ItemPackConfiguration specialOffer in gameState.specialOffers) {
            if (!specialOffer.IsBought) {
                availableSpecialOffers.Add(specialOffer);
            }
        }

        if (!atFriendsFarm) {
            if (isAvaliable && !TutorialIsActive && availableSpecialOffers.Count > 0 && !gameState.specialOfferShown && showSpecialOfferInSession) {
                // Random.Range with int bounds excludes the maximum, so with 3 offers the index is
                // 0, 1 or 2.
                int index = UnityEngine.Random.Range(0, availableSpecialOffers.Count);
                ItemPackConfiguration specialOffer = availableSpecialOffers[index];

                GUI.QueueWindow("PopUp_Pack", specialOffer.id);
            }
        }

        showSpecialOfferInSession = false;
    }
}
