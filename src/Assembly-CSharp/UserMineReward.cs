/*
 * Serializable mine reward record that adds a user id to an item count.
 */
using System;

[System.Serializable]
public class UserMineReward : ItemWithCount
{
	public int user_id;
}
