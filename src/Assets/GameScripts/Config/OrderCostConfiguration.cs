/*
 * Item-and-count cost row that is linked to an order through order_id.
 */
using UnityEngine;
using System;

[Serializable]
public class OrderCostConfiguration : ItemWithCount
{
    public int order_id;
}
