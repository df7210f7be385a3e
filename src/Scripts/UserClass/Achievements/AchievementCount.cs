/*
 * Serializable record pairing an achievement type with a count.
 */
using System;

[System.Serializable]
public class AchievementCount : BaseIdClass
{
	public int achievementType;
	public int count;
}
