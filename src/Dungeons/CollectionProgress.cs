/*
 * Shows and advances one collection room's reward track. UpdateProgress binds a UserRoom, fills
 * the name labels, colors the stars and sets up the prize area from game-state counters. The take
 * button calls TakePrize. After the final reward it opens the main scene on that reward's
 * building; otherwise it grants the next numbered reward (a building into storage, or items with a
 * flying-icon animation), marks it taken and calls UpdateProgress again. The progress properties
 * query game state on every access, so no counts are cached here. UpdateProgress must run before
 * any click, because TakePrize reads _room.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System.Collections.Generic;
using System.Linq;

public class CollectionProgress : MonoBehaviour {

    /// <summary>
    /// Set by UpdateProgress and read by TakePrize and the reward lookups; null until the first
    /// UpdateProgress call.
    /// </summary>
    private UserRoom _room;
    private Text _collectionName;
    private Text _continentName;
    private Image _prize;
    private Image _crystal;
    private Text _crystalLabel;
    private Button _takeButton;
    /// <summary>
    /// Star images in reward order: index i stands for reward number i+1.
    /// </summary>
    private List<Image> _stars;

    private void Awake() {
        _collectionName = transform.Find("Collection Name").GetComponent<Text>();
        _continentName = transform.Find("ContinentName").GetComponent<Text>();
        _prize = transform.Find("PrizeCircle/PrizeIcon").GetComponent<Image>();
        _crystal = transform.Find("PrizeCircle/CrystalsIcon").GetComponent<Image>();
        _crystalLabel = transform.Find("PrizeCircle/CrystalsIcon/Text").GetComponent<Text>();
        _takeButton = transform.Find("PrizeCircle/GreenButtonBig").GetComponent<Button>();
        _stars = new List<Image>();
        // Looks up children Stars/Star1 through Stars/Star5 when REWARD_COUNT is 5, so the prefab
        // needs exactly those names; a missing child makes Find return null and GetComponent
        // throw.
        for(int i=1; i <= CollectionRoom.REWARD_COUNT; i++) {
            Image star = transform.Find("Stars/Star" + i).GetComponent<Image>();
            _stars.Add(star);
        }
        // Clearing listeners first leaves TakePrize as the only handler on the button.
        _takeButton.onClick.RemoveAllListeners();
        _takeButton.onClick.AddListener(TakePrize);
    }

    public void UpdateProgress(UserRoom room) {
        _room = room;
        _collectionName.text = GameConfiguration.GetTranslation(room.Configuration.name);
        _continentName.text = LanguageManager.Instance.GetTextValue(Region.regionsNameKeys[_room.Configuration.Region]);
        UpdateStars();
        UpdatePrize();
    }

    private void TakePrize() {

        // Once all rewards are taken, the button navigates instead of granting: it takes the first
        // user building of the final reward building's group type and opens the main scene on it.
        if(LastRewardCollected) {
            CollectionRewardConfiguration reward = GetLastReward();
            BuildingConfiguration config = GameConfiguration.GetBuilding(reward.reward_id);
            UserBuilding building = GameManager.instance.gameState.GetBuildingsByGroupType(config.group_type)[0];
            GameManager.instance.GoToMainScene(building.id);
        } else {
            CollectionRewardConfiguration reward = GetNextReward();
            // No configured reward has the next number, so the click does nothing.
            if(reward == null) {
                return;
            }
            if(reward.reward_type == CollectionRewardConfiguration.TYPE_BUILDING) {
                // place building somewhere
                UserBuilding newBuilding = GameManager.instance.gameState.AddBuildingToStorage(reward.reward_id);
                // Marking the reward taken before UpdateProgress advances CollectedRewardsCount,
                // so the refreshed stars and prize show the following reward.
                GameManager.instance.gameState.SetRewardTaken(reward.id);
                UpdateProgress(_room);
                GameManager.instance.GoToMainScene(newBuilding.id);
                
            } else if(reward.reward_type == CollectionRewardConfiguration.TYPE_ITEM) {
                // A one-entry list, because AddItems and AnimateIcons both take collections.
                List<ItemWithCount> rewardedItems = new List<ItemWithCount>() {
                     new ItemWithCount() { item_id = reward.reward_id, item_count = reward.reward_count }
                };

                GameManager.instance.gameState.AddItems(rewardedItems, "Unknown");
                FlyingIcon.AnimateIcons<ItemWithCount>(rewardedItems, _takeButton.transform);
                GameManager.instance.gameState.SetRewardTaken(reward.id);
                UpdateProgress(_room);
            }
        }
    }
    
    private void UpdateStars() {
        for(int i = 0; i < CollectionRoom.REWARD_COUNT; i++) {
            Image star = _stars[i];
            // Example: with 2 rewards collected, stars 0 and 1 are white and stars 2 to 4 are
            // dimmed; with 5 collected, all are white.
            bool starIsActive = LastRewardCollected || i < CollectedRewardsCount;
            star.color = starIsActive ? new Color(1, 1, 1, 1) : new Color(0.15f, 0.15f, 0.15f, 0.5f);
        }
    }

    

    private void UpdatePrize() {

        if(LastRewardCollected) {
            CollectionRewardConfiguration reward = GetLastReward();
            BuildingConfiguration config = GameConfiguration.GetBuilding(reward.reward_id);
            UserBuilding building = GameManager.instance.gameState.GetBuildingsByGroupType(config.group_type)[0];

            _crystal.gameObject.SetActive(false);
            _prize.gameObject.SetActive(true);
            // The button shows only on the player's own farm and only while the final building is
            // still in storage.
            _takeButton.gameObject.SetActive(!GameManager.instance.atFriendsFarm && building.InStorage);
            

        } else {
            CollectionRewardConfiguration reward = GetNextReward();
            // Only the reward numbered REWARD_COUNT shows the prize icon; earlier rewards show the
            // crystal icon labeled with reward_count.
            bool visualizePrize = reward.reward_number == CollectionRoom.REWARD_COUNT;
            _prize.gameObject.SetActive(visualizePrize);
            _crystal.gameObject.SetActive(!visualizePrize);
            _crystalLabel.text = reward.reward_count.ToString();

            // Example: 3 completed collections and 2 rewards taken enables the button; at 2 and 2
            // it is hidden.
            _takeButton.gameObject.SetActive(!GameManager.instance.atFriendsFarm && ComplectCount > CollectedRewardsCount);
        }
        
    }

    /// <summary>
    /// Returns the reward numbered one past the collected count, e.g. 2 collected gives reward
    /// number 3, or null if none matches.
    /// </summary>
    private CollectionRewardConfiguration GetNextReward() {
        List<CollectionRewardConfiguration> allRewards = GameConfiguration.GetRoomRewards(_room.id);
        allRewards.OrderBy(reward => reward.reward_number);
        foreach(CollectionRewardConfiguration reward in allRewards) {
            if(reward.reward_number == CollectedRewardsCount + 1) {
                return reward;
            }
        }
        return null;
    }

    private CollectionRewardConfiguration GetLastReward() {
        List<CollectionRewardConfiguration> allRewards = GameConfiguration.GetRoomRewards(_room.id);
        // Sorting by reward_number makes the last element the highest-numbered reward; an empty
        // list gives index -1 and throws.
        allRewards = allRewards.OrderBy(reward => reward.reward_number).ToList();
        return allRewards[allRewards.Count - 1];
    }

    private int ComplectCount {
        get {
            return GameManager.instance.gameState.GetCollectionCount(_room.id);
        }
    }

    /// <summary>
    /// Used as the number of rewards taken: the highest reward number marked taken for this room,
    /// which equals the count only while rewards are taken in order from 1.
    /// </summary>
    private int CollectedRewardsCount {
        get {
            return GameManager.instance.gameState.MaxCollectionRewardNumber(_room.id);
        }
    }

    private bool LastRewardCollected {
        get {
            // Exact equality, so only a value of precisely REWARD_COUNT counts as finished.
            return CollectedRewardsCount == CollectionRoom.REWARD_COUNT;
        }
    }


}
