/*
 * Item-and-count cost row that is linked to a seed by seed_id.
 */
using UnityEngine;
using System;

[Serializable]
public class SeedCostConfiguration : ItemWithCount
{
    public int seed_id;
}
