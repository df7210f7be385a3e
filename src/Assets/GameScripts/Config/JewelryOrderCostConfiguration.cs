/*
 * Item-and-count cost row that is linked to a jewelry order by order_id.
 */
using System;

[Serializable]
public class JewelryOrderCostConfiguration : ItemWithCount
{
    public int order_id;
}
