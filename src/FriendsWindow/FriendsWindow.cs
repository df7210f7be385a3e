/*
 * Builds and drives a four-tab social panel: the player's own friends, random players to add,
 * players who helped, and players who need help or owe a reward. Awake finds the tab objects and
 * the hidden card templates. DrawFriends instantiates one card per entry from lists held on
 * GameManager.instance and asks setFriendCardAction to wire each card's buttons. The buttons
 * change those shared lists and send server requests, then rewire the card and recount the tab
 * badges through UpdateTabIndicators. Update fills avatars whose Facebook pictures arrive after
 * drawing and ticks the countdown on the random tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Cards are built by cloning the two inactive templates under the scroll content. Tabs are 1-based
/// constants, and each maps to index tab - 1 in the active and inactive tab lists.
/// </summary>
public class FriendsWindow : Window
{
   //Const
   public const Int32 HELP_LEVEL = 7;

   //Windows
   GameObject _scrollView;
   /// <summary>
   /// Parent under which every card is instantiated and the object DrawFriends hands to the helper
   /// before rebuilding.
   /// </summary>
   GameObject _scrollViewContainer;
   /// <summary>
   /// Inactive template for the Facebook connect card; only clones are shown.
   /// </summary>
   GameObject _fbButtonExample;
   /// <summary>
   /// Inactive template for a friend card; drawBasicFriendPanel clones it once per entry.
   /// </summary>
   GameObject _friendExample;
   /// <summary>
   /// Placeholder label shown while friend data loads or when a tab has no cards.
   /// </summary>
   Text _noFriendsText;
   /// <summary>
   /// Invite button. It is shown on every tab except the random one.
   /// </summary>
   GameObject _inviteButton;
   /// <summary>
   /// Countdown label. It is only active on the random tab, and UpdateBottomText does nothing while
   /// it is hidden.
   /// </summary>
   Text _bottomText;

   //Tabs
   List<GameObject> _activeTabs = new List<GameObject>();
   /// <summary>
   /// Inactive-state tab objects, kept index-aligned with _activeTabs; SelectTab shows exactly one
   /// of each pair.
   /// </summary>
   List<GameObject> _inactiveTabs = new List<GameObject>();
   /// <summary>
   /// The window opens on the random-friends tab until SelectTab changes this.
   /// </summary>
   Int32 _currentActiveTab = TAB_RANDOM_FRIENDS;
   const Int32 TAB_MY_FRIENDS = 1;
   const Int32 TAB_RANDOM_FRIENDS = 2;
   const Int32 TAB_HELPED = 3;
   const Int32 TAB_NEEDS_HELP = 4;
   
   //FB
   GameObject _currentFBTab;
   /// <summary>
   /// Maps a Facebook id to avatar objects still waiting for that id's sprite. It is rebuilt on
   /// each draw, filled by SocialHelpers.SetUserpic, and drained by Update.
   /// </summary>
   Dictionary<string, List<GameObject>> _unfilledFacebookPictures;
   /// <summary>
   /// Last whole-second time written to the countdown, so the label is rebuilt at most once per
   /// second.
   /// </summary>
   Int32 _prevCurrentTime = 0;

   /// <summary>
   /// Looks up every child by fixed hierarchy path, so renaming an object in the prefab breaks
   /// these Find calls.
   /// </summary>
   private void Awake()
   {
      //Bottom tabs
      for (int i = TAB_MY_FRIENDS; i <= TAB_NEEDS_HELP; i++)
      {
         // Tabs 1 to 4 are appended in order, which is why tab number N lives at list index N - 1.
         _activeTabs.Add(transform.Find("Panel/TabActive/Tab" + i).gameObject);
         _inactiveTabs.Add(transform.Find("Panel/TabInactive/Tab" + i).gameObject);
      }

      //Windows
      _scrollView = transform.Find("Panel/ScrollView").gameObject;
      _scrollViewContainer = transform.Find("Panel/ScrollView/Viewport/Content").gameObject;
      _fbButtonExample = transform.Find("Panel/ScrollView/Viewport/Content/Fb").gameObject;
      // The templates are hidden so that only their clones appear as cards.
      _fbButtonExample.SetActive(false);
      _friendExample = transform.Find("Panel/ScrollView/Viewport/Content/Neighbor").gameObject;
      _friendExample.SetActive(false);
      _noFriendsText = transform.Find("Panel/TextDefault").GetComponent<Text>();
      _inviteButton = transform.Find("Panel/GreenButton_Invite").gameObject;
      _bottomText = transform.Find("Panel/TextDesc").GetComponent<Text>();
   }
   
   /// <summary>
   /// Runs every frame. It resets the scroll position while the window opens, assigns late-arriving
   /// avatar sprites, and refreshes the countdown.
   /// </summary>
   void Update()
   {
      // Nothing updates while friend info is still loading; DrawFriends shows its loading text in
      // that state.
      if (GameManager.instance.isGettingFriendsInfo) return;

      //Scroller
      if(IsOpening)
      {
         // Holds the list at its left edge during the opening animation.
         _scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0.0f;
      }

      //If there are some facebook pictures, that not set
      if(_unfilledFacebookPictures.Count > 0)
      {
         //Check every facebookPictures that we miss and was not filled yet
         foreach(String facebookId in _unfilledFacebookPictures.Keys.ToList())
         {
            // Keys are copied with ToList above, so removing a filled id inside this loop does not
            // disturb the enumeration.
            if(GameManager.instance.facebookPictures.ContainsKey(facebookId))
            {
               var facebookSprite = GameManager.instance.facebookPictures[facebookId];

               //Set it on each of those
               foreach(GameObject avatar in _unfilledFacebookPictures[facebookId])
               {
                  avatar.GetComponent<Image>().sprite = facebookSprite;
               }

               // Once filled, the id is dropped, so each avatar receives the sprite only once.
               _unfilledFacebookPictures.Remove(facebookId);
            }
         }
      }
      
      UpdateBottomText();

   }

   /// <summary>
   /// Base Init runs first, then the cards for the current tab are drawn.
   /// </summary>
   public override void Init(object payload, Action callback)
   {
      base.Init(payload, callback);
      DrawFriends();
   }


   //Draw active tab friends
   public void DrawFriends()
   {
      // While loading, the method only shows a fixed placeholder text and hides the countdown and
      // invite button. No cards are built until a later call.
      if (GameManager.instance.isGettingFriendsInfo)
      {
         _noFriendsText.gameObject.SetActive(true);
         _noFriendsText.text = "Поиск друзей...";
         _bottomText.gameObject.SetActive(false);
         _inviteButton.SetActive(false);
         return;
      }
      
      // Existing content is handed to the helper before new clones are added for the chosen tab.
      Helpers.RemoveAllInactiveChildren(_scrollViewContainer);

      //Its because we dont know, when activity picture will be loaded
      _unfilledFacebookPictures = new Dictionary<string, List<GameObject>>();

      // Counts every card that is added. A count of zero selects the empty-tab message below.
      Int32 shownCardsCount = 0;

      //First we show facebook connect panel only on MY FRIENDS tab
      if(_currentActiveTab == TAB_MY_FRIENDS && FacebookHelpers.CanConnect())
      {
         // The Facebook connect card is remembered in _currentFBTab so FBLogin can swap its button
         // for a spinner.
         _currentFBTab = Instantiate(_fbButtonExample, _scrollViewContainer.transform);
         _currentFBTab.SetActive(true);

         shownCardsCount++;
      }
      else
      {
         _currentFBTab = null;
      }
      
      if (_currentActiveTab == TAB_MY_FRIENDS) 
      {
         // The -1 argument asks for the player's own level. The synthetic neighbour card appears
         // only from HELP_LEVEL (7) upward.
         int userLevel = GameManager.instance.alwaysMyGameState.getUserLevel(-1, false);
         if (userLevel >= HELP_LEVEL)
         {
            // Builds a stand-alone entry whose only field is id -100. drawBasicFriendPanel then
            // renders it like any other friend.
            JSONObject neighbourAsJson = new JSONObject();
            neighbourAsJson.AddField("id", -100);
            drawBasicFriendPanel(neighbourAsJson);
            ++shownCardsCount;
         }
         for (int i = 0; i < GameManager.instance.userFriends.Count; i++)
         {
            drawBasicFriendPanel(GameManager.instance.userFriends[i]);
            shownCardsCount++;
         }

         _bottomText.gameObject.SetActive(false);
         _inviteButton.SetActive(true);
      }
      else if (_currentActiveTab == TAB_RANDOM_FRIENDS)
      {
         // Order on this tab: incoming requests first, then random players, then outgoing
         // requests.
         for (int i = 0; i < GameManager.instance.inRequests.Count; i++)
         {
            drawBasicFriendPanel(GameManager.instance.inRequests[i]);
            shownCardsCount++;
         }

         for (int i = 0; i < GameManager.instance.randomFriends.Count; i++)
         {
            // Random players who already have an incoming or outgoing request are skipped.
            // Otherwise the same id would get two cards, since those lists are drawn separately.
            String friendId = GameManager.instance.randomFriends[i]["id"].i.ToString();

            //Check is this friend in my request list
            if(GameManager.instance.inRequests.Any(inFriend => inFriend["id"].i.ToString() == friendId))
               continue;            
            //Check is this friend in my request list
            if(GameManager.instance.outRequests.Any(outFriend => outFriend["id"].i.ToString() == friendId))
               continue;

            drawBasicFriendPanel(GameManager.instance.randomFriends[i]);
            shownCardsCount++;
         }

         for (int i = 0; i < GameManager.instance.outRequests.Count; i++)
         {
            drawBasicFriendPanel(GameManager.instance.outRequests[i]);
            shownCardsCount++;
         }

         _bottomText.gameObject.SetActive(true);
         _inviteButton.SetActive(false);
         // Writes the countdown right away instead of waiting for the next Update tick.
         UpdateBottomText();
      }
      else if (_currentActiveTab == TAB_HELPED)
      {
         // Keeps only the first help record per helper. For example, helps from out_user_id 5, 5
         // and 8 produce two cards.
         List<JSONObject> helpToMe = GameManager.instance.helpsToMe.GroupBy(help => help["out_user_id"].i).Select(Enumerable.First).ToList();

         for (int i = 0; i < helpToMe.Count; i++)
         {
            drawBasicFriendPanel(helpToMe[i]);
            shownCardsCount++;
         }
         
         _bottomText.gameObject.SetActive(false);
         _inviteButton.SetActive(true);
      }
      else if (_currentActiveTab == TAB_NEEDS_HELP)
      {
         // One reward card per in_user_id, taking that user's first reward record.
         List<JSONObject> helpReward = GameManager.instance.helpRewards.GroupBy(help => help["in_user_id"].i).Select(Enumerable.First).ToList();

         for (int i = 0; i < helpReward.Count; i++)
         {
            drawBasicFriendPanel(helpReward[i]);
            shownCardsCount++;
         }

         // Own help requests are those with out_user_id 0, kept once per in_user_id. Their ids are
         // then checked against the rewards already drawn.
         List<JSONObject> myRequests = GameManager.instance.friendsHelpRequests.Where(help => help["out_user_id"].i == 0).GroupBy(help => help["in_user_id"].i).Select(Enumerable.First).ToList();
         
         helpReward = myRequests.ToList();
         for (int i = 0; i < helpReward.Count; i++)
         {
            // An id that already has a reward card is skipped, so the reward card takes priority
            // over the request card.
            String friendId = helpReward[i]["id"].i.ToString();
            //Check is this friend in my request list
            if(GameManager.instance.helpRewards.Any(reward => reward["id"].i.ToString() == friendId))
               continue;

            drawBasicFriendPanel(helpReward[i]);
            shownCardsCount++;
         }
         
         _bottomText.gameObject.SetActive(false);
         _inviteButton.SetActive(true);
      }

      //Draw "no more" text
      if (shownCardsCount == 0)
      {
         // Each tab has its own localized empty message; the Facebook connect card alone also
         // counts as shown.
         _noFriendsText.gameObject.SetActive(true);
         if(_currentActiveTab == TAB_MY_FRIENDS)
         {
            _noFriendsText.text = LanguageManager.Instance.GetTextValue("friend_panel_text_no_friends");
         }
         else if(_currentActiveTab == TAB_RANDOM_FRIENDS)
         {
            _noFriendsText.text = LanguageManager.Instance.GetTextValue("friend_panel_text_all_invited");
         }
         else if(_currentActiveTab == TAB_HELPED)
         {
            _noFriendsText.text = LanguageManager.Instance.GetTextValue("friend_panel_text_no_helped");
         }
         else if(_currentActiveTab == TAB_NEEDS_HELP)
         {
            _noFriendsText.text = LanguageManager.Instance.GetTextValue("friend_panel_text_no_need");
         }
      }
      else
      {
         _noFriendsText.gameObject.SetActive(false);
      }
      // Scrolls back to the left so a freshly drawn tab starts at its first card.
      _scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0.0f;
      // Badges are recounted after each draw, since the card lists may have changed.
      UpdateTabIndicators();
   }

   /// <summary>
   /// Only the random tab shows a timer. Its text is "refreshing" once lastFriendsTime +
   /// FRIENDS_UPDATE_TIME is reached; otherwise it shows the remaining seconds.
   /// </summary>
   public void UpdateBottomText()
   {
      if (!_bottomText.gameObject.activeSelf)
         return;

      //Update the timer
      if(_currentActiveTab == TAB_RANDOM_FRIENDS)
      {
         Int32 currentTime = Helpers.GetCurrentTime();
         // Skips work when the second has not changed since the last write.
         if(currentTime != _prevCurrentTime)
         {
            _prevCurrentTime = currentTime;
            if(currentTime >= GameManager.instance.lastFriendsTime + GameManager.FRIENDS_UPDATE_TIME)
            {
               _bottomText.text = LanguageManager.Instance.GetTextValue("friend_panel_refreshing");
            }
            else
            {
               // For example, if lastFriendsTime + FRIENDS_UPDATE_TIME is 1300 and the current
               // time is 1240, the label shows the refresh-in text followed by 60 seconds in
               // HH:MM:SS form.
               _bottomText.text = LanguageManager.Instance.GetTextValue("friend_panel_refresh_in") + Helpers.SecondsToHHMMSS(GameManager.instance.lastFriendsTime + GameManager.FRIENDS_UPDATE_TIME - currentTime);
            }
         }
      }
      
   }

   //Change active tab
   public void SelectTab(Int32 tabIndex)
   {
      //disable all tab
      for (int i = 0; i < _activeTabs.Count; i++)
      {
         // Every tab is first set to its inactive look, then only the chosen one is switched back.
         _activeTabs[i].SetActive(false);
         _inactiveTabs[i].SetActive(true);
      }  
      
      //SelectTab
      _activeTabs[tabIndex - 1].SetActive(true);
      // tabIndex is 1-based; tab 3 uses list index 2. Any value outside 1 to 4 falls outside these
      // lists.
      _inactiveTabs[tabIndex - 1].SetActive(false);
      _currentActiveTab = tabIndex;
      // Changing the tab rebuilds the whole card list.
      DrawFriends();


      // The tutorial engine is notified after the new tab is drawn, so it sees the updated cards.
      GameManager.instance.TutorialEngine.Process();
   }

   //Show red dots
   public void UpdateTabIndicators()
   {
      //MY_FRIENDS
      Int32 neighbourTutorialCount = GameManager.instance.alwaysMyGameState.getUserLevel(-1, false) < HELP_LEVEL ||
      (GameManager.instance.alwaysMyGameState.TutorialNeighbourHelped && GameManager.instance.alwaysMyGameState.TutorialNeighbourRewardTaken) ? 0 : 1;
      // The My Friends badge is 0 or 1. It shows 1 only from HELP_LEVEL up until both
      // tutorial-neighbour flags (helped and reward taken) are set.
      _activeTabs[TAB_MY_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive(neighbourTutorialCount > 0);
      _inactiveTabs[TAB_MY_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive(neighbourTutorialCount > 0);

      if (neighbourTutorialCount > 0)
      {
         // Each badge is set on both the active and inactive copies of the tab, so it stays
         // visible whichever copy is shown.
         _activeTabs[TAB_MY_FRIENDS - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, neighbourTutorialCount);
         _inactiveTabs[TAB_MY_FRIENDS - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, neighbourTutorialCount);
      }

      //RANDOM_FRIENDS
      Int32 inRequestsCount = GameManager.instance.inRequests.Count;

      // The random tab's badge equals the number of incoming friend requests.
      _activeTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive(inRequestsCount > 0);
      _inactiveTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").gameObject.SetActive(inRequestsCount > 0);

      if (inRequestsCount > 0)
      {
         _activeTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, inRequestsCount);
         _inactiveTabs[TAB_RANDOM_FRIENDS - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, inRequestsCount);
      }


      //TAB_HELPED
      Int32 helpedInRequestCount = GameManager.instance.helpsToMe.Where(help => help["accepted"].i == 0).GroupBy(help => help["out_user_id"].i).Select(Enumerable.First).ToList().Count;

      // Counts distinct helpers with at least one help that is not yet accepted. The Where filter
      // runs before grouping, so only unaccepted helps are counted.
      _activeTabs[TAB_HELPED - 1].transform.Find("Indicator").gameObject.SetActive(helpedInRequestCount > 0);
      _inactiveTabs[TAB_HELPED - 1].transform.Find("Indicator").gameObject.SetActive(helpedInRequestCount > 0);

      if (helpedInRequestCount > 0)
      {
         _activeTabs[TAB_HELPED - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, helpedInRequestCount);
         _inactiveTabs[TAB_HELPED - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, helpedInRequestCount);
      }


      //NEED_HELP
      Int32 helpRequestCount = GameManager.instance.friendsHelpRequests.Where(help => help["out_user_id"].i == 0).GroupBy(help => help["in_user_id"].i).Select(Enumerable.First).ToList().Count;

      //Also we need help, which was accepted by our friend and can be rewarded
      Int32 helpRewardedCount = helpRequestCount + GameManager.instance.helpRewards.GroupBy(help => help["in_user_id"].i).Select(Enumerable.First).ToList().Count;
      
      // The sum of distinct users with an open own request and distinct users with a pending
      // reward. One user in both lists is counted twice here.
      _activeTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").gameObject.SetActive(helpRewardedCount > 0);
      _inactiveTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").gameObject.SetActive(helpRewardedCount > 0);

      if (helpRewardedCount > 0)
      {
         _activeTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, helpRewardedCount);
         _inactiveTabs[TAB_NEEDS_HELP - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, helpRewardedCount);
      }
   }


   //Show basic panel
   GameObject drawBasicFriendPanel(JSONObject friendObject)
   {
      // The id is compared as text throughout. An entry whose id reads as 0 gets no card, and null
      // is returned.
      String friendId = friendObject["id"].i.ToString();

      if (friendId == 0.ToString())
         return null;

      GameObject friend = Instantiate(_friendExample, _scrollViewContainer.transform);
      friend.SetActive(true);

      friend.transform.Find("TextName").GetComponent<Text>().text = SocialHelpers.GetUsername(friendObject);
      
      // Avatars whose picture is not available yet may be registered in _unfilledFacebookPictures,
      // which Update fills later.
      SocialHelpers.SetUserpic(friendObject, friend.transform.Find("Avatar").gameObject, _unfilledFacebookPictures);
      
      // The tutorial neighbour always shows level 50. Other friends have their exp converted to a
      // level through getUserLevel.
      friend.transform.Find("NeighborLevel/Text").GetComponent<Text>().text = friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID ? "50" : GameManager.instance.alwaysMyGameState.getUserLevel(Convert.ToInt32(friendObject["exp"].i), false).ToString();

      // The card's dot shows for the tutorial neighbour until quest Tutorial_24 is done, for an
      // unaccepted help from this id, or for an own help request with this id.
      if (friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID && !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_24") ||
         GameManager.instance.helpsToMe.Any(help => help["id"].i.ToString() == friendId && help["accepted"].i == 0) || 
         GameManager.instance.friendsHelpRequests.Any(help => help["id"].i.ToString() == friendId && help["out_user_id"].i == 0))
      {
         friend.transform.Find("Indicator").gameObject.SetActive(true);
      }
      else
      {
         friend.transform.Find("Indicator").gameObject.SetActive(false);
      }

      // Gives each clone a unique, findable name such as Neighbor42.
      friend.name = "Neighbor" + friendId;
         
      // Button wiring lives in a separate method so the same card can be rewired in place after a
      // click changes its state.
      setFriendCardAction(friend, friendId, friendObject);

      return friend;
   }

   /// <summary>
   /// Picks the card's mode from the shared lists, in this order: reward to collect, visit, accept
   /// request, pending, or add. It is re-entered from its own click handlers after each change, so
   /// the same card moves from one state to the next.
   /// </summary>
   void setFriendCardAction(GameObject friend, String friendId, JSONObject friendObject)
   {
      //--- Buttons
         if (GameManager.instance.userFriends.Any(userFriend => userFriend["id"].i.ToString() == friendId) ||
            GameManager.instance.outRequests.Any(outRequest => outRequest["in_user_id"].i.ToString() == friendId) ||
            GameManager.instance.inRequests.Any(inRequest => inRequest["out_user_id"].i.ToString() == friendId))
         {
            //If friend is facebook friend - we cant control  this list
            if(friendObject["facebook_id"].IsNull || (!friendObject["facebook_id"].IsNull && !GameManager.instance.userFacebookFriends.Contains(friendObject["facebook_id"].i.ToString())))
            {
               // Remove is offered for friends and for requests either way, but not for Facebook
               // friends of the player, since that list is not controlled here.
               friend.transform.Find("ButtonCancel").gameObject.SetActive(true);
               friend.transform.Find("ButtonCancel").GetComponent<Button>().onClick.AddListener(() =>
               {
                  //Remove him from our and his friend list
                  GameManager.instance.ServerActions.RemoveFriend(friendId, delegate (DownloadHandler downloadHandler) { });

                  //Remove his from our lists
                  GameManager.instance.userFriends.RemoveAll(userFriend => userFriend["id"].i.ToString() == friendId);
                  // The local lists are cleaned immediately, without waiting for the server reply.
                  GameManager.instance.outRequests.RemoveAll(outRequest => outRequest["id"].i.ToString() == friendId);
                  GameManager.instance.inRequests.RemoveAll(inRequest => inRequest["id"].i.ToString() == friendId);

                  if (_currentActiveTab == TAB_MY_FRIENDS || _currentActiveTab == TAB_RANDOM_FRIENDS)
                  {
                     // On the two friend-list tabs the card disappears; on help tabs the card
                     // stays and only loses its Remove button.
                     Destroy(friend);
                  }
                  else
                  {
                     friend.transform.Find("ButtonCancel").gameObject.SetActive(false);
                  }
               });
            }
            else
            {
               friend.transform.Find("ButtonCancel").gameObject.SetActive(false);
            }
         }
         else
         {
            friend.transform.Find("ButtonCancel").gameObject.SetActive(false);
         }


      // Old listeners are cleared first, so the rewiring calls below never stack several handlers
      // on the big button.
      friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.RemoveAllListeners();

      // Every reward record from this id. A click redeems only the first one, so a card with more
      // rewards comes back in reward mode when it is rewired.
      List<JSONObject> helpRewards = GameManager.instance.helpRewards.Where(helpReward => helpReward["id"].i.ToString() == friendId).ToList();
      // The tutorial neighbour offers a reward once it has helped and before that reward is taken.
      Boolean neighbourTutorialCondition = friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID && GameManager.instance.alwaysMyGameState.TutorialNeighbourHelped && !GameManager.instance.alwaysMyGameState.TutorialNeighbourRewardTaken;

      // Shows the ticket badge for a pending reward.
      friend.transform.Find("Avatar/Tickets").gameObject.SetActive(helpRewards.Count > 0 || neighbourTutorialCondition);

      if (helpRewards.Count > 0 || neighbourTutorialCondition)
      {
         // Each redemption grants exactly one ticket, matching reward = 1 below.
         friend.transform.Find("Avatar/Tickets/IconTicket/Text").GetComponent<Text>().text = "×" + 1;

         // Collect mode: the big button is shown and the pending and comment markers are hidden.
         friend.transform.Find("GreenButtonBig").gameObject.SetActive(true);
         friend.transform.Find("Added").gameObject.SetActive(false);
         friend.transform.Find("TextComment").gameObject.SetActive(false);
            friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener(() =>
            {
               // Collecting the tutorial reward sets the flag and closes the window, and no server
               // call is made.
               if(neighbourTutorialCondition)
               {
                  GameManager.instance.alwaysMyGameState.TutorialNeighbourRewardTaken = true;
                  closeWindow(false);
               }
               else
               {
                  // Removes local rewards that match the first reward on id, help_type, help_id
                  // and help_sub_id before the server is told.
                  GameManager.instance.helpRewards.RemoveAll(helpReward => helpReward["id"].i.ToString() == friendId && helpReward["help_type"].str == helpRewards[0]["help_type"].str &&
                                                             helpReward["help_id"].i.ToString() == helpRewards[0]["help_id"].i.ToString() && helpReward["help_sub_id"].i.ToString() == helpRewards[0]["help_sub_id"].i.ToString());

                  // The server reply is not checked. The ticket below is granted locally either
                  // way.
                  GameManager.instance.ServerActions.AcceptReward(helpRewards[0]["id"].i.ToString(), helpRewards[0]["help_type"].str,
                        helpRewards[0]["help_id"].i.ToString(), helpRewards[0]["help_sub_id"].i.ToString(), delegate (DownloadHandler downloadHandler) { });
               }

               // Rewiring after removal puts the card into its next mode, for example visit if
               // this id is in userFriends.
               setFriendCardAction(friend, friendId, friendObject);

               // A single ticket goes to the achievement counter and the inventory, then flies out
               // from the card's avatar.
               Int32 reward = 1;
               List<UserItem> receivedItems = new List<UserItem>() {
                        new UserItem(ItemConfiguration.ITEM_TICKET, reward)
                     };
               GameManager.instance.alwaysMyGameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_TICKETS, reward);
               GameManager.instance.alwaysMyGameState.AddItems(receivedItems, "Boat", 0, false);

               FlyingIcon.AnimateIcons(receivedItems, friend.transform.Find("Avatar"));

               // Badges are refreshed because the reward lists just got shorter.
               UpdateTabIndicators();
            });
         
         friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("friend_panel_get");
      }
      else if (friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID || GameManager.instance.userFriends.Any(userFriend => userFriend["id"].i.ToString() == friendId))
      {
         // Visit mode: the button is hidden on the player's own card, where friendId equals
         // GameManager.instance.friendId.
         friend.transform.Find("GreenButtonBig").gameObject.SetActive(friendId != GameManager.instance.friendId);
         friend.transform.Find("Added").gameObject.SetActive(false);
         friend.transform.Find("TextComment").gameObject.SetActive(false);
         friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener(() =>
         {
            TutorialBase.RemoveArrow();
            GameManager.instance.GUI.HideTutorialPopup();
            Debug.Log("To friend " + friendId);
            // The visit window is opened first. changeUser runs only once the friend's location
            // arrives from the server.
            GameManager.instance.GUI.showWindow("FriendVisitWindow", FriendVisitWindow.TO_FRIEND, null);
            GameManager.instance.ServerActions.GetUserLocation(friendId, delegate (DownloadHandler downloadHandler) {
               GameManager.instance.changeUser(friendId, friendObject, downloadHandler.text, true);
            });
         });

         friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("friend_panel_visit");
      }
      else if (GameManager.instance.inRequests.Any(inRequest => inRequest["id"].i.ToString() == friendId))
      {
         // Accept mode: the id has an incoming request.
         friend.transform.Find("GreenButtonBig").gameObject.SetActive(true);
         friend.transform.Find("Added").gameObject.SetActive(false);
         friend.transform.Find("TextComment").gameObject.SetActive(false);
         friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener(() =>
         {
            // Moves the first matching incoming request into userFriends before the server is
            // called.
            GameManager.instance.userFriends.Add(GameManager.instance.inRequests.Where(inRequest => inRequest["id"].i.ToString() == friendId).ToList()[0]);
            GameManager.instance.inRequests.RemoveAll(inRequest => inRequest["id"].i.ToString() == friendId);
            GameManager.instance.ServerActions.AddFriend(friendId, delegate (DownloadHandler downloadHandler) {});
            // On the random tab the card is removed. Elsewhere it is rewired, which now selects
            // visit mode.
            if (_currentActiveTab == TAB_RANDOM_FRIENDS)
            {
               Destroy(friend);
            }
            else
            {
               setFriendCardAction(friend, friendId, friendObject);
            }

            UpdateTabIndicators();
         });

         // The accept label is set after wiring the click.
         friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("friend_panel_accept");
      }
      else if (GameManager.instance.outRequests.Any(outRequest => outRequest["id"].i.ToString() == friendId))
      {
         // Pending mode: an outgoing request exists, so there is no button; the Added and comment
         // markers show instead.
         friend.transform.Find("GreenButtonBig").gameObject.SetActive(false);
         friend.transform.Find("Added").gameObject.SetActive(true);
         friend.transform.Find("TextComment").gameObject.SetActive(true);
      }
      else
      {
         // Add mode: this id has no friend link or request.
         friend.transform.Find("GreenButtonBig").gameObject.SetActive(true);
         friend.transform.Find("Added").gameObject.SetActive(false);
         friend.transform.Find("TextComment").gameObject.SetActive(false);
         friend.transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener(() =>
         {
            JSONObject myRequest;

            // The request record is taken from the first list that contains the id: random
            // players, help requests, helps to me, then rewards.
            if (GameManager.instance.randomFriends.Any(randomFriend => randomFriend["id"].i.ToString() == friendId))
            {
               myRequest = GameManager.instance.randomFriends.Where(randomFriend => randomFriend["id"].i.ToString() == friendId).ToList()[0];
            }
            else if (GameManager.instance.friendsHelpRequests.Any(helpRequest => helpRequest["id"].i.ToString() == friendId))
            {
               myRequest = GameManager.instance.friendsHelpRequests.Where(helpRequest => helpRequest["id"].i.ToString() == friendId).ToList()[0];
            }
            else if (GameManager.instance.helpsToMe.Any(help => help["id"].i.ToString() == friendId))
            {
               myRequest = GameManager.instance.helpsToMe.Where(help => help["id"].i.ToString() == friendId).ToList()[0];
            }
            else
            {
               myRequest = GameManager.instance.helpRewards.Where(helpReward => helpReward["id"].i.ToString() == friendId).ToList()[0];
            }

            // The source record is marked as a request from the player's database id to this
            // friend, not yet accepted, and added to outRequests.
            myRequest.AddField("out_user_id", GameManager.instance.saveHolder.UserDBId);
            myRequest.AddField("in_user_id", System.Convert.ToInt64(friendId));
            myRequest.AddField("accepted", 0);
            GameManager.instance.outRequests.Add(myRequest);
            // Removing the id from randomFriends stops it from coming back in the add state on
            // redraw.
            GameManager.instance.randomFriends.RemoveAll(randomFriend => randomFriend["id"].i.ToString() == friendId);

            // Rewiring now finds the id in outRequests and shows the pending state until the
            // server answers.
            setFriendCardAction(friend, friendId, friendObject);
            UpdateTabIndicators();

            GameManager.instance.ServerActions.AddFriend(friendId, delegate (DownloadHandler downloadHandler) {
               // A reply of "1" promotes the outgoing request to a friend. The request is dropped
               // from both request lists, the card becomes a visit card, and the friend
               // achievement is recounted.
               if (downloadHandler.text == "1")
               {
                  GameManager.instance.userFriends.Add(GameManager.instance.outRequests.Where(outRequest => outRequest["id"].i.ToString() == friendId).ToList()[0]);
                  GameManager.instance.outRequests.RemoveAll(outRequest => outRequest["id"].i.ToString() == friendId);
                  GameManager.instance.inRequests.RemoveAll(inRequest => inRequest["id"].i.ToString() == friendId);

                  setFriendCardAction(friend, friendId, friendObject);
                  UpdateTabIndicators();

                  UpdateFriendsAchievements();
               }
            });
         });

         friend.transform.Find("GreenButtonBig/Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("friend_panel_neighbor_button");
      }
   }

   void UpdateFriendsAchievements()
   {
      // The friends achievement is set to the current friend count rather than incremented.
      GameManager.instance.alwaysMyGameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_FRIENDS, GameManager.instance.userFriends.Count);
   }
   //Invate via FB diallog
   public void FBInvite()
   {
      // The invite dialog opens only when the Facebook SDK is ready, logged in, and the player's
      // Facebook id is saved. The SDK's raw result is logged.
      if (FB.IsInitialized && FB.IsLoggedIn && GameManager.instance.alwaysMyGameState.FacebookIdIsSet)
      {
         FB.AppRequest(
             LanguageManager.Instance.GetTextValue("facebook_invite"),
             null, null, null, null, null, null,
             delegate (IAppRequestResult result) { Debug.Log(result.RawResult); });
      }
      else if (FB.IsInitialized)
      {
         // If the SDK is ready but one of those conditions fails, the login flow runs instead.
         FBLogin();
      }
   }

   public void FBLogin()
   {
      // The first callback swaps the connect card's button for a spinner, and the second restores
      // them. Either one skips the card when _currentFBTab is null.
      FacebookHelpers.Connect(() => 
      {
         if (_currentFBTab != null)
         {
            _currentFBTab.transform.Find("GreenButtonBig").gameObject.SetActive(false);
            _currentFBTab.transform.Find("Spinner").gameObject.SetActive(true);
         }
      }, () => 
         {
            if (_currentFBTab != null)
            {
               _currentFBTab.transform.Find("GreenButtonBig").gameObject.SetActive(true);
               _currentFBTab.transform.Find("Spinner").gameObject.SetActive(false);
            }

            // After connecting, the current tab is reselected only while the window is active,
            // which redraws the cards and Facebook card.
            if (gameObject.activeSelf)
            {
               SelectTab(_currentActiveTab);
            }
         });
   }
}
