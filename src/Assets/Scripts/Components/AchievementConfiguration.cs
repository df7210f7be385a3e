/*
 * Holds the settings of one achievement level and the fixed codes for achievement types. The icon
 * name and the reward list are worked out on first read and cached in private fields. Rewards are
 * looked up by this entry's type and level.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementConfiguration: BaseIdClass {
	public const int MAX_ACHIEVEMENT_LEVEL = 4;
	
	public const int ACHIEVEMENT_TYPE_ORDERS = 1;
	public const int ACHIEVEMENT_TYPE_FACTORIES = 2;
	public const int ACHIEVEMENT_TYPE_BOATS = 3;
	public const int ACHIEVEMENT_TYPE_MONEY = 4;
	public const int ACHIEVEMENT_TYPE_DECORATIONS_MONEY = 5;
	public const int ACHIEVEMENT_TYPE_PRODUCTS = 6;
	public const int ACHIEVEMENT_TYPE_MILK = 7;
	public const int ACHIEVEMENT_TYPE_EGGS = 8;
	public const int ACHIEVEMENT_TYPE_WOOL = 9;
	public const int ACHIEVEMENT_TYPE_MEAT = 10;
	public const int ACHIEVEMENT_TYPE_BEDS = 11;
	public const int ACHIEVEMENT_TYPE_PLANT_BEDS = 12;
	public const int ACHIEVEMENT_TYPE_FRIENDS = 13;
	public const int ACHIEVEMENT_TYPE_DAILY = 14;
	public const int ACHIEVEMENT_TYPE_EXTENSIONS = 15;
	public const int ACHIEVEMENT_TYPE_MINER = 16;
	public const int ACHIEVEMENT_TYPE_JEWELRY = 17;
	public const int ACHIEVEMENT_TYPE_TICKETS = 18;
	public const int ACHIEVEMENT_TYPE_TREES  = 19;
	public const int ACHIEVEMENT_TYPE_WAREHOUSE  = 20;
	public const int ACHIEVEMENT_TYPE_CUT_TREES = 21;
	public const int ACHIEVEMENT_TYPE_MINE_DIAMONDS = 22;
	public const int ACHIEVEMENT_TYPE_EVENT = 23;
	public const int ACHIEVEMENT_TYPE_COLLECTIONS = 24;
	public const int ACHIEVEMENT_TYPE_WORLD_MAP = 25;

	public const int GPGS_TYPE_SIMPLE = 1;
	public const int GPGS_TYPE_INCREMENT = 2;
	
	/// <summary>
	/// Lists each type code from 1 to 25 once, in ascending order. A new type constant must also be
	/// added here to appear in this list.
	/// </summary>
	public static int[] achievements = { 
		ACHIEVEMENT_TYPE_ORDERS, ACHIEVEMENT_TYPE_FACTORIES, 
		ACHIEVEMENT_TYPE_BOATS, ACHIEVEMENT_TYPE_MONEY,
		ACHIEVEMENT_TYPE_DECORATIONS_MONEY, ACHIEVEMENT_TYPE_PRODUCTS,
		ACHIEVEMENT_TYPE_MILK, ACHIEVEMENT_TYPE_EGGS,
		ACHIEVEMENT_TYPE_WOOL, ACHIEVEMENT_TYPE_MEAT,
		ACHIEVEMENT_TYPE_BEDS, ACHIEVEMENT_TYPE_PLANT_BEDS,
		ACHIEVEMENT_TYPE_FRIENDS, ACHIEVEMENT_TYPE_DAILY,
		ACHIEVEMENT_TYPE_EXTENSIONS, ACHIEVEMENT_TYPE_MINER,
		ACHIEVEMENT_TYPE_JEWELRY, ACHIEVEMENT_TYPE_TICKETS,
		ACHIEVEMENT_TYPE_TREES, ACHIEVEMENT_TYPE_WAREHOUSE,
		ACHIEVEMENT_TYPE_CUT_TREES, ACHIEVEMENT_TYPE_MINE_DIAMONDS,
		ACHIEVEMENT_TYPE_EVENT, ACHIEVEMENT_TYPE_COLLECTIONS,
		ACHIEVEMENT_TYPE_WORLD_MAP
	};
	
	public string IconName {
		get {
			// Because of the empty check, the name is built only once per instance. A later change
			// to achievement_type keeps the old name. For example, type 3 yields achievement3_i.
			if (string.IsNullOrEmpty(_iconName)) {
				_iconName = "achievement" + achievement_type + "_i";
			}
			return _iconName;
		}
	}
	
	public int level;
	public int requirement;
	public string title;
	public string description;
	public int achievement_type; // TYPE
	public int gpgs_type; // 1 - simple, 2 - incremental
	public string gpgs_id;

	public List<AchievementRewardConfiguration> Reward {
		get {
			// Only a null value triggers the lookup. A null result from GameConfiguration is
			// therefore requested again on every read. A non-null list, even an empty one, is
			// kept, and later changes to achievement_type or level are ignored.
			if (_reward == null) {
				_reward = GameConfiguration.GetAchievementReward(achievement_type, level);
			}
			
			return _reward;
		}
	}

	private string _iconName;

	private List<AchievementRewardConfiguration> _reward;
		
}
