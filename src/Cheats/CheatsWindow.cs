/*
 * Builds a debug panel of buttons. Each button runs an action that edits the in-memory game state,
 * moves event and UFO timers, logs generated orders or boats, or wipes saves. Init fills a
 * label-to-action dictionary, clones a hidden template button once per entry, and pauses the
 * tutorial while the panel is open; closeWindow resumes it. Most actions are static and reach
 * shared state through the game manager singleton and the static game configuration. Changing
 * server and resetting both delete the local save file, and the reset path also flags the manager
 * for reset and asks the server to delete its copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CheatsWindow : Window
{
	public CheatsWindow()
	{
	}

    private GameObject _buttonsContainer;
    /// <summary>
    /// Template button that Init clones for each cheat. Awake hides it, so only the clones are
    /// shown.
    /// </summary>
    private GameObject _buttonExample;
    private Text _userId;
    /// <summary>
    /// Set by ResetGame so repeated taps start only one delete coroutine. It is never cleared,
    /// because that coroutine ends by quitting the application.
    /// </summary>
    private bool _isResetting;

    private void Awake()
    {
        // Children are found by fixed hierarchy paths. If a path is missing, Find returns null and
        // the gameObject or GetComponent access throws here.
        _buttonsContainer = transform.Find("ButtonsContainer").gameObject;
        _buttonExample = transform.Find("ButtonsContainer/Button").gameObject;
        _buttonExample.SetActive(false);
        _userId = transform.Find("UserId").GetComponent<Text>();
    }
	


    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        _userId.text = DeviceIdentifier.DeviceId;
        // Labels are dictionary keys, so every label must be unique; a repeated label makes Add
        // throw before any button is built.
        Dictionary<string, Action> cheats = new Dictionary<string, Action>();
        
        // Servers
        int serverId = PlayerPrefs.GetInt("SuperFarm/Servers/ServerId", 1);
        // Buttons appear only for servers other than the stored one, which defaults to 1 when
        // nothing is stored. For example, a stored id of 2 yields buttons for servers 1 and 3.
        if (serverId != 1) cheats.Add("На сервер 1", () => { ChangeServer(1); });
        if (serverId != 2) cheats.Add("На сервер 2", () => { ChangeServer(2); });
        if (serverId != 3) cheats.Add("На сервер ТЕСТ", () => { ChangeServer(3); });

        
        // User items
        cheats.Add("Уровень +1", Plus1Level);
        cheats.Add("Уровень +5", Plus5Level);
        cheats.Add("Уровень +10", Plus10Level);
        // Experience, coin and gem buttons all go through AddUserItem with a fixed amount.
        cheats.Add("Опыт +10", () => { AddUserItem((int)ItemType.Experience, 10); });
        cheats.Add("Опыт +100", () => { AddUserItem((int)ItemType.Experience, 100); });
        cheats.Add("Опыт +1000", () => { AddUserItem((int)ItemType.Experience, 1000); });
        cheats.Add("Опыт +10000", () => { AddUserItem((int)ItemType.Experience, 10000); });
        cheats.Add("Монеты +100", () => { AddUserItem((int)ItemType.Gold, 100); });
        cheats.Add("Монеты +1000", () => { AddUserItem((int)ItemType.Gold, 1000); });
        cheats.Add("Монеты +10000", () => { AddUserItem((int)ItemType.Gold, 10000); });
        cheats.Add("Монеты +100000", () => { AddUserItem((int)ItemType.Gold, 100000); });
        cheats.Add("Кристаллы +10", () => { AddUserItem((int)ItemType.Gem, 10); });
        cheats.Add("Кристаллы +100", () => { AddUserItem((int)ItemType.Gem, 100); });
        cheats.Add("Кристаллы +1000", () => { AddUserItem((int)ItemType.Gem, 1000); });
        cheats.Add("Кристаллы +10000", () => { AddUserItem((int)ItemType.Gem, 10000); });

        // Rooms
        cheats.Add("Открыть комнаты", OpenAllRooms);
        cheats.Add("Закрыть комнаты", CloseAllRooms);
        
        // Warehouse
        cheats.Add("+1 предмет в бункер", CollectOneEachItems);
        cheats.Add("+5 предметов в бункер", CollectAllItems);
        cheats.Add("-ВСЕ из бункера", UntakeAllItems);
        cheats.Add("- награды из бункера", UntakeAllRewards);
        
        // Orders
        cheats.Add("Логировать заказы", CheckOrders);
        cheats.Add("Перегенерировать заказы", RegenerateOrders);
        cheats.Add("Проверить заказы", OnlyCheckOrders);
        cheats.Add("Стоп старт. заказы", StopStart);
        
        // Event
        cheats.Add("Логировать ЛТ", GenerageUFO);
        cheats.Add("Уск. ЛТ до Т-10", SkipUfoToMinus10);
        cheats.Add("Уск. ожидание ЛТ до Т-10", SkipUfoWaitMinus10);
        cheats.Add("Уск. ожидание эвента до Т-10", SkipEventWaitToMinus10);
        
        // Boats
        cheats.Add("Перегенерировать лодки", RegenerageBoats);
		
		// Notifications
		cheats.Add("Нотификация +10 сек", SendNotification);
        
        // Tutorial
        cheats.Add("Краш", CauseCrash);
        cheats.Add("Пропустить тутор", SkipTutorial);
        
        // Reset
        cheats.Add("СБРОС", ResetGame);
        
        
        ///////////////////////////////////////
        // Create buttons
        
        Helpers.RemoveAllInactiveChildren(_buttonsContainer);
        // Each entry produces one clone parented under the container, with the entry's key as its
        // label text and its action as the click handler.
        foreach (KeyValuePair<string, Action> cheat in cheats)
        {
            GameObject cheatButton = Instantiate(_buttonExample, _buttonsContainer.transform);
            cheatButton.SetActive(true);
            cheatButton.transform.Find("Text").GetComponent<Text>().text = cheat.Key;
            // The listener captures this local, so each button invokes its own entry's action.
            Action tempAction = cheat.Value;
            cheatButton.GetComponent<Button>().onClick.AddListener(() => { tempAction(); });
        }
        
        
        // The tutorial is paused and its arrow and popup are removed while the panel is open.
        // closeWindow undoes only the pause.
        GameManager.instance.TutorialEngine.TutorialIsPaused = true;
        TutorialBase.RemoveArrow();
        GameManager.instance.GUI.HideTutorialPopup();
    }

    public override void closeWindow(bool immediately = false) {
        GameManager.instance.TutorialEngine.TutorialIsPaused = false;
        base.closeWindow(immediately);
    }

    /// <summary>
    /// Throws on purpose, so crash handling can be exercised from the panel.
    /// </summary>
    public static void CauseCrash()
    {
        throw new Exception("Custom crush");
    }
    
    public static void SendNotification()
    {
        // The notification time is 10 past the value returned by GetCurrentTime.
        NotificationHelper.CreateNotification("Test title", "Test text", Helpers.GetCurrentTime() + 10);
    }

    /// <summary>
    /// Makes the current UFO finish 10 after now, with its cooldown ending one fly time later. With
    /// now = 1000 and a fly time of 60, finish is 1010 and cooldown end is 1070. Once the event
    /// holds UfoCount or more UFOs, the event end is pulled to that finish.
    /// </summary>
    public static void SkipUfoToMinus10()
    {
        UserEvent currentEvent = GameManager.instance.gameState.GetCurrentEvent();
        UserUfo currentUfo = GameManager.instance.gameState.GetCurrentUfo(currentEvent);
        
        currentUfo.finish_time = Helpers.GetCurrentTime() + 10;
        currentUfo.cooldown_end_time = currentUfo.finish_time + (int)UFOGenerator.UfoFlyTime;

        if (currentEvent.ufos.Count >= UFOGenerator.UfoCount)
        {
            currentEvent.end_time = currentUfo.finish_time;
        }
    }

    /// <summary>
    /// Ends the current UFO's cooldown 10 after now, then reschedules the last UFO in the list:
    /// start at now + 10, finish one stay time later, cooldown end one fly time after that. When
    /// the current UFO is also the last one, the later assignment replaces the cooldown set first.
    /// </summary>
    public static void SkipUfoWaitMinus10()
    {
        UserEvent currentEvent = GameManager.instance.gameState.GetCurrentEvent();
        UserUfo currentUfo = GameManager.instance.gameState.GetCurrentUfo(currentEvent);

        currentUfo.cooldown_end_time = Helpers.GetCurrentTime() + 10;
        
        currentEvent.ufos.Last().start_time = Helpers.GetCurrentTime() + 10;
        currentEvent.ufos.Last().finish_time = currentEvent.ufos.Last().start_time + (int)UFOGenerator.UfoStayTime;
        currentEvent.ufos.Last().cooldown_end_time = currentEvent.ufos.Last().finish_time + (int)UFOGenerator.UfoFlyTime;


        if (currentEvent.ufos.Count >= UFOGenerator.UfoCount)
        {
            currentEvent.end_time = currentEvent.ufos.Last().finish_time;
        }
    }

    public static void SkipEventWaitToMinus10()
    {
        // Uses the last event in the list, not GetCurrentEvent.
        UserEvent currentEvent = GameManager.instance.gameState.userEvents.list.Last();
        // Back-dates the start so that start plus the configured cooldown equals now + 10. With
        // now = 1000 and a cooldown of 3600, start becomes -2590.
        currentEvent.start_time = Helpers.GetCurrentTime() - Convert.ToInt32(GameConfiguration.GetCustomVariable("event_cooldown_time")) + 10;
    }

    public static void SkipTutorial()
    {
        GameManager.instance.TutorialEngine.FinishAllTutorials();
    }
    
    public static void Plus1Level()
    {
        int userLevel = GameManager.instance.gameState.getUserLevel();
        // Adds the gap between the next level's experience threshold and current experience. With
        // 250 experience and a threshold of 400, it adds 150. A target level missing from the
        // table makes the lookup throw, and nothing is added.
        int experienceNeeded = GameConfiguration.levels.dict[userLevel + 1].exp - GameManager.instance.gameState.getItemCount((int)ItemType.Experience);
        AddUserItem((int)ItemType.Experience, experienceNeeded);
    }
    
    public static void Plus5Level()
    {
        int userLevel = GameManager.instance.gameState.getUserLevel();
        // Same computation as Plus1Level, aiming five levels up.
        int experienceNeeded = GameConfiguration.levels.dict[userLevel + 5].exp - GameManager.instance.gameState.getItemCount((int)ItemType.Experience);
        AddUserItem((int)ItemType.Experience, experienceNeeded);
    }
    
    public static void Plus10Level()
    {
        int userLevel = GameManager.instance.gameState.getUserLevel();
        // Same computation as Plus1Level, aiming ten levels up.
        int experienceNeeded = GameConfiguration.levels.dict[userLevel + 10].exp - GameManager.instance.gameState.getItemCount((int)ItemType.Experience);
        AddUserItem((int)ItemType.Experience, experienceNeeded);
    }
    
    public static void AddUserItem(int itemId, int itemCount)
    {
        // Wraps the single grant in a list. The same list feeds both the state update and the
        // flying-icon animation.
        var items = new List<UserOrderResult>
        {
            new UserOrderResult
            {
                item_id = itemId,
                item_count = itemCount
            }
        };
        
        // The grant is recorded with the source label "Unknown".
        GameManager.instance.gameState.AddItems(items, "Unknown");
        FlyingIcon.AnimateIcons(items, GameManager.instance.GUI.normalMode.transform);
    }

    public static void OpenAllRooms()
    {
        foreach (UserRoom userRoom in GameManager.instance.gameState.roomsHolder.list)
        {
            // Only the status field changes; no other room data is touched.
            userRoom.status = UserRoom.STATUS_OPENED;
        }
    }
    
    public static void CloseAllRooms()
    {
        foreach (UserRoom userRoom in GameManager.instance.gameState.roomsHolder.list)
        {
            userRoom.status = UserRoom.STATUS_CLOSED;
        }
    }
    
    public static void CollectOneEachItems()
    {
        // Adds every item configured for every room to the warehouse using addWarehouse's default
        // count. CollectAllItems repeats this with a count of 5.
        foreach (RoomConfiguration roomConfiguration in GameConfiguration.roomConfiguration.list)
        {
            List<ItemConfiguration> items = GameConfiguration.GetRoomItems(roomConfiguration.id);
            foreach (ItemConfiguration itemConfiguration in items)
            {
                GameManager.instance.gameState.addWarehouse(itemConfiguration.id);
            }
        }
    }
    
    public static void CollectAllItems()
    {
        foreach (RoomConfiguration roomConfiguration in GameConfiguration.roomConfiguration.list)
        {
            List<ItemConfiguration> items = GameConfiguration.GetRoomItems(roomConfiguration.id);
            foreach (ItemConfiguration itemConfiguration in items)
            {
                GameManager.instance.gameState.addWarehouse(itemConfiguration.id, 5);
            }
        }
    }
    
    public static void UntakeAllItems()
    {
        foreach (RoomConfiguration roomConfiguration in GameConfiguration.roomConfiguration.list)
        {
            List<ItemConfiguration> items = GameConfiguration.GetRoomItems(roomConfiguration.id);
            foreach (ItemConfiguration itemConfiguration in items)
            {                
                // Decreases each room item's warehouse entry by the count getItemCount reports for
                // that id.
                GameManager.instance.gameState.decreaseWarehouse(itemConfiguration.id, GameManager.instance.gameState.getItemCount(itemConfiguration.id));
            }
        }
    }
    
    public static void UntakeAllRewards()
    {
        // Deletes every collection reward in the state's reward holder.
        List<UserCollectionReward> rewards = GameManager.instance.gameState.collectionRewards.list;
        foreach (UserCollectionReward reward in rewards)
        {
            GameManager.instance.gameState.collectionRewards.delete(reward);
        }
    }
    
    public static void CheckOrders()
    {
        // Logs the current order count beside the level's orders_max, then each order numbered
        // from 1.
        Debug.Log($"Current orders: {GameManager.instance.gameState.ordersHolder.list.Count} Max: {GameConfiguration.levels.dict[GameManager.instance.gameState.getUserLevel()].orders_max}");
        for (int index = 0; index < GameManager.instance.gameState.ordersHolder.list.Count; index++)
        {
            Debug.Log(GameManager.instance.gameState.ordersHolder.list[index].ToString(index + 1));
        }
    }
    
    public static void RegenerateOrders()
    {
        // Replaces the holder with an empty one, so CheckCount generates orders starting from zero
        // before they are logged. OnlyCheckOrders runs the same generation and logging without
        // clearing.
        GameManager.instance.gameState.ordersHolder = new StateHolder<UserOrder>(new List<UserOrder>());
        OrdersGenerator.CheckCount();
        CheckOrders();
    }
    
    public static void OnlyCheckOrders()
    {
        OrdersGenerator.CheckCount();
        CheckOrders();
    }
    
    public static void StopStart()
    {
        // Only writes this fixed value into lastStartOrderId.
        GameManager.instance.gameState.lastStartOrderId = 99999;
    }


    public static void GenerageUFO()
    {
        // The generated UFO is only logged here; this method does not store it.
        Debug.Log(UFOGenerator.GenerateUFO().ToString(-1));
    }
    
    public static void AnimateTyphoon()
    {
        // Sets the typhoon timer to now, then plays the superhero indicator's entrance for the
        // typhoon character.
        GameManager.instance.gameState.typhoonTimer = Helpers.GetCurrentTime();
        GameManager.instance.GUI.normalMode.superHeroIndicator.AnimateEntrance((int) SuperHeroCharacter.typhoon,0);
    }
    
    public static void GetTyphoon()
    {
        // Sets the typhoon timer to 1, then generates and inserts an order.
        GameManager.instance.gameState.typhoonTimer = 1;
        OrdersGenerator.GenerateAndInsertOrder();
    }

    public static void RegenerageBoats()
    {
        // Empties the boat holder so CheckBoats rebuilds it from scratch, then logs each boat.
        GameManager.instance.gameState.boatsHolder = new StateHolder<UserBoat>(new List<UserBoat>());
        BoatsGenerator.CheckBoats();
        
        foreach (UserBoat userBoat in GameManager.instance.gameState.boatsHolder.list)
        {
            Debug.Log(userBoat.ToString(-1));
        }
    }

    public void ChangeServer(int serverId)
    {
        // The new id is only stored here; the local save is deleted so that no file from the
        // previous server remains for the next load.
        PlayerPrefs.SetInt("SuperFarm/Servers/ServerId", serverId);
        DeleteLocalSave();
    }

    public static void DeleteSave()
    {
        // Fires the delete request without waiting for it. The local delete and the reset flag
        // happen synchronously while the request is being built.
        DoDeleteSaveJob().Send();
    }

    public static void DeleteLocalSave()
    {
        // The save lives at a fixed name under the persistent data path. The delete and its log
        // line run only when the file exists.
        string savePath = Application.persistentDataPath + "/gameState.save";
        if (File.Exists(savePath))
        {
            Debug.Log("Save has been deleted");
            File.Delete(savePath);
        }
    }

    public void ResetGame()
    {
        // Once a reset has started, further taps return immediately.
        if (_isResetting) return;
        _isResetting = true;
        
        StartCoroutine(DoDeleteCoroutine());
    }

    private IEnumerator DoDeleteCoroutine()
    {        
        // Waits for the server delete to finish, then quits whatever the request's outcome.
        yield return DoDeleteSaveJob().Send();
        Application.Quit();
    }

    private static UnityWebRequest DoDeleteSaveJob() {
        // The local save is deleted and the reset flag is set when the request is built, before
        // anything is sent.
        DeleteLocalSave();

        // The null check lets this run when no game manager exists.
        if (GameManager.instance != null)
            GameManager.instance.reset = true;

        List<KeyValuePair<string, string>> POSTparams = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("device", DeviceIdentifier.DeviceId),
            new KeyValuePair<string, string>("version", 5.ToString()),
            new KeyValuePair<string, string>("action", "delete_save"),
        };

        string url = ServerActions.GetServerMainUrl();
        
        foreach (KeyValuePair<string, string> param in POSTparams)
        {
            // The first parameter gets '?' and the rest get '&', decided by whether the URL still
            // equals the base. This produces base?device=…&version=5&action=delete_save.
            url += url == ServerActions.GetServerMainUrl() ? '?' : '&';
            url += string.Format("{0}={1}", param.Key, param.Value);
        }

        // The parameters travel in the query string of a GET. The request is returned unsent, so
        // each caller decides whether to wait on it.
        UnityWebRequest request = UnityWebRequest.Get (url);

        return request;
    }
}
