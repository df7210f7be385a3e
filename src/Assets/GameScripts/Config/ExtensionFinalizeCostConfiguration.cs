/*
 * Item-and-count finalize cost row that is tied to an extension through extension_id.
 */
using UnityEngine;
using System;

[Serializable]
public class ExtensionFinalizeCostConfiguration : ItemWithCount
{
    public int extension_id;
}
