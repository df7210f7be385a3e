/*
 * Renders one achievement row: Awake caches child widgets by hierarchy path, ShowAchievement
 * stores an achievement type and the player's count, and UpdateCard picks one of three layouts
 * from the achievement manager's state. The layouts are completed (progress only), reward ready
 * (reward and take button) and in progress (progress and reward, no button). Every state query
 * goes through properties that ask the manager again on each read, so the card keeps only the type
 * and count. Pressing the take button grants the reward, records it with the manager and redraws
 * the card.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ProgressBar;

public class AchievementCard : MonoBehaviour {
	private Image _icon;
	private Text _nameLabel;
	private Text _descriptionLabel;
	private Button _takeButton;
	private GameObject _rewardContainer;
	private Text _crystalLabel;
	private Text _experienceLabel;
	private GameObject _progressContainer;
	private ProgressBarBehaviour _progress;
	private Text _progressLabel;
	private Text _progressMaxLabel;

	/// <summary>
	/// Set by ShowAchievement; UpdateCard and the button handler read these, so ShowAchievement
	/// must run before either.
	/// </summary>
	private int _achievementType;
	private int _currentCount;
	/// <summary>
	/// Filled in Awake from children Star1 to Star4 in that order; UpdateCard indexes it 0 to 3.
	/// </summary>
	private List<GameObject> _stars = new List<GameObject>();
	
	private void Awake() {
		_icon = transform.Find("AchieveIcon").GetComponent<Image>();
		_nameLabel = transform.Find("TextAchieveName").GetComponent<Text>();
		_descriptionLabel = transform.Find("TextAchieveDesc").GetComponent<Text>();
		_takeButton = transform.Find("GreenButtonBig").GetComponent<Button>();
		_takeButton.onClick.AddListener(OnTakeButton);

		// Child names are built as Star1 to Star4; if a child is missing, Find returns null and
		// the .gameObject access throws.
		for (int i = 1; i <= 4; i++) {
			GameObject star = transform.Find("Star" + i).gameObject;
			_stars.Add(star);
		}

		_rewardContainer = transform.Find("Reward").gameObject;
		_crystalLabel = transform.Find("Reward/RewardCrystal/TextRewardCount").GetComponent<Text>();
		_experienceLabel = transform.Find("Reward/RewardExp/TextRewardCount").GetComponent<Text>();

		_progressContainer = transform.Find("Progress").gameObject;
		_progress = transform.Find("Progress/ProgressBar").GetComponent<ProgressBarBehaviour>();
		_progressLabel = transform.Find("Progress/TextProgress").GetComponent<Text>();
		_progressMaxLabel = transform.Find("Progress/TextProgressMax").GetComponent<Text>();
	}

	public void ShowAchievement(int achievementType, int currentCount) {
		_achievementType = achievementType;
		_currentCount = currentCount;
		UpdateCard();
	}

	public void UpdateCard() {
        // Stars show the level of the highest taken achievement, and zero stars when none is
        // taken. Example: level 2 lights Star1 and Star2 only.
        int level = MaxTakenAchievement != null ? MaxTakenAchievement.Configuration.level : 0;
        for (int i = 0; i < 4; i++) {
            _stars[i].SetActive(i < level);
        }

        // Checked before CanTakeReward, so a card at the top level never shows a take button.
        if (IsMaxLevel) {
            _descriptionLabel.gameObject.SetActive(false);
            _progressContainer.SetActive(true);
            _rewardContainer.SetActive(false);
            _takeButton.gameObject.SetActive(false);

            // Icon and title here come from the level 1 configuration of this type.
            AchievementConfiguration maxLevelAchievement = GameConfiguration.GetAchievement(_achievementType, 1);
            _icon.sprite = GameManager.instance.GetImage(maxLevelAchievement.IconName);
            _nameLabel.text = GameConfiguration.GetTranslation(maxLevelAchievement.title);
            // Passing the count as both current and full fills the bar to 100 percent for any
            // positive count, and the max label replaces the numeric label.
            SetProgress(_currentCount, _currentCount, true);
        }
        else if (CanTakeReward) {
            _descriptionLabel.gameObject.SetActive(true);
            _progressContainer.SetActive(false);
            _rewardContainer.SetActive(true);
            _takeButton.gameObject.SetActive(true);

			_icon.sprite = GameManager.instance.GetImage(NextAchivement.IconName);
			_nameLabel.text = GameConfiguration.GetTranslation(NextAchivement.title);
			_descriptionLabel.text = GameConfiguration.GetTranslation(NextAchivement.description);
			SetReward(NextAchivement);
        }
		else {
			_descriptionLabel.gameObject.SetActive(true);
			_progressContainer.SetActive(true);
			_rewardContainer.SetActive(true);
			_takeButton.gameObject.SetActive(false);
			
			_icon.sprite = GameManager.instance.GetImage(NextAchivement.IconName);
			_nameLabel.text = GameConfiguration.GetTranslation(NextAchivement.title);
			_descriptionLabel.text = GameConfiguration.GetTranslation(NextAchivement.description);
			SetProgress(_currentCount, NextAchivement.requirement);
			SetReward(NextAchivement);
		}
	}

	private void SetProgress(int currentCount, int fullCount, bool maxLevel = false) {
		if (maxLevel) {
			_progressLabel.gameObject.SetActive(false);
			_progressMaxLabel.gameObject.SetActive(true);
		}
		else {
			_progressLabel.gameObject.SetActive(true);
			_progressMaxLabel.gameObject.SetActive(false);
			_progressLabel.text = currentCount + "/" + fullCount;
		}

		// The bar takes a percentage: 3 of 10 gives 30.
		_progress.SetCurrentValue(currentCount * 100.0f / fullCount);
	}
	
	private void SetReward(AchievementConfiguration achievement) {
		// Reads the diamond and experience amounts out of the reward list by item id.
		_crystalLabel.text = Helpers.GetItemWithCount<AchievementRewardConfiguration>(achievement.Reward, ItemConfiguration.ITEM_DIAMONDS).item_count.ToString();
		_experienceLabel.text = Helpers.GetItemWithCount<AchievementRewardConfiguration>(achievement.Reward, ItemConfiguration.ITEM_EXP).item_count.ToString();
	}

    private bool CanTakeReward {
        get {
            return GameManager.instance.achievementManager.CanTake(_achievementType, _currentCount);
        }
    }

    private bool IsMaxLevel {
        get {
            return MaxTakenAchievement != null && MaxTakenAchievement.Configuration.level == AchievementConfiguration.MAX_ACHIEVEMENT_LEVEL;
        }
    }

    private UserAchievement MaxTakenAchievement {
        get {
            return GameManager.instance.achievementManager.GetMaxTakenAchievement(_achievementType);
        }
    }

    private AchievementConfiguration NextAchivement {
        get {
            return GameManager.instance.achievementManager.GetNextAchievement(_achievementType);
        }
    }

    public void OnTakeButton() {
        // The reward and the flying icons both read NextAchivement before TakeAchievement is
        // called; each read queries the manager again, so this order ties them to the achievement
        // being taken.
        GameManager.instance.gameState.AddItems(NextAchivement.Reward, "Unknown", 0, false);
        FlyingIcon.AnimateIcons(NextAchivement.Reward, _takeButton.transform);
        GameManager.instance.achievementManager.TakeAchievement(NextAchivement);
        // Redraws after taking, so the stars and layout follow the manager's new state, then
        // refreshes the building indicator.
        UpdateCard();
        GameManager.instance.achievementManager.UpdateBuildingIndicator();
    }
}
