/*
 * Item-and-count reward row that is linked to a special order.
 */
using UnityEngine;
using System;

[Serializable]
public class SpecialOrderRewardConfiguration : ItemWithCount
{
    public int special_order_id;
}
