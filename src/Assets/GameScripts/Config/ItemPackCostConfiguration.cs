/*
 * Cost entry for an item pack; item_count here is a float, unlike the one in ItemWithCount.
 */
using System;

[Serializable]
public class ItemPackCostConfiguration : BaseIdClass 
{
    public int item_pack_id;
    public int item_id;
    public float item_count;
}
