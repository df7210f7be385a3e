/*
 * Item-and-count finalize reward row that is tied to an extension through extension_id.
 */
using UnityEngine;
using System;

[Serializable]
public class ExtensionFinalizeRewardConfiguration : ItemWithCount
{
    public int extension_id;
}
