/*
 * Item pack row with store ids; IsBought tests whether the game state's boughtSpecialOffers
 * contains this id, and IsSpecialOffer is true when action_type is one of 5 to 9 in the
 * per-instance specialOffers list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemPackConfiguration : BaseIdClass 
{
	public int action_type;
	public int duration;
	public int cooldown;
	public int priority;
	public string google_id;
	public string apple_id;
	public string name;
	public string desc;

	public bool IsBought
	{
		get
		{
			return GameManager.instance.gameState.boughtSpecialOffers.Contains(id);
		}
	}

	private List<int> specialOffers = new List<int>(){ 5, 6, 7, 8, 9 };

	public bool IsSpecialOffer
	{
		get
		{
			return specialOffers.IndexOf (action_type) != -1;
		}
	}
}
