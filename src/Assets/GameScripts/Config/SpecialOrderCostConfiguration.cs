/*
 * Item-and-count cost row that is linked to a special order.
 */
using System;

[Serializable]
public class SpecialOrderCostConfiguration : ItemWithCount
{
    public int special_order_id;
}
