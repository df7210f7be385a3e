/*
 * Item-and-count cost entry keyed by a boat count.
 */
using UnityEngine;

[System.Serializable]
public class BoatHardCostConfiguration: ItemWithCount {
	public int boat_count;
}
