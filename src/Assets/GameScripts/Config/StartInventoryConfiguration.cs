/*
 * Item-and-count row type that adds no fields of its own.
 */
using UnityEngine;
using System;

[Serializable]
public class StartInventoryConfiguration : ItemWithCount
{
}
