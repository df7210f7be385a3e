/*
 * Mine reward row linking a cost_item_id to a rewarded item, along with prob and exp.
 */
using UnityEngine;
using System;

[Serializable]
public class MineRewardConfiguration : BaseIdClass
{
    public int cost_item_id;
    public int item_id;
    public int prob;
    public int exp;
    public int f;
}
