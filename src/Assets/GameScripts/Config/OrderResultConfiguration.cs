/*
 * Item-and-count result row that is linked to an order through order_id.
 */
using UnityEngine;
using System;

[Serializable]
public class OrderResultConfiguration : ItemWithCount
{
    public int order_id;
}
