/*
 * Item-and-count row type that adds no fields of its own beyond ItemWithCount.
 */
using UnityEngine;
using System;

[Serializable]
public class NewBoatCostConfiguration : ItemWithCount
{
}
