/*
 * Reward line for an achievement, keyed by achievement type and level.
 */
using UnityEngine;

public class AchievementRewardConfiguration : ItemWithCount
{
	public int achievement_type;
	public int level;
}
