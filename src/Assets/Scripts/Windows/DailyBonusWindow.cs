using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily bonus: once a calendar day, the reward of the current day of the row (daily_reward_10 for the
/// player's level group in daily_10). Missing a whole day starts the row again.
/// </summary>
public class DailyBonusWindow : Window {
	public Text dayLabel;
	public Image rewardImage;
	public Text rewardLabel;

	private int _day;
	private DailyRewardConfiguration _reward;

	public static bool CanTakeDailyBonus() {
		return Helpers.GetCurrentTime() >= GameManager.instance.gameState.NextDailyBonusAt;
	}

	public override void Init(object payload, Action callback) {
		base.Init(payload, callback);

		GameState gameState = GameManager.instance.gameState;
		if (Helpers.GetCurrentTime() >= gameState.NextDailyBonusAt + GameConfiguration.SECONDS_IN_DAY) {
			gameState.CurrentDailyDay = 0;
		}

		int daysCount = GameConfiguration.dailyRewardConfiguration.list.Max(dailyReward => dailyReward.daily_id);
		_day = gameState.CurrentDailyDay % daysCount + 1;
		_reward = GameConfiguration.GetDailyReward(_day);

		dayLabel.text = _day.ToString();
		rewardImage.sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_reward.item_id).IconName);
		rewardLabel.text = _reward.item_count.ToString();
	}

	// the window's button
	public void TakeBonus() {
		if (!CanTakeDailyBonus()) {
			return;
		}

		GameState gameState = GameManager.instance.gameState;
		List<DailyRewardConfiguration> reward = new List<DailyRewardConfiguration> { _reward };
		gameState.AddItems(reward, "DailyBonus", _day);
		FlyingIcon.AnimateIcons(reward, rewardImage.transform);

		gameState.CurrentDailyDay++;
		gameState.DaysInGame++;
		gameState.NextDailyBonusAt = Helpers.GetTodayUnixTime() + GameConfiguration.SECONDS_IN_DAY;
		gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_DAILY, gameState.CurrentDailyDay);

		closeWindow(true);
	}
}
