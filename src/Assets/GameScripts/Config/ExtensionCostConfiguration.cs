/*
 * Item-and-count cost row that is linked to an extension through extension_id.
 */
using UnityEngine;
using System;

[Serializable]
public class ExtensionCostConfiguration : ItemWithCount
{
    public int extension_id;
}
