/*
 * Per-level config row holding caps, timers and coefficients; its static helper returns the row
 * for the player's current level.
 */
using System;

[Serializable]
public class LevelConfiguration : BaseIdClass
{
    public int exp;
    public int max_beds;
    public int box_help_max_count;
    public int max_extensions;
    public int orders_max;
    public int regions_max;
    public int orders_cancel_time;
    public int boat_count;
    public int boat_time;
    public int boat_send_time;
    public float sc_coef;
    public int money_at_hour;
    public float hc_to_sc;
    public float order_need_xp;
    public float order_xp_mp;
    public float collection_coef;

	/// <summary>
	/// Indexes GameConfiguration.levels.dict by the user's current level, so each row's key must
	/// equal its level number.
	/// </summary>
	public static LevelConfiguration getCurrentLevelConfiguration()
	{
		return GameConfiguration.levels.dict[GameManager.instance.gameState.getUserLevel()];
	}
}
