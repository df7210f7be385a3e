/*
 * Mine cost row: an item id and its reward_count, not built on ItemWithCount.
 */
using System;

[Serializable]
public class MineCostConfiguration : BaseIdClass
{
    public int item_id;
    public int reward_count;
}
