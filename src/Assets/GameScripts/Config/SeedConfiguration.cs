/*
 * Seed row with a level, a grow time and embedded lists of cost and reward entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SeedConfiguration : BaseIdClass
{
    public int user_level;
    public int grow_time;
    public List<SeedCostConfiguration> cost;
    public List<SeedRewardConfiguration> reward;

    /// <summary>
    /// Looks up each reward's item in order and returns the first whose sub type is 1 (seed), or
    /// null if none matches.
    /// </summary>
    public ItemConfiguration getSeedItem()
    {
        foreach (var r in this.reward)
        {
            ItemConfiguration i = GameConfiguration.GetItem(r.item_id); 

            if (i.item_sub_type == ItemConfiguration.ITEM_SUBTYPE_SEED)
            {
                return i;
            }
        }
        
        return null;
    }
}
