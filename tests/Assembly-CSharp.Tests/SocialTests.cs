// Friends, visits and the Facebook login against the server stand-in; the exp bar's level-up.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using ProgressBar;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static TestGame;

public class SocialTests
{
    // Another player on the server stand-in, asking as its own device.
    static string Other(string device, string action, params string[] keysAndValues)
    {
        var parameters = new Dictionary<string, string> { { "device", device }, { "action", action } };
        for (int i = 0; i < keysAndValues.Length; i += 2)
            parameters[keysAndValues[i]] = keysAndValues[i + 1];
        return TestServer.Data.Answer(parameters);
    }

    static GameState Boot()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "superfarm-social-tests");
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
        TestServer.Ask("delete_save");
        return TestGame.Boot();
    }

    static string MyId()
    {
        return new JSONObject(TestServer.Ask("pick_save"))["id"].i.ToString();
    }

    static bool Refreshed(System.Action<System.Action> refresh)
    {
        bool done = false;
        refresh(() => done = true);
        return TestGame.RunUntil(() => done);
    }

    [Fact]
    public void FriendFromTheServerHisHelpRequestAndAVisitToHisFarmAndBack()
    {
        GameState state = Boot();
        GameManager game = GameManager.instance;

        // Another player with a farm of his own asks to be friends and asks for help.
        string friend = "social-friend";
        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count += 100;
        Other(friend, "save_state", "state", DataSaver.SerializeData(state));
        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count -= 100;
        string friendId = new JSONObject(Other(friend, "pick_save"))["id"].i.ToString();
        Other(friend, "add_friend", "friend_id", MyId());
        Other(friend, "request_help", "object_type", "building", "object_id", "7", "object_sub_id", "0");

        Assert.True(Refreshed(done => game.GetFriends(done)));
        Assert.Contains(game.inRequests, request => request["id"].i.ToString() == friendId);

        // Accepting him, as the friends window does.
        string accepted = null;
        game.ServerActions.AddFriend(friendId, handler => accepted = handler.text);
        Assert.True(TestGame.RunUntil(() => accepted != null));
        Assert.Equal("1", accepted);

        // The refresh lists him and his help request.
        Assert.True(Refreshed(done => game.GetFriends(done)));
        Assert.True(TestGame.RunUntil(() => game.friendsHelpRequests.Count > 0));
        JSONObject friendObject = game.userFriends.Single(userFriend => userFriend["id"].i.ToString() == friendId);
        Assert.DoesNotContain(game.inRequests, request => request["id"].i.ToString() == friendId);
        Assert.Equal(7, game.friendsHelpRequests.Single(request => request["id"].i.ToString() == friendId)["help_id"].i);

        // The visit: his save from the server, my own state kept aside, the scene loaded again.
        MainGUI gui = game.GUI;
        game.ServerActions.GetUserLocation(friendId, handler => game.changeUser(friendId, friendObject, handler.text, true));
        Assert.True(TestGame.RunUntil(() => game.atFriendsFarm));
        Assert.Equal(state.getItemCount(ItemConfiguration.ITEM_EXP) + 100, game.gameState.getItemCount(ItemConfiguration.ITEM_EXP));
        Assert.Same(state, game.alwaysMyGameState);
        Assert.Equal(friendId, game.friendId);
        Assert.NotSame(gui, game.GUI);

        // Home again, as the home button does.
        game.changeUser(null, null, game.saveHolder.save, false);
        Assert.False(game.atFriendsFarm);
        Assert.Same(state, game.gameState);
        Assert.Null(game.friendId);

        // The shared server as it was for the other tests.
        TestServer.Ask("remove_friend", "friend_id", friendId);
        TestGame.Clear();
    }

    [Fact]
    public void WithNoFacebookProfileTheLoginIsCancelledRefreshesFriendsAndGrantsNothing()
    {
        GameState state = Boot();
        GameManager game = GameManager.instance;
        Assert.True(FB.IsInitialized); // the start's FB.Init
        LocalProfile.Set(null, null, null); // the settings name no Facebook user

        // A friend made on the server since the start: the login's refresh brings him.
        string friend = "social-facebook-friend";
        Other(friend, "add_friend", "friend_id", MyId());
        string friendId = new JSONObject(Other(friend, "pick_save"))["id"].i.ToString();
        Assert.Equal("1", TestServer.Ask("add_friend", "friend_id", friendId));
        Assert.DoesNotContain(game.userFriends, userFriend => userFriend["id"].i.ToString() == friendId);

        int diamonds = state.getItemCount(ItemConfiguration.ITEM_DIAMONDS);
        bool before = false, after = false;
        FacebookHelpers.Connect(() => before = true, () => after = true);
        Assert.True(TestGame.RunUntil(() => after));

        Assert.True(before);
        Assert.False(FB.IsLoggedIn);
        Assert.Contains(game.userFriends, userFriend => userFriend["id"].i.ToString() == friendId);
        Assert.Equal(diamonds, state.getItemCount(ItemConfiguration.ITEM_DIAMONDS));
        Assert.False(state.FacebookIdIsSet);
        Assert.False(state.FacebookIdEverSet);

        // Saves go on reaching the server.
        state.itemsHolder.dict[ItemConfiguration.ITEM_EXP].item_count += 1;
        state.saveGameState();
        Assert.True(TestGame.RunUntil(() => new GameState(new JSONObject(TestServer.Ask("pick_save"))["save"].str).getItemCount(ItemConfiguration.ITEM_EXP) == state.getItemCount(ItemConfiguration.ITEM_EXP)));
        TestServer.Ask("remove_friend", "friend_id", friendId);
        TestServer.Ask("delete_save");
        TestGame.Clear();
    }

    [Fact]
    public void FacebookConnectLinksTheAccountGrantsCrystalsOnceAndListsAFriendLinkedOnAnotherDevice()
    {
        GameState state = Boot();
        GameManager game = GameManager.instance;
        LocalProfile.Set("700001", "Ann", "700002:Bob");

        // Bob, Ann's Facebook friend, plays on his own device, connected there.
        string friend = "social-facebook-bob";
        string friendId = new JSONObject(Other(friend, "pick_save", "facebook_id", "700002", "username", "Robert"))["id"].i.ToString();

        // The connect signs Ann in and links her account on the server; the first connect's crystals come, then their
        // flying icons need the host's FlyingIcon prefab: the step stops there.
        int diamonds = state.getItemCount(ItemConfiguration.ITEM_DIAMONDS);
        FacebookHelpers.Connect(() => { }, () => { });
        Assert.True(TestGame.RunUntil(() => state.getItemCount(ItemConfiguration.ITEM_DIAMONDS) == diamonds + 5));
        Assert.True(FB.IsLoggedIn);
        Assert.True(state.FacebookIdIsSet);
        Assert.Equal(700001, game.saveHolder.UserFBId);

        // Bob is her friend, named as Facebook names him; on the server she is linked under her Facebook name.
        JSONObject bob = Assert.Single(game.userFriends, userFriend => userFriend["id"].i.ToString() == friendId);
        Assert.Equal("Bob", SocialHelpers.GetUsername(bob));
        JSONObject ann = Assert.Single(new JSONObject(Other(friend, "get_friends"))["user_friends"].list);
        Assert.Equal("700001 Ann", ann["facebook_id"].i + " " + ann["username"].str);

        // Connected, there is nothing more to connect: no more crystals.
        Assert.False(FacebookHelpers.CanConnect());
        FacebookHelpers.Connect(() => { }, () => { });
        for (int frame = 0; frame < 30; frame++)
            EngineLoop.RunFrame(1f / 30f);
        Assert.Equal(diamonds + 5, state.getItemCount(ItemConfiguration.ITEM_DIAMONDS));

        LocalProfile.Set(null, null, null);
        TestServer.Ask("remove_friend", "friend_id", friendId);
        TestServer.Ask("delete_save");
        TestGame.Clear();
    }

    [Fact]
    public void ASecondDeviceConnectingTheSameAccountGetsTheOtherSaveToChooseFrom()
    {
        GameState state = Boot();
        GameManager game = GameManager.instance;
        LocalProfile.Set("700003", "Ann", null);
        var stacks = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => stacks.Add(stackTrace);
        Application.logMessageReceived += log;

        // Ann's farm on her first device, linked to her account there.
        string first = "social-facebook-first-device";
        Other(first, "save_state", "state", DataSaver.SerializeData(state));
        Assert.Equal("ok", Other(first, "set_facebook_id", "facebook_id", "700003"));

        // On this device the server answers the connect with the first device's save, which the game hands to the
        // SavingsWindow (the host's prefab: the step stops there); the save is not linked, nothing is granted yet.
        int diamonds = state.getItemCount(ItemConfiguration.ITEM_DIAMONDS);
        FacebookHelpers.Connect(() => { }, () => { });
        Assert.True(TestGame.RunUntil(() => stacks.Any(stack => stack.Contains("MainGUI.showWindow") && stack.Contains("<SetFacebookId>"))));
        Assert.False(state.FacebookIdIsSet);
        Assert.True(game.ServerActions.sendSavePaused); // saves wait for the player's choice
        Assert.Equal(diamonds, state.getItemCount(ItemConfiguration.ITEM_DIAMONDS));

        Application.logMessageReceived -= log;
        LocalProfile.Set(null, null, null);
        Other(first, "delete_save");
        TestGame.Clear();
    }

    [Fact]
    public void FullExpBarShowsTheNextLevelsWindow()
    {
        GameState state = Boot();
        var logs = new List<string>();
        Application.LogCallback log = (condition, stackTrace, type) => logs.Add(condition);
        Application.logMessageReceived += log;

        // The scene's GUI for this step (the Player's has none of its objects): the exp bar with its level label,
        // the completion wired as the scene's serialized event does; the always-windows are prefabs, none here.
        GameObject guiObject = new GameObject("GUI");
        guiObject.SetActive(false);
        ProgressBarBehaviour bar = Part(guiObject, "NormalModeGUI/ExpProgress").AddComponent<ProgressBarBehaviour>();
        Part(guiObject, "NormalModeGUI/ExpProgress/Image/Lable_Level").AddComponent<Text>().text = "1";
        Part(guiObject, "NormalModeGUI/BottomGUI");
        Part(guiObject, "NormalModeGUI/LeftSidebar/QuestIndicator");
        MainGUI gui = guiObject.AddComponent<MainGUI>();
        gui.enabled = false; // its Start wants the scene's windows
        bar.OnCompleteMethods.AddListener((UnityAction)System.Delegate.CreateDelegate(typeof(UnityAction), gui, "onExpBarFillComplete"));
        List<string> windows = MainGUI.AlwaysWindows;
        MainGUI.AlwaysWindows = new List<string>();
        guiObject.SetActive(true);
        MainGUI.AlwaysWindows = windows;
        gui.UpdateExpBar(true);

        // Experience lands (as the flying exp icon hands it on): within the level the bar only moves.
        int level = state.getUserLevel();
        int exp = state.getItemCount(ItemConfiguration.ITEM_EXP);
        LevelConfiguration next = GameConfiguration.levels.dict[level + 1];
        gui.UpdateExpBar(false, next.exp - exp - 1);
        Assert.Equal(100f * (next.exp - 1 - GameConfiguration.levels.dict[level].exp) / (next.exp - GameConfiguration.levels.dict[level].exp), bar.TargetValue, 3);
        string shown = "Showing LevelUp window to level: " + next.id;
        TestGame.RunUntil(() => logs.Contains(shown) || bar.Value == bar.TargetValue);

        // The next level's exp fills the bar; once full, the next level's window is shown.
        gui.UpdateExpBar(false, 1);
        Assert.Equal(100f, bar.TargetValue);
        Assert.DoesNotContain(shown, logs);
        Assert.True(TestGame.RunUntil(() => logs.Contains(shown)));
        Application.logMessageReceived -= log;
        Object.Destroy(guiObject);
        TestGame.Clear();
    }
}
