/*
 * Base row that pairs an item id with an integer count; many cost, reward and result rows here
 * extend it.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemWithCount : BaseIdClass
{
    public int item_id;
    public int item_count;
}
