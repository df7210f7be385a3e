/*
 * Item-and-count reward entry keyed by boat number and group.
 */
using UnityEngine;

[System.Serializable]
public class BoatHardRewardConfiguration: ItemWithCount {
	public int boat_num;
	public int group_id;
}
