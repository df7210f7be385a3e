/*
 * Serializable cost line of a boat: an item with its needed count.
 */
using System;

[Serializable]
public class UserBoatCost : ItemWithCount
{
 	public int index;
  public int user_id;
	public int boat_id;
	public int need_item_count;
}
