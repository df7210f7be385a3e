/*
 * Serializable boat order holding the items it costs and the items it rewards, with a text summary
 * built from each item's configured image.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UserBoat : BaseIdClass
{
	public int index;
	public int boat_number;
  public int user_id;
	public int time;
	public int start_time;
	public int finish_time;
	public int was_help;
	public List<UserBoatCost> cost;
	public List<UserBoatReward> result;
	
	/// <summary>
	/// Both lists start empty, so ToString works on a newly built boat.
	/// </summary>
	public UserBoat()
	{
		cost = new List<UserBoatCost>();
		result = new List<UserBoatReward>();
	}

	/// <summary>
	/// For index 2 with one cost needing 3 and no rewards, this yields "I: 2 ||| C: &lt;image&gt;
	/// (3) ||| R:", with the cost item's configured image in place of &lt;image&gt;.
	/// </summary>
	public string ToString(int id = -1) 
	{
		string line = string.Empty;
		line += "I: " + index + " ||| C:";
		for (int i = 0; i < cost.Count; i++)
		{
			line += " " + GameConfiguration.GetItem(cost[i].item_id).image + " (" + cost[i].need_item_count + ")";
		}
		line += " ||| R:";
		
		for (int i = 0; i < result.Count; i++)
		{
			line += " " + GameConfiguration.GetItem(result[i].item_id).image + " (" + result[i].item_count + ")";
		}

		return line;
	}
}
