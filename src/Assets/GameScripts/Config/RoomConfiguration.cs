/*
 * Room row with an embedded cost list, where type 1 marks a collection room.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomConfiguration : BaseIdClass 
{
	public const int COLLECTION = 1;

	public int type;
	public int sub_type;
    public string name;
	public string item_description;
	public List<RoomCostConfiguration> cost;

	public bool IsCollection
	{
		get
		{
			return type == COLLECTION;
		}
	}

	/// <summary>
	/// Non-collection rooms always report region 0, whatever their sub_type is.
	/// </summary>
	public int Region
	{
		get
		{
			return IsCollection ? sub_type : 0;
		}
	}

	/// <summary>
	/// Performs a linear scan that returns the first cost entry with a matching item id, or null
	/// when none matches.
	/// </summary>
	public RoomCostConfiguration ItemCost (int itemId)
	{
		foreach (var it in cost)
		{
			if(it.item_id == itemId)
			{
				return it;
			}
		}

		return null;
	}
}
