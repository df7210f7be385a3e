/*
 * Item-and-count reward row with a prob value and a user_level.
 */
using UnityEngine;
using System;

[Serializable]
public class OrderRandomRewardConfiguration : ItemWithCount
{
    public int prob;
    public int user_level;
}
