/*
 * Serializable user achievement whose reward flag starts false.
 */
using System;

[System.Serializable]
public class UserAchievement : BaseIdClass
{
	public int achievementId;
	public bool rewardTaken;

	public UserAchievement(int achievementId)
	{
		this.achievementId = achievementId;
		this.rewardTaken = false;
	}

	/// <summary>
	/// Indexes the configuration's dict by achievementId on every read.
	/// </summary>
	public AchievementConfiguration Configuration
	{
		get { return GameConfiguration.achievementConfiguration.dict[achievementId]; }
	}
}
