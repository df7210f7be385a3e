/*
 * Drives the dock window, where up to three ships each take an order of items, sail away on a
 * timer and come back with rewards. Every ship cycles through four view states: loading boxes,
 * dispatching, away and arriving, and back to loading once its rewards are collected. Init builds
 * each ship's view from the saved boat list, and Update then polls the clock each frame to refresh
 * timers and to switch finished ships to arriving. A shared load panel remembers the boat and box
 * that were last tapped. RequestHelp and LoadBox then act on that remembered box through help
 * requests or a purchase. Every state change is also pushed to the berth building on the map, the
 * GUI indicators and the tutorial engine.
 */
using SmartLocalization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;

public class DocksWindow : Window
{

	/// <summary>
	/// View states stored per ship in _shipStates. CheckBoatForDispatch sets DISPATCHING, Update or
	/// Init set AWAY and ARRIVING, and doCollectBoxesJob returns the ship to LOAD.
	/// </summary>
	private const int SHIP_STATE_LOAD = 0;
	private const int SHIP_STATE_DISPATCHING = 1;
	private const int SHIP_STATE_AWAY = 2;
	private const int SHIP_STATE_ARRIVING = 3;

	/// <summary>
	/// Ship views indexed by UserBoat.index (0 to 2). The two button lists and _shipStates below
	/// use the same index, so entry i of each list belongs to the same ship.
	/// </summary>
	private List<GameObject> _ships;
	private List<GameObject> _speedUpShipButtons;
	private List<GameObject> _speedUpAdShipButtons;
	private List<int> _shipStates;

	private GameObject _loadPanel;
	/// <summary>
	/// Boat and cost index of the box last opened by PositionLoadPanel. RequestHelp and LoadBox
	/// read them, so they are only meaningful after a box has been tapped; the index stays -1 until
	/// then.
	/// </summary>
	private UserBoat _loadPanelUserBoat;
	private int _loadPanelBoxIndex = -1;

    /// <summary>
    /// Caches the fixed child objects of the window by path. Both kinds of speed-up button start
    /// hidden and stay that way until Init or Update finds a ship that is away.
    /// </summary>
    void Awake(){
		_ships = new List<GameObject> { transform.Find("Mask/Ship1").gameObject, transform.Find("Mask/Ship2").gameObject, transform.Find("Mask/Ship3").gameObject };
		_shipStates = new List<int> { SHIP_STATE_LOAD, SHIP_STATE_LOAD, SHIP_STATE_LOAD };

		_speedUpShipButtons = new List<GameObject> {
			transform.Find("SpeedUp1/GreenButton").gameObject,
			transform.Find("SpeedUp2/GreenButton").gameObject,
			transform.Find("SpeedUp3/GreenButton").gameObject
		};

		_speedUpAdShipButtons = new List<GameObject> {
			transform.Find("SpeedUp1/GreenButtonAd").gameObject,
			transform.Find("SpeedUp2/GreenButtonAd").gameObject,
			transform.Find("SpeedUp3/GreenButtonAd").gameObject
		};

		foreach (var speedUpShipButton in _speedUpShipButtons)
        {
			speedUpShipButton.SetActive(false);
		}

		foreach (var speedUpShipButton in _speedUpAdShipButtons)
		{
			speedUpShipButton.SetActive(false);
		}

		_loadPanel = transform.Find("LoadPanel").gameObject;
	}

    void Update(){
		// Closes the load panel when the player selects anything outside a ship box or the panel
		// itself. The first condition keeps the panel open until the tutorial quest for the
		// current farm is done (Tutorial_18 at home, Tutorial_24 at a friend's farm), so the
		// tutorial can guide the player through it.
		if (_loadPanel.activeSelf)
        {
			if ((!GameManager.instance.atFriendsFarm && GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_18"))
				|| (GameManager.instance.atFriendsFarm && GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_24"))
			)
			{
				if (EventSystem.current.currentSelectedGameObject == null || (EventSystem.current.currentSelectedGameObject != null
					&& !Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "ShipBox", true)
					&& !Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "LoadPanel", true)
					))
				{
					_loadPanel.SetActive(false);
				}
			}
		}

		int currentTime = Helpers.GetCurrentTime();
		foreach (UserBoat userBoat in GameManager.instance.gameState.boatsHolder.list)
        {
			// A start_time of zero means the boat has not been sent yet, so only dispatched boats
			// are checked here.
			if (userBoat.start_time > 0)
            {
				if (currentTime < userBoat.finish_time)
                {
					// While the trip is still running, only ships that are dispatching or away
					// have their timer refreshed. The continue below skips the arrival check for
					// them. A running ship in any other state falls through, but the arrival
					// branch needs AWAY, so nothing happens to it.
					if (_shipStates[userBoat.index] == SHIP_STATE_DISPATCHING || _shipStates[userBoat.index] == SHIP_STATE_AWAY)
					{

						GameObject timerGameObject = _ships[userBoat.index].transform.Find("Timer").gameObject;
						timerGameObject.transform.Find("Timer").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(userBoat.finish_time - currentTime);
						// The move to AWAY and the refresh of the speed-up buttons happen only
						// once the Timer object is already active. Until then, only the timer text
						// is written.
						if (timerGameObject.activeSelf) {
							_shipStates[userBoat.index] = SHIP_STATE_AWAY;
							timerGameObject.SetActive(true);
							// The diamond cost is recomputed every frame from the seconds left, so
							// the price drops as the trip goes on. Both layout rebuilds make the
							// button resize to fit the new number at once.
							_speedUpShipButtons[userBoat.index].transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(userBoat.finish_time - currentTime).ToString();
							_speedUpShipButtons[userBoat.index].SetActive(!GameManager.instance.atFriendsFarm);
							LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform.Find("Count") as RectTransform);
							LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform as RectTransform);

							if (AdsHelpers.HasVideoToPlay(false) && !GameManager.instance.atFriendsFarm)
							{
								_speedUpAdShipButtons[userBoat.index].SetActive(true);                               
								// The ad reward is configured in seconds and shown in whole
								// minutes. For example, 900 seconds gives 15 and the label "-15m",
								// while 90 seconds gives 1 ("-1m").
								var minutes = Mathf.FloorToInt(Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward")) / 60f);
								_speedUpAdShipButtons[userBoat.index].transform.Find("Timer/Text").GetComponent<Text>().text = "-" + minutes + "m";

								// Copies the loop variable so the click handler refers to this
								// boat. The listeners are cleared first because this block runs
								// every frame and would otherwise add one more handler each time.
								var userBoatClosure = userBoat;
								_speedUpAdShipButtons[userBoat.index].GetComponent<Button>().onClick.RemoveAllListeners();
								_speedUpAdShipButtons[userBoat.index].GetComponent<Button>().onClick.AddListener(() =>
								{
									AdsHelpers.PlayVideo(() =>
									{
										// After the video reward, the finish time moves earlier by
										// the configured number of seconds. Update is then called
										// directly so the timer, or the arrival, is shown without
										// waiting for the next frame.
										userBoatClosure.finish_time -= Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward"));
										AdsHelpers.AfterReward();
										Update();
                                    });
								});
							}
							else
							{
								_speedUpAdShipButtons[userBoat.index].SetActive(false);
							}

							GameManager.instance.TutorialEngine.Process();
						}
						continue;
					}
				}
				// The trip has ended, either by time or through an ad. Only a ship still shown as
				// away moves to arriving here, so this block runs once per trip.
				if (_shipStates[userBoat.index] == SHIP_STATE_AWAY)
                {
					// Rewards are generated only if none exist yet. CheckBoatsForDelivery or
					// SpeedUpShip may already have filled them.
					if (userBoat.result.Count == 0) {
						BoatsGenerator.GenerateBoatReward(userBoat);
					}

					_shipStates[userBoat.index] = SHIP_STATE_ARRIVING;
					_ships[userBoat.index].GetComponent<Animator>().Play("Ship"+ (userBoat.index+1) +"_arrive");
					_speedUpShipButtons[userBoat.index].SetActive(false);
					_speedUpAdShipButtons[userBoat.index].SetActive(false);

					// The berth building is found as the first building of the berth type. Its
					// boat graphics are updated so the map matches the window.
					GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);

					FillResultBoxes(_ships[userBoat.index], userBoat);

					GameManager.instance.GUI.UpdateIndicators();
					GameManager.instance.TutorialEngine.Process();
				}
			}
		}
	}


	/// <summary>
	/// Rebuilds every ship's view from the saved boats when the window opens, then hides the ships
	/// that have no boat. Animations that show a finished state are played with normalized time 1,
	/// so the ship appears at rest instead of replaying the motion.
	/// </summary>
	public override void Init(object payload, Action callback) {
        base.Init(payload, callback);

		SoundPlayer.instance.PlayBoat();

		// Ship numbers are 1-based here. Each boat removes its own number, and the numbers left
		// over are ships without a boat. For example, boats with index 0 and 1 leave {3}, which
		// hides _ships[2].
		List<int> shipIndexes = new List<int> { 1, 2, 3 };
		int currentTime = Helpers.GetCurrentTime();
		for (int i = 0; i < GameManager.instance.gameState.boatsHolder.list.Count; i++)
        {
			UserBoat userBoat = GameManager.instance.gameState.boatsHolder.list[i];

			_ships[userBoat.index].SetActive(true);
			if (userBoat.start_time > 0) {
				if (currentTime < userBoat.finish_time)
				{
					// A ship whose trip is still running opens directly in the away state with its
					// timer. This branch repeats the per-frame refresh done in Update.
					_ships[userBoat.index].GetComponent<Animator>().Play("Ship"+ (userBoat.index+1) +"_timer");
					_shipStates[userBoat.index] = SHIP_STATE_AWAY;

					GameObject timerGameObject = _ships[userBoat.index].transform.Find("Timer").gameObject;
					timerGameObject.transform.Find("Timer").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(userBoat.finish_time - currentTime);
					timerGameObject.SetActive(true);
					_speedUpShipButtons[userBoat.index].transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(userBoat.finish_time - currentTime).ToString();
					_speedUpShipButtons[userBoat.index].SetActive(!GameManager.instance.atFriendsFarm);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform.Find("Count") as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform as RectTransform);

					if (AdsHelpers.HasVideoToPlay(false) && !GameManager.instance.atFriendsFarm)
					{
						_speedUpAdShipButtons[userBoat.index].SetActive(true);

						var minutes = Mathf.FloorToInt(Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward")) / 60f);
						_speedUpAdShipButtons[userBoat.index].transform.Find("Timer/Text").GetComponent<Text>().text = "-" + minutes + "m";

						var userBoatClosure = userBoat;
						_speedUpAdShipButtons[userBoat.index].GetComponent<Button>().onClick.RemoveAllListeners();
						_speedUpAdShipButtons[userBoat.index].GetComponent<Button>().onClick.AddListener(() =>
						{
							AdsHelpers.PlayVideo(() =>
							{
								userBoatClosure.finish_time -= Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward"));
								AdsHelpers.AfterReward();
								Update();
							});
						});
					}
					else
					{
						_speedUpAdShipButtons[userBoat.index].SetActive(false);
					}
				}
				else
				{
					// The trip ended while the window was closed. The ship is shown already
					// docked, with its rewards on the stickers.
					if (userBoat.result.Count == 0) {
						BoatsGenerator.GenerateBoatReward(userBoat);
					}

					_shipStates[userBoat.index] = SHIP_STATE_ARRIVING;
					_speedUpShipButtons[userBoat.index].SetActive(false);
					_speedUpAdShipButtons[userBoat.index].SetActive(false);
					_ships[userBoat.index].GetComponent<Animator>().Play("Ship"+ (userBoat.index+1) +"_arrive", 0, 1f);
					FillResultBoxes(_ships[userBoat.index], userBoat);
				}
			} else {
				// The boat has not been sent, so it shows the order layout with one box per
				// required item.
				_ships[userBoat.index].GetComponent<Animator>().Play("Ship"+ (userBoat.index+1) +"_order", 0, 1f);
				_shipStates[userBoat.index] = SHIP_STATE_LOAD;
				_speedUpShipButtons[userBoat.index].SetActive(false);
				_speedUpAdShipButtons[userBoat.index].SetActive(false);
				FillOrderBoxes(_ships[userBoat.index], userBoat);
			}
			shipIndexes.RemoveAt(shipIndexes.IndexOf(userBoat.index + 1));
		}

		for (int i = 0; i < shipIndexes.Count; i++)
        {
			_ships[shipIndexes[i] - 1].SetActive(false);
		}

		DrawBuyBoatControls();
	}

	/// <summary>
	/// Draws the loading boxes for one order. It picks the container that matches the number of
	/// cost entries, for example BoxesX4 for four items, and hides the other BoxesX3 to BoxesX5
	/// containers. Each box then becomes one of four kinds: a friend's help box, a box that is
	/// already loaded, a box that is still open and can be tapped, or a box that cannot be used.
	/// </summary>
	private void FillOrderBoxes(GameObject ship, UserBoat userBoat) {
		GameObject boxesXContainerObj = ship.transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + userBoat.cost.Count).gameObject;
		boxesXContainerObj.SetActive(true);

		for (int i = 3; i <= 5; i ++) {
			if (ship.transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + i).gameObject != boxesXContainerObj) {
				ship.transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + i).gameObject.SetActive(false);
			}
		}

		for (int i = 0; i < userBoat.cost.Count; i++) {
			UserBoatCost userBoatCost = userBoat.cost[i];
			// Looks up the help request for this box, checking the player's own outgoing requests
			// first and then help sent to them. The result is null when there is none.
			JSONObject helpObject = getBoxHelpRequest(userBoat.id, i);
			GameObject box = boxesXContainerObj.transform.Find("ShipBox" + (i + 1)).gameObject;

			// Listeners are cleared on every redraw. LoadBox calls this method for all boats, and
			// old handlers would otherwise stack up.
			box.GetComponent<Button>().onClick.RemoveAllListeners();

			// Another user has filled this box through a help request, so a friend box with that
			// user's picture is shown instead of the item.
			if (helpObject != null && helpObject["out_user_id"].i > 0 && helpObject["out_user_id"].i != GameManager.instance.saveHolder.UserDBId) {
				box.transform.Find("BoxClosed").gameObject.SetActive(false);
				box.transform.Find("BoxFriendClosed").gameObject.SetActive(true);

				// A positive item_count means the help was already accepted. The tap animation is
				// jumped to its last frame and frozen at speed 0, with the check mark shown
				// instead of the ticket.
				if (userBoatCost.item_count > 0) {
					box.transform.Find("BoxFriendClosed").GetComponent<Animator>().Play("ShipBox_Help-tap", -1, 1f);
					box.transform.Find("BoxFriendClosed").GetComponent<Animator>().speed = 0;
					box.transform.Find("BoxFriendClosed/Avatar/Ticket").gameObject.SetActive(false);
					box.transform.Find("BoxFriendClosed/Avatar/Check").gameObject.SetActive(true);
					SocialHelpers.SetUserpic(helpObject, box.transform.Find("BoxFriendClosed/Avatar").gameObject, new Dictionary<string, List<GameObject>>());
				}
				else
				{
					box.transform.Find("BoxFriendClosed").gameObject.SetActive(true);
					box.transform.Find("BoxFriendClosed").GetComponent<Animator>().Play("ShipBox_Help-idle");
					SocialHelpers.SetUserpic(helpObject, box.transform.Find("BoxFriendClosed/Avatar").gameObject, new Dictionary<string, List<GameObject>>());

					// Copies the loop index for the click handler. Accepting the help informs the
					// server and marks the box as full by setting item_count to need_item_count.
					// It also flags the boat as helped, then checks whether the whole order is now
					// complete.
					int helpBoxIndex = i;
					box.GetComponent<Button>().onClick.AddListener(() => {
						helpObject.SetField("accepted", 1);

                        GameManager.instance.ServerActions.AcceptHelp(helpObject["id"].i.ToString(), "boat", userBoat.id.ToString(), helpBoxIndex.ToString(), (handler) => { });


                        GameManager.instance.GUI.ShowAnimTextMessage(box.transform.position, LanguageManager.Instance.GetTextValue("dock_hint_ticket_sent"));
						box.GetComponent<Button>().onClick.RemoveAllListeners();
						box.transform.Find("BoxFriendClosed").GetComponent<Animator>().Play("ShipBox_Help-tap");

						userBoatCost.item_count = userBoatCost.need_item_count;
						userBoat.was_help = 1;
						CheckBoatForDispatch(userBoat);
					});
				}
				continue;
			}

			// Any positive item_count means the box was already loaded, so it is drawn closed and
			// cannot be tapped.
			if (userBoatCost.item_count > 0) {
				box.transform.Find("BoxFriendClosed").gameObject.SetActive(false);
				box.transform.Find("BoxClosed").gameObject.SetActive(true);

				continue;
			}

			box.transform.Find("BoxFriendClosed").gameObject.SetActive(false);
			box.transform.Find("ShipBoxHelp").gameObject.SetActive(false);
			box.transform.Find("BoxClosed").gameObject.SetActive(false);

			// On the player's own farm, the help marker appears when there is any outgoing or
			// incoming request for this box.
			if (!GameManager.instance.atFriendsFarm && helpObject != null) {
				box.transform.Find("ShipBoxHelp").gameObject.SetActive(true);
			}

			box.transform.Find("Item").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(userBoatCost.item_id).IconName);
			box.transform.Find("Item/ItemCounter/Need").GetComponent<Text>().text = userBoatCost.need_item_count.ToString();
			Text haveText = box.transform.Find("Item/ItemCounter/Have").GetComponent<Text>();

			int itemCount = GameManager.instance.gameState.getItemCount(userBoatCost.item_id, GameManager.instance.atFriendsFarm);
			haveText.text = itemCount.ToString();
			// enough decides whether the "have" count is drawn in white or red, and whether the
			// item image is shown.
			bool enough = userBoatCost.need_item_count <= GameManager.instance.gameState.getItemCount(userBoatCost.item_id, GameManager.instance.atFriendsFarm);
			box.transform.Find("Item/ItemCounter/Have").GetComponent<Text>().color = enough ? Color.white : Helpers.RedColor();

			int boxIndex = i;
			int level = GameManager.instance.alwaysMyGameState.getUserLevel(-1, false);

			// On a friend's farm, a box can only be loaded when the player's own level reaches
			// FriendsWindow.HELP_LEVEL and the friend has asked for help with exactly this box.
			// Below that level, the box gets no click handler.
			if (GameManager.instance.atFriendsFarm) {
				if (level >= FriendsWindow.HELP_LEVEL) {
					// only boxes that hasent been helped, and first neighbour box
					Func<JSONObject, bool> requestPredicate = (request) =>
						request["id"].i.ToString() == GameManager.instance.friendId
						&& request["help_type"].str == "boat"
						&& request["help_id"].i.ToString() == userBoat.id.ToString()
						&& request["help_sub_id"].i.ToString() == i.ToString();
					List<JSONObject> requests = GameManager.instance.friendsHelpRequests.Where(requestPredicate).ToList();

					// Tutorial case: with the tutorial neighbour, before it has been helped, the
					// first box of the ship with index 1 can be loaded even though no request
					// exists.
					bool firstHelpRequest = (GameManager.instance.friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID && !GameManager.instance.alwaysMyGameState.TutorialNeighbourHelped && i == 0 && userBoat.index == 1);

					if (requests.Count > 0 || firstHelpRequest) {
						// A request with out_user_id 0 has not yet been filled by anyone, so it
						// can still be loaded. If someone has already filled it, the box is shown
						// closed instead.
						if (firstHelpRequest || (requests.Count > 0 && requests[0]["out_user_id"].i == 0)) {
							box.transform.Find("ShipBoxHelp").gameObject.SetActive(true);
							box.transform.Find("Item/Image").gameObject.SetActive(enough);
							
							box.GetComponent<Button>().onClick.AddListener(() => {
								PositionLoadPanel(box, userBoat, boxIndex);
							});
						} else {
							box.transform.Find("BoxClosed").gameObject.SetActive(true);
						}

					} else {
						box.transform.Find("Item/Image").gameObject.SetActive(false);
					}
				}
			} else {
				box.transform.Find("Item/Image").gameObject.SetActive(enough);
				box.GetComponent<Button>().onClick.AddListener(() => {
					PositionLoadPanel(box, userBoat, boxIndex);
				});
			}
		}
	}

	/// <summary>
	/// Splits the rewards into ordinary items and mine tools (pick, dynamite, squib). Ordinary
	/// items get one sticker each; mine tools all share the single bomb sticker.
	/// </summary>
	private void FillResultBoxes(GameObject ship, UserBoat userBoat) {
		GameObject container = ship.transform.Find("ShipFront/Mask/BoxesGroup/Container").gameObject;
		ResetResultBoxesState(container);

		FillResultSticker(userBoat.result.Where(result => 
			result.item_id != ItemConfiguration.ITEM_MINE_PICK
			&& result.item_id != ItemConfiguration.ITEM_MINE_DYNAMITE
			&& result.item_id != ItemConfiguration.ITEM_MINE_SQUIB).ToList(),
			container);
		FillMineSticker(userBoat.result.Where(result =>
			result.item_id == ItemConfiguration.ITEM_MINE_PICK
			|| result.item_id == ItemConfiguration.ITEM_MINE_DYNAMITE
			|| result.item_id == ItemConfiguration.ITEM_MINE_SQUIB).ToList(),
			container);
	}

	/// <summary>
	/// Remembers the tapped box for RequestHelp and LoadBox, then moves the panel to the box.
	/// GetLocalCorners returns bottom-left, top-left, top-right and bottom-right, so the point uses
	/// the horizontal centre of the top edge and the bottom y, which is the middle of the box's
	/// bottom edge. Adding the box's localPosition moves that point into the parent's space before
	/// it is converted into window space.
	/// </summary>
	private void PositionLoadPanel(GameObject box, UserBoat userBoat, int boxIndex) {
		_loadPanelUserBoat = userBoat;
		_loadPanelBoxIndex = boxIndex;

		var corners = new Vector3[4];
		box.transform.GetComponent<RectTransform>().GetLocalCorners(corners);
		Vector3 midpoint = new Vector3((corners[1].x + corners[2].x)/2, corners[0].y, corners[0].z);
		Vector2 newPos = Helpers.ConvertLocalGUIPointInObjectToOtherObject(box.transform.parent, midpoint + box.transform.localPosition, gameObject);

		_loadPanel.transform.localPosition = newPos;
		_loadPanel.transform.Find("Header/BlueTop/Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(userBoat.cost[boxIndex].item_id).name);
		_loadPanel.transform.Find("TextDescription").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(userBoat.cost[boxIndex].item_id).description);

		// On the player's own farm, the help button is replaced by a "request sent" label once any
		// box of this boat has a request. This means only one request can be started from the
		// panel per boat.
		if (!GameManager.instance.atFriendsFarm) {
			bool helpRequested = checkBoatHelpRequests(userBoat);
			_loadPanel.transform.Find("GreenButtonHelp").gameObject.SetActive(!helpRequested);
			_loadPanel.transform.Find("HelpRequestSent").gameObject.SetActive(helpRequested);
		} else {
			_loadPanel.transform.Find("GreenButtonHelp").gameObject.SetActive(false);
			_loadPanel.transform.Find("HelpRequestSent").gameObject.SetActive(false);
		}

		// Until Tutorial_25 is completed, both help controls stay hidden, whatever the branch
		// above decided.
		if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_25")) {
			_loadPanel.transform.Find("GreenButtonHelp").gameObject.SetActive(false);
			_loadPanel.transform.Find("HelpRequestSent").gameObject.SetActive(false);
		}

		_loadPanel.SetActive(true);
		GameManager.instance.TutorialEngine.Process();
	}

	private bool checkBoatHelpRequests(UserBoat userBoat) {
		for (int i = 0; i < userBoat.cost.Count; i++) {
			if (getBoxHelpRequest(userBoat.id, i) != null) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Ids are compared as strings of the JSON integer values. An outgoing request wins over an
	/// incoming one when both match the same box.
	/// </summary>
	private JSONObject getBoxHelpRequest(int boatId, int boxIndex) {
		List<JSONObject> outgoingHelpRequests = GameManager.instance.myHelpRequests.Where((JSONObject helpRequest) =>
			helpRequest["help_type"].str == "boat"
			&& helpRequest["help_id"].i.ToString() == boatId.ToString()
			&& helpRequest["help_sub_id"].i.ToString() == boxIndex.ToString()
		).ToList();

		List<JSONObject> incomingHelpRequests = GameManager.instance.helpsToMe.Where((JSONObject helpRequest) =>
			helpRequest["help_type"].str == "boat"
			&& helpRequest["help_id"].i.ToString() == boatId.ToString()
			&& helpRequest["help_sub_id"].i.ToString() == boxIndex.ToString()
		).ToList();

		if (outgoingHelpRequests.Count > 0) {
			return outgoingHelpRequests[0];
		} else if (incomingHelpRequests.Count > 0) {
			return incomingHelpRequests[0];
		}

		return null;
	}

	public void RequestHelp() {
		_loadPanel.SetActive(false);

		// Builds a local placeholder request with zero ids and adds it to myHelpRequests. This way
		// getBoxHelpRequest sees it at once and the panel switches to "request sent" without
		// waiting for the server, whose callback does nothing.
		JSONObject payload = new JSONObject(JSONObject.Type.OBJECT);
		payload.AddField("id", 0);
		payload.AddField("out_user_id", 0);
		payload.AddField("in_user_id", 0);
		payload.AddField("help_type", "boat");
		payload.AddField("help_id", _loadPanelUserBoat.id);
		payload.AddField("help_sub_id", _loadPanelBoxIndex);
		payload.AddField("accepted", 0);

		GameManager.instance.myHelpRequests.Add(payload);

		GameManager.instance.ServerActions.RequestHelp("boat", _loadPanelUserBoat.id.ToString(), _loadPanelBoxIndex.ToString(), (handler) => { });

		_ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex+1) + "/ShipBoxHelp").gameObject.SetActive(true);
	}

	/// <summary>
	/// Spends need_item_count of the box's item through TryToBuy. Everything after that happens in
	/// the success callback, which reads _loadPanelUserBoat and _loadPanelBoxIndex when it runs.
	/// </summary>
	public void LoadBox() {
		_loadPanel.SetActive(false);

		UserBoatCost userBoatCost = _loadPanelUserBoat.cost[_loadPanelBoxIndex];
		GameManager.instance.gameState.TryToBuy(new List<UserBoatCost>() { new UserBoatCost { item_id = userBoatCost.item_id, item_count = userBoatCost.need_item_count } }, "Boat", _loadPanelUserBoat.id.ToString(), () => {
			if (GameManager.instance.atFriendsFarm) {
				List<JSONObject> outHelpRequests = GameManager.instance.friendsHelpRequests.Where(
					request => request["id"].i.ToString() == GameManager.instance.friendId
					&& request["help_type"].str == "boat"
					&& request["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString()
					&& request["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString()
				).ToList();

				// On a friend's farm, every local copy of the matching request is marked as filled
				// by this user. The server is then told about the first match by its id.
				if (outHelpRequests.Count > 0) {
					for (int i = 0; i < GameManager.instance.friendsHelpRequests.Count; i++) {
						if (GameManager.instance.friendsHelpRequests[i]["id"].i.ToString() == GameManager.instance.friendId
							&& GameManager.instance.friendsHelpRequests[i]["help_type"].str == "boat"
							&& GameManager.instance.friendsHelpRequests[i]["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString()
							&& GameManager.instance.friendsHelpRequests[i]["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString()) {
							GameManager.instance.friendsHelpRequests[i].SetField("out_user_id", GameManager.instance.saveHolder.UserDBId);
						}
					}

					GameManager.instance.ServerActions.HelpUser(outHelpRequests[0]["id"].i.ToString(), "boat", _loadPanelUserBoat.id.ToString(), _loadPanelBoxIndex.ToString(), (handler) => {});
				}

				// Helping the tutorial neighbour completes that tutorial step and closes the
				// window.
				if (GameManager.instance.friendId == SocialHelpers.TUTORIAL_NEIGHBOUR_ID) {
					GameManager.instance.alwaysMyGameState.TutorialNeighbourHelped = true;
					closeWindow(false);
				}

			} else {
				// On the player's own farm, loading a box for oneself cancels any help request for
				// it, both on the server and in both local lists.
				JSONObject helpRequest = getBoxHelpRequest(_loadPanelUserBoat.id, _loadPanelBoxIndex);
				if (helpRequest != null) {
					GameManager.instance.ServerActions.RemoveHelp(helpRequest["id"].i.ToString(), "boat", _loadPanelUserBoat.id.ToString(), _loadPanelBoxIndex.ToString(), (handler) => {});
					GameManager.instance.myHelpRequests.RemoveAll((JSONObject request) =>
						request["help_type"].str == "boat"
						&& request["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString()
						&& request["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString()
					);
					GameManager.instance.helpsToMe.RemoveAll((JSONObject request) =>
						request["help_type"].str == "boat"
						&& request["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString()
						&& request["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString()
					);
				}
			}

			_ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex+1) + "/BoxClosed").gameObject.SetActive(true);
			_ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex+1)).GetComponent<Button>().onClick.RemoveAllListeners();

			// Experience is the item's boats_exp multiplied by the loaded count. For example,
			// boats_exp 5 with 4 items needed gives 20 experience.
			userBoatCost.item_count = userBoatCost.need_item_count;
			List<UserItem> boatExpItems = new List<UserItem> { new UserItem(ItemConfiguration.ITEM_EXP, GameConfiguration.GetItem(userBoatCost.item_id).boats_exp * userBoatCost.item_count) };

			GameManager.instance.gameState.AddItems(boatExpItems, "Boat", 0, GameManager.instance.atFriendsFarm);
			FlyingIcon.AnimateIcons(boatExpItems, _ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex+1)));

			// Only at home can a full order set sail. All boats are redrawn afterwards so their
			// have/need counts match the new inventory.
			if (!GameManager.instance.atFriendsFarm) {
				CheckBoatForDispatch(_loadPanelUserBoat);
				foreach (UserBoat userBoat in GameManager.instance.gameState.boatsHolder.list){
					FillOrderBoxes(_ships[userBoat.index], userBoat);
				}

				_loadPanel.SetActive(false);
			}

		}, true, GameManager.instance.atFriendsFarm);
	}
		
	/// <summary>
	/// A boat is ready when every cost entry has item_count equal to need_item_count. It then gets
	/// a trip time, starts the load animation and is counted for achievements and analytics.
	/// </summary>
	private void CheckBoatForDispatch(UserBoat userBoat) {
		bool readyToSend = true;
		foreach (UserBoatCost checkBoatCost in userBoat.cost)
		{
			if (checkBoatCost.item_count != checkBoatCost.need_item_count){
				readyToSend = false;
				break;
			}
		}

		if (readyToSend) {
			int startTime = Helpers.GetCurrentTime();
			userBoat.start_time = startTime;

			LevelConfiguration levelConfiguration = LevelConfiguration.getCurrentLevelConfiguration();
			int sendTime = levelConfiguration.boat_send_time;
			// Adds a random spread of up to ±20 percent. For example, a 3600-second send time
			// becomes a value between 2880 and 4320.
			sendTime += Mathf.RoundToInt(UnityEngine.Random.Range(-sendTime * 0.2f, sendTime * 0.2f));

			if (GameManager.instance.gameState.HasActiveSubscriptions()) {
				sendTime = SubscriptionConfiguration.SpeedUpProduction(sendTime);
			}

			userBoat.finish_time = startTime + sendTime;
			_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_load");

			_shipStates[userBoat.index] = SHIP_STATE_DISPATCHING;

			GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);

			GameManager.instance.GUI.UpdateIndicators();

			GameManager.instance.gameState.BoatsSendCount++;
			GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_BOATS, 1);

			AnalyticsProcessor.TrackBoatSend(userBoat.was_help);

			GameManager.instance.TutorialEngine.Process();
		}
	}

	/// <summary>
	/// Generates rewards for every boat whose trip has ended and that has none yet. It updates the
	/// berth, the indicators and the tutorial, but not the ship views in this window.
	/// </summary>
	public void CheckBoatsForDelivery() {
		int currentTime = Helpers.GetCurrentTime();

		foreach (UserBoat userBoat in GameManager.instance.gameState.boatsHolder.list) {
			if (userBoat.start_time > 0 && currentTime >= userBoat.finish_time && userBoat.result.Count == 0) {
				BoatsGenerator.GenerateBoatReward(userBoat);
				GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);
				GameManager.instance.GUI.UpdateIndicators();
				GameManager.instance.TutorialEngine.Process();
			}
		}
	}

	/// <summary>
	/// Pays diamonds, priced by the seconds left, to finish a trip at once. Setting finish_time to
	/// the current time lets CollectBoxes accept the ship right away. The first boat with the given
	/// index is used, and the lookup fails if there is none.
	/// </summary>
	public void SpeedUpShip(int shipIndex) {
		if (GameManager.instance.atFriendsFarm) {
			return;
		}

		int currentTime = Helpers.GetCurrentTime();
		UserBoat userBoat = GameManager.instance.gameState.boatsHolder.list.Where(boat => boat.index == shipIndex).ToList()[0];

		GameManager.instance.gameState.TryToBuy(new List<ItemWithCount>() { new ItemWithCount { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = Helpers.GetSpeedUpCost(userBoat.finish_time - currentTime) } }, "SpeedUp", "Boat", () => {
			userBoat.finish_time = Helpers.GetCurrentTime();
			if (userBoat.result.Count == 0) {
				BoatsGenerator.GenerateBoatReward(userBoat);
			}
			_speedUpShipButtons[shipIndex].SetActive(false);
			_speedUpAdShipButtons[shipIndex].SetActive(false);
			_ships[userBoat.index].GetComponent<Animator>().Play("Ship"+ (userBoat.index+1) +"_arrive");
			_shipStates[userBoat.index] = SHIP_STATE_ARRIVING;

			GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);

			FillResultBoxes(_ships[userBoat.index], userBoat);

			GameManager.instance.GUI.UpdateIndicators();
			GameManager.instance.TutorialEngine.Process();
		}, true, false);
	}

	public void CollectBoxes(int shipIndex) {
		if (GameManager.instance.atFriendsFarm) {
			return;
		}

		UserBoat userBoat = GameManager.instance.gameState.boatsHolder.list.Where(boat => boat.index == shipIndex).ToList()[0];

		// Collection requires that the ship is shown as arriving and that its time has ended.
		// Before Tutorial_19 is completed, the rewards are added directly without going through
		// TryToCollect.
		if (_shipStates[shipIndex] == SHIP_STATE_ARRIVING && userBoat.finish_time <= Helpers.GetCurrentTime()) {
			if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_19"))
			{
				doCollectBoxesJob(shipIndex, userBoat);
			}
			else
			{
				GameManager.instance.gameState.TryToCollect(userBoat.result, "Boat", userBoat.id, () => {
					doCollectBoxesJob(shipIndex, userBoat);
				}, false, false);
			}
		}
	}

	/// <summary>
	/// Adds the rewards, deletes the boat and lets BoatsGenerator.CheckBoats refill the list. The
	/// lookup below needs a boat with the same index to exist afterwards, or the [0] access throws.
	/// </summary>
	private void doCollectBoxesJob(int shipIndex, UserBoat userBoat)
    {
		GameManager.instance.gameState.AddItems(userBoat.result, "Boat", userBoat.id, false);
		FlyingIcon.AnimateIcons(userBoat.result, _ships[shipIndex].transform.Find("ShipFront/Mask/BoxesGroup/Container").transform);

		GameManager.instance.gameState.boatsHolder.delete(userBoat);
		BoatsGenerator.CheckBoats();

		_ships[shipIndex].GetComponent<Animator>().Play("Ship"+ (shipIndex+1) +"_unload");
		_shipStates[shipIndex] = SHIP_STATE_LOAD;

		FillOrderBoxes(_ships[shipIndex], GameManager.instance.gameState.boatsHolder.list.Where(boat => boat.index == shipIndex).ToList()[0]);

		GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);

		GameManager.instance.GUI.UpdateIndicators();
		GameManager.instance.TutorialEngine.Process();
	}

	/// <summary>
	/// The cost table is keyed by the number the next boat would have, BoughtBoats + 1. Nothing
	/// happens when that key is missing. After buying, the new ship uses slot BoughtBoats - 1 and
	/// the boat added last by CheckBoats.
	/// </summary>
	public void BuyNewBoat() {
		if (!GameConfiguration.newBoatCostConfiguration.dict.ContainsKey(GameManager.instance.gameState.BoughtBoats + 1)) {
			return;
		}

		NewBoatCostConfiguration boatCost = GameConfiguration.newBoatCostConfiguration.dict[GameManager.instance.gameState.BoughtBoats + 1];
		GameManager.instance.gameState.TryToBuy(new List<ItemWithCount>() { new ItemWithCount { item_id = boatCost.item_id, item_count = boatCost.item_count } }, "Boat", "-1", () => {
			GameManager.instance.gameState.BoughtBoats++;
			DrawBuyBoatControls();
			BoatsGenerator.CheckBoats();

			_ships[GameManager.instance.gameState.BoughtBoats - 1].SetActive(true);
			_ships[GameManager.instance.gameState.BoughtBoats - 1].GetComponent<Animator>().Play("Ship"+ GameManager.instance.gameState.BoughtBoats +"_order");
			_shipStates[GameManager.instance.gameState.BoughtBoats - 1] = SHIP_STATE_LOAD;
			FillOrderBoxes(_ships[GameManager.instance.gameState.BoughtBoats - 1], GameManager.instance.gameState.boatsHolder.list.Last());

			GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().RedrawBoats();
			GameManager.instance.GUI.UpdateIndicators();

			GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].UpdateState();
			GameManager.instance.TutorialEngine.Process();
		}, true, false);
	}

	/// <summary>
	/// Hides all restriction and buy controls, then shows one pier for each boat bought. For the
	/// next slot, it shows either a level restriction or the buy button, which is hidden on a
	/// friend's farm.
	/// </summary>
	private void DrawBuyBoatControls() {
		transform.Find("Restriction2").gameObject.SetActive(false);
		transform.Find("Restriction3").gameObject.SetActive(false);
		transform.Find("BuyBoat2").gameObject.SetActive(false);
		transform.Find("BuyBoat3").gameObject.SetActive(false);
		transform.Find("Pear1").gameObject.SetActive(GameManager.instance.gameState.BoughtBoats >= 1);
		transform.Find("Pear2").gameObject.SetActive(GameManager.instance.gameState.BoughtBoats >= 2);
		transform.Find("Pear3").gameObject.SetActive(GameManager.instance.gameState.BoughtBoats >= 3);

		int currentLevel = GameManager.instance.gameState.getUserLevel(-1, false);

		if (GameManager.instance.gameState.BoughtBoats < 3)
		{
			// The required level is the lowest level id whose boat_count equals the next boat
			// count. For example, with one boat bought and levels 8, 9 and 10 allowing two boats,
			// the restriction is level 8.
			int levelRestriction = GameConfiguration.levels.list.Where(configuration => configuration.boat_count == GameManager.instance.gameState.BoughtBoats + 1)
				.Min(configuration => configuration.id);

			if (currentLevel < levelRestriction)
			{
				transform.Find("Restriction" + (GameManager.instance.gameState.BoughtBoats + 1)).gameObject.SetActive(true);
				transform.Find("Restriction" + (GameManager.instance.gameState.BoughtBoats + 1) + "/Text").GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("dock_window_available_at"), levelRestriction);
			}
			else
			{
				NewBoatCostConfiguration boatCost = GameConfiguration.newBoatCostConfiguration.dict[GameManager.instance.gameState.BoughtBoats + 1];
				transform.Find("Pear" + (GameManager.instance.gameState.BoughtBoats + 1)).gameObject.SetActive(true);
				transform.Find("BuyBoat" + (GameManager.instance.gameState.BoughtBoats + 1)).gameObject.SetActive(!GameManager.instance.atFriendsFarm);
				transform.Find("BuyBoat" + (GameManager.instance.gameState.BoughtBoats + 1) + "/AddBoat" + (GameManager.instance.gameState.BoughtBoats + 1) + "/Count").GetComponent<Text>().text = boatCost.item_count.ToString();
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("BuyBoat" + (GameManager.instance.gameState.BoughtBoats + 1) + "/AddBoat" + (GameManager.instance.gameState.BoughtBoats + 1) + "/Count") as RectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("BuyBoat" + (GameManager.instance.gameState.BoughtBoats + 1) + "/AddBoat" + (GameManager.instance.gameState.BoughtBoats + 1)) as RectTransform);
			}
		}
	}

	/// <summary>
	/// Hides all five item stickers and the bomb sticker. This is needed because a ship's result
	/// view is reused across trips.
	/// </summary>
	private void ResetResultBoxesState(GameObject container) {
		for (int i = 1; i <= 5; i++) {
			container.transform.Find("Sticker" + i).GetComponent<Image>().enabled = false;
			container.transform.Find("Sticker" + i + "/Item").GetComponent<Image>().enabled = false;
		}

		container.transform.Find("StickerBomb").GetComponent<Image>().enabled = false;
	}

	/// <summary>
	/// Stickers are filled in reward order, starting from Sticker1. Unused stickers stay hidden
	/// from the reset.
	/// </summary>
	private void FillResultSticker(List<UserBoatReward> userBoatRewards, GameObject container) {
		for (int i = 0; i < userBoatRewards.Count; i++) {
			UserBoatReward boatResult = userBoatRewards[i];

			container.transform.Find("Sticker" + (i + 1)).GetComponent<Image>().enabled = true;
			container.transform.Find("Sticker" + (i + 1) + "/Item").GetComponent<Image>().enabled = true;
			container.transform.Find("Sticker" + (i + 1) + "/Item").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(boatResult.item_id).IconName);
		}
	}

	/// <summary>
	/// Any number of mine-tool rewards shows the single bomb sticker, and an empty list leaves it
	/// hidden.
	/// </summary>
	private void FillMineSticker(List<UserBoatReward> userBoatResult, GameObject container) {
		if (userBoatResult.Count == 0)
			return;

		container.transform.Find("StickerBomb").GetComponent<Image>().enabled = true;
	}

}
