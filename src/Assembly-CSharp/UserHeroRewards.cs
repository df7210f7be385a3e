/*
 * Hero reward record with a reward type field and two type constants, letter and item.
 */
using System;

[System.Serializable]
public class UserHeroRewards : ItemWithCount
{
	public const int REWARD_TYPE_LETTER = 1;
	public const int REWARD_TYPE_ITEM = 2;
	public int hero_id;
	public int hero_reward_type;
	public int is_taken;
}
