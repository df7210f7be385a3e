/*
 * Serializable boat reward record that adds an index, a user id, a boat id and a pack flag to an
 * item count.
 */
using System;

[System.Serializable]
public class UserBoatReward : ItemWithCount
{
	public int index;
	public int user_id;
	public int boat_id;
	public int is_pack;
}
