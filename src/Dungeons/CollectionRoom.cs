/*
 * Drives one collection room through three visual states from its UserRoom status: closed, empty
 * and opened. Awake caches child objects and the UserRoom for roomId, and Start calls UpdateRoom,
 * which toggles the backgrounds and fills the panel for the current state. Paying energy moves a
 * closed room to empty, and paying money moves an empty room to opened. Each purchase enables
 * animators and schedules UpdateRoomAfterAnimation after a fixed delay, which redraws the room and
 * runs the tutorial step. In the opened state it refreshes every CollectionItem and hands the
 * UserRoom to the CollectionProgress panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class CollectionRoom : MonoBehaviour {

    /// <summary>
    /// Rewards per collection; CollectionProgress builds one star per reward and treats reward
    /// number 5 as the final one.
    /// </summary>
    public const int REWARD_COUNT = 5;
    /// <summary>
    /// Delays in seconds passed to Invoke, so the full redraw happens after the unlock or decorate
    /// animation has played.
    /// </summary>
    public const float CLOSE_ANIMATION_LENGTH = 1.0f;
    public const float DECORATE_ANIMATION_LENGTH = 3.0f;

    /// <summary>
    /// Read once in Awake, so changing it afterwards does not rebind _userRoom.
    /// </summary>
    public int roomId;

    private GameObject _backgroundDecorated;
    private GameObject _backgroundEmpty;
    private GameObject _backgroundClosed;
    private GameObject _collectionCase;

    private Text _closedContinentName;
    private Text _closedCost;
    private Button _openButton;

    private Text _emptyContinentName;
    private Text _emptyCost;
    private Button _decorateButton;

    private Button _infoButton;

    private Animator _closeAnimator;
    private Animator _decorationAnimator;
    private Animator _caseAnimator;

    public CollectionProgress collectionProgress;
    public List<CollectionItem> roomItems;

    private UserRoom _userRoom;

    private void Awake() {
        // SetStatus and the purchase callbacks change this room's status, and UpdateRoom reads it
        // to pick the state.
        _userRoom = GameManager.instance.gameState.GetUserRoom(roomId);

        _backgroundDecorated = transform.Find("RoomDecorated").gameObject;
        _backgroundEmpty = transform.Find("RoomEmpty").gameObject;
        _backgroundClosed = transform.Find("RoomClosed").gameObject;
        _collectionCase = transform.Find("CollectionCase").gameObject;

        _closedContinentName = transform.Find("RoomClosed/RoomName/ContinentName").GetComponent<Text>();
        _closedCost = transform.Find("RoomClosed/Button/UnlockCost/Price/Count").GetComponent<Text>();
        _openButton = transform.Find("RoomClosed/Button").GetComponent<Button>();

        _emptyContinentName = transform.Find("RoomEmpty/RoomName/ContinentName").GetComponent<Text>();
        _emptyCost = transform.Find("RoomEmpty/GreenButton/Count").GetComponent<Text>();
        _decorateButton = transform.Find("RoomEmpty/GreenButton").GetComponent<Button>();

        _infoButton = transform.Find("RoomDecorated/Info").GetComponent<Button>();
        _infoButton.onClick.RemoveAllListeners();
        _infoButton.onClick.AddListener(OnInfoButtonClick);

        _closeAnimator = _backgroundClosed.GetComponent<Animator>();
        _decorationAnimator = _backgroundDecorated.GetComponent<Animator>();
        _caseAnimator = _collectionCase.GetComponent<Animator>();

        // On a friend's farm the buy buttons are hidden, so rooms there can only be viewed.
        if(GameManager.instance.atFriendsFarm) {
            _openButton.gameObject.SetActive(false);
            _decorateButton.gameObject.SetActive(false);
        } else {
            _openButton.gameObject.SetActive(true);
            _decorateButton.gameObject.SetActive(true);
        }
    }

    private void Start() {
        UpdateRoom();
    }

    public void UpdateRoom() {
        // A status that matches no case leaves every object as it was.
        switch(_userRoom.status) {
            case UserRoom.STATUS_CLOSED:
                _backgroundDecorated.SetActive(false);
                _backgroundEmpty.SetActive(false);
                _backgroundClosed.SetActive(true);
                _collectionCase.SetActive(false);
                UpdateClosedRoom();
                break;
            case UserRoom.STATUS_EMPTY:
                _backgroundDecorated.SetActive(false);
                _backgroundEmpty.SetActive(true);
                _backgroundClosed.SetActive(false);
                _collectionCase.SetActive(false);
                UpdateEmptyRoom();
                break;
            case UserRoom.STATUS_OPENED:
                _backgroundDecorated.SetActive(true);
                _backgroundEmpty.SetActive(false);
                _backgroundClosed.SetActive(false);
                _collectionCase.SetActive(true);
                UpdateItems();
                UpdateRewardPanel();
                break;
        }
    }

    /// <summary>
    /// Writes the status and redraws at once, so callers need no separate UpdateRoom call.
    /// </summary>
    public void SetStatus(int newStatus) {
        _userRoom.status = newStatus;
        UpdateRoom();
    }

    public void UpdateItems() {
        foreach(CollectionItem item in roomItems) {
            item.UpdateItem();
        }
    }

    public void UpdateRewardPanel() {
        collectionProgress.UpdateProgress(_userRoom);
    }

    private void UpdateClosedRoom() {
        // The localized template gets the translated room name, then the translated region name,
        // as its arguments.
        _closedContinentName.text = string.Format(LanguageManager.Instance.GetTextValue("dungeon_unlock_room_text"),
                                                    GameConfiguration.GetTranslation(_userRoom.Configuration.name),
                                                    LanguageManager.Instance.GetTextValue(Region.regionsNameKeys[_userRoom.Configuration.Region]));
        _closedCost.text = _userRoom.Configuration.ItemCost(ItemConfiguration.ITEM_ENERGY).item_count.ToString();
        // Rebinding on every refresh keeps exactly one UnlockRoom listener, however often
        // UpdateRoom runs.
        _openButton.onClick.RemoveAllListeners();
        _openButton.onClick.AddListener(UnlockRoom);
    }

    /// <summary>
    /// Called by name through Invoke once an animation ends; it redraws from the new status and
    /// lets the tutorial react.
    /// </summary>
    private void UpdateRoomAfterAnimation() {
        UpdateRoom();
        GameManager.instance.TutorialEngine.Process();
    }

    private void UnlockRoom() {
        List<RoomCostConfiguration> roomCosts = new List<RoomCostConfiguration>() {
            _userRoom.Configuration.ItemCost(ItemConfiguration.ITEM_ENERGY)
        };
        // The state change sits in the callback, so the status moves only when TryToBuy invokes
        // it.
        GameManager.instance.gameState.TryToBuy(roomCosts, "Unknown", _userRoom.id.ToString(), () => {
            _userRoom.status = UserRoom.STATUS_EMPTY;
            // Dropping the listener stops another unlock purchase while the closing animation
            // plays.
            _openButton.onClick.RemoveAllListeners();
            _closeAnimator.enabled = true;
            // The empty background is shown while the closed one is still active; UpdateRoom hides
            // the closed one only after CLOSE_ANIMATION_LENGTH.
            _backgroundEmpty.SetActive(true);
            UpdateEmptyRoom();
            Invoke("UpdateRoomAfterAnimation", CLOSE_ANIMATION_LENGTH);
        });
    }

    private void UpdateEmptyRoom() {
        _emptyContinentName.text = string.Format(LanguageManager.Instance.GetTextValue("dungeon_unlock_room_text"),
                                                    GameConfiguration.GetTranslation(_userRoom.Configuration.name),
                                                    LanguageManager.Instance.GetTextValue(Region.regionsNameKeys[_userRoom.Configuration.Region]));
        // Decorating costs the money item, while unlocking costs energy.
        _emptyCost.text = _userRoom.Configuration.ItemCost(ItemConfiguration.ITEM_MONEY).item_count.ToString();
        _decorateButton.onClick.RemoveAllListeners();
        _decorateButton.onClick.AddListener(DecorateRoom);
    }

    private void DecorateRoom() {
        List<RoomCostConfiguration> roomCosts = new List<RoomCostConfiguration>() {
            _userRoom.Configuration.ItemCost(ItemConfiguration.ITEM_MONEY)
        };
        GameManager.instance.gameState.TryToBuy(roomCosts, "Unknown", _userRoom.id.ToString(), () => {
            Debug.Log("Decorate Room");
            _userRoom.status = UserRoom.STATUS_OPENED;
            // The animators are enabled before UpdateRoom activates their objects, so the
            // animations start as the objects appear.
            _decorationAnimator.enabled = true;
            _caseAnimator.enabled = true;
            UpdateRoom();
            // UpdateRoom runs twice: once now to show the decorated room, and again after
            // DECORATE_ANIMATION_LENGTH along with the tutorial step.
            Invoke("UpdateRoomAfterAnimation", DECORATE_ANIMATION_LENGTH);
        });
    }

    /// <summary>
    /// Scans for the reward with the highest reward_number; on a tie the first one stays, and
    /// rewards numbered 0 or below are never picked. The prize window opens only when that reward
    /// is a building.
    /// </summary>
    private void OnInfoButtonClick() {
        List<CollectionRewardConfiguration> rewards = GameConfiguration.GetRoomRewards(_userRoom.id);
        CollectionRewardConfiguration maxReward = null;
        int maxNumber = 0;
        foreach(CollectionRewardConfiguration reward in rewards) {
            if(reward.reward_number > maxNumber) {
                maxNumber = reward.reward_number;
                maxReward = reward;
            }
        }

        if(maxReward != null && maxReward.reward_type == CollectionRewardConfiguration.TYPE_BUILDING) {
            GameManager.instance.GUI.ShowCollectionPrizeWindow(maxReward.reward_id);
        }
    }
}
