/*
 * Item-and-count row that also carries group_id, daily_id and a prob value.
 */
using UnityEngine;
using System;

[Serializable]
public class DailyRewardConfiguration : ItemWithCount
{
    public int group_id;
    public int daily_id;
    public int prob;
}
