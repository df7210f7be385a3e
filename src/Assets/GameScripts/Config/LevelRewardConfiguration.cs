/*
 * Item-and-count reward row that is attached to a level through level_id.
 */
using UnityEngine;
using System;

[Serializable]
public class LevelRewardConfiguration : ItemWithCount
{
    public int level_id;
}
