/*
 * Item-and-count reward row that is linked to a seed by seed_id.
 */
using UnityEngine;
using System;

[Serializable]
public class SeedRewardConfiguration : ItemWithCount
{
    public int seed_id;
}
