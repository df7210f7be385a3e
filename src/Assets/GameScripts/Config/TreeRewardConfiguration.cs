/*
 * Serializable record extending ItemWithCount with integer tree_id and step fields.
 */
using UnityEngine;
using System;

[Serializable]
public class TreeRewardConfiguration : ItemWithCount
{
    public int tree_id;
    public int step;
}
