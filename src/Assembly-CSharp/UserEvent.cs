/*
 * Event record with start and end times, earned items and UFOs, plus a debug string built against
 * the current time.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class UserEvent : BaseIdClass
{
	public int start_time;
	public int end_time;
	public bool all_rewards_taken = false;
	public List<ItemWithCount> total_earned = new List<ItemWithCount> ();
	public List<UserUfo> ufos = new List<UserUfo> ();

	public string ToString (int id = -1)
	{
		int time = Helpers.GetCurrentTime ();
		// Times print as offsets from now, so passed times are negative; for example, start_time
		// 100 at time 150 prints ST: -50.
		return "UFOS: " + ufos.Count + " ST: " + (start_time - time) + " ET: " + (end_time - time);
	}
}
