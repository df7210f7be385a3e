/*
 * Serializable record of one indexed timed entry: item costs, item rewards, start, finish and
 * cooldown times, and flags. ToString(int) renders it as a one-line text summary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UserUfo : BaseIdClass
{
	public int index;
	public List<UserUfoCost> cost = new List<UserUfoCost> ();
	public List<UserUfoReward> result = new List<UserUfoReward> ();
	public int start_time;
	public int finish_time;
	public int cooldown_end_time;
	public bool reward_taken;
	public bool prolonged = false;
	public bool can_finish_increased = true;

	/// <summary>
	/// Times print relative to now, so finish_time 1100 at time 1000 shows "FT: 100" and negative
	/// values lie in the past; items show their configured image name with the count in brackets.
	/// </summary>
	public string ToString (int id = -1)
	{
		string s = string.Empty;
		int time = Helpers.GetCurrentTime ();
		s += "ST: " + (start_time - time) + " FT: " + (finish_time - time) + " CET: " + (cooldown_end_time - time);
		s += " ||| I: " + index + " ||| C:";
		for (int j = 0, len = cost.Count; j < len; j++) {
			var itemConfig = GameConfiguration.GetItem (cost [j].item_id);
			s += " " + itemConfig.image + " (" + cost [j].item_count + ")";
		}
		s += " ||| R:";
		for (int j = 0, len = result.Count; j < len; j++) {
			var resultConfig = GameConfiguration.GetItem (result [j].item_id);
			s += " " + resultConfig.image + " (" + result [j].item_count + ")";
		}
		return s;
	}
}
