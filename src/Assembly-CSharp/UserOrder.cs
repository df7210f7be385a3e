/*
 * Order record that pairs cost and result item lists with pattern, region, pin and timing fields.
 * ToString labels the order from the pattern checks, then lists every cost and result by its
 * configured image and count. HeroId maps the first hero reputation result to a hero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UserOrder : BaseIdClass
{
	public const int PATTERN_NORMAL = 0;
	public const int PATTERN_SPECIAL = 1;
	public const int PATTERN_SUPER = 2;

	public List<UserOrderCost> cost = new List<UserOrderCost> ();
	public List<UserOrderResult> result = new List<UserOrderResult> ();
	public long user_id;
	public int index;
	public int pattern;
	public int active;
	public int create_time;
	public int cancel_start_time;
	public int cancel_finish_time;
	public int start_order_id;
	public int finish;
	public int pin;
	public int region;

	/// <summary>
	/// RegionId is region plus one, so region 0 gives RegionId 1, while ToString prints the raw
	/// region.
	/// </summary>
	public int RegionId {
		get { return this.region + 1; }
	}

	public string ToString (int id = -1)
	{
		string s = string.Empty;
		// -1 is the default and means no id prefix is printed.
		if (id != -1)
			s += id.ToString () + " ";

		// The START check must come first, because a normal order with a positive start_order_id
		// would otherwise be labelled NORMAL.
		if (IsNormal && start_order_id > 0)
			s += "Pattern: START";
		else if (IsNormal)
			s += "Pattern: NORMAL";
		else if (IsSpecial)
			s += "Pattern: SPECIAL";
		else if (IsSuper)
			s += "Pattern: SUPER";

		s += " ||| R: " + region + " ||| P: " + pin + "\n";
		s += "C:";
		for (int j = 0, len = cost.Count; j < len; j++) {
			var itemConfig = GameConfiguration.GetItem (cost [j].item_id);
			s += " " + itemConfig.image + " (" + cost [j].item_count + ")";
		}
		s += " ||| R:";
		for (int j = 0, len = result.Count; j < len; j++) {
			var resultConfig = GameConfiguration.GetItem (result [j].item_id);
			s += " " + resultConfig.image + " (" + result [j].item_count + ")";
		}
		return s;
	}

	public bool IsNormal {
		get { 
			return pattern == PATTERN_NORMAL;
		}
	}

	public bool IsSpecial {
		get {
			return pattern == PATTERN_SPECIAL;
		}
	}

	public bool IsSuper {
		get { 
			return pattern == PATTERN_SUPER;
		}
	}

	public int HeroId {
		get {
			// Returns the hero of the first reputation item in result, or 0 when there is none or
			// the list is empty.
			foreach (UserOrderResult userOrderResult in result)
				if (ItemConfiguration.IsHeroReputation (userOrderResult.item_id))
					return HeroConfiguration.HeroReputationToHeroId (userOrderResult.item_id);
			return 0;
		}
	}
}
