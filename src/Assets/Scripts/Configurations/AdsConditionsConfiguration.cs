/*
 * Configuration row of ad conditions with hourly and daily limits, tied to a reward group.
 */
using UnityEngine;

public class AdsConditionsConfiguration: BaseIdClass
{
	public int payer;
	public int diamonds;
	public float ltv;
	public string country;
	public int min_level;
	public int hourly_count;
	public int daily_count;
	public int reward_group;
	public int craft_count_for_period;
}
