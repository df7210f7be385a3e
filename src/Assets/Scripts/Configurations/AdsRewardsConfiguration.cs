/*
 * Weighted item-and-count entry that belongs to an ad reward group.
 */
using UnityEngine;

public class AdsRewardsConfiguration: BaseIdClass
{
	public int reward_group;
	public int item_id;
	public int item_count;
	public int weight;
}
