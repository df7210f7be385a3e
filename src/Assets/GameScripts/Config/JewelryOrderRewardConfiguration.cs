/*
 * Item-and-count reward row that is linked to a jewelry order by order_id.
 */
using System;

[Serializable]
public class JewelryOrderRewardConfiguration : ItemWithCount
{
    public int order_id;
}
