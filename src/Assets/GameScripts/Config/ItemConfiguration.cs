/*
 * Item config row plus the shared item id, type and building-type constants, together with static
 * helpers that classify ids. The warehouse helpers read two exclusion lists that the static
 * constructor fills before any static member is used, and IconName picks an icon string from the
 * id range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class ItemConfiguration : BaseIdClass
{
    public const int ITEM_EXP = 1;
	public const int ITEM_MONEY = 2;
	public const int ITEM_DIAMONDS = 3;
	public const int ITEM_OK = 4;
	public const int ITEM_TICKET = 5;
	public const int ITEM_BEAUTY = 6;
	public const int ITEM_ENERGY = 8;
	/// <summary>
	/// These aliases share their values with the base constants, so ITEM_GOLD == ITEM_MONEY and
	/// ITEM_MUD_DOLLAR == ITEM_ENERGY.
	/// </summary>
	public const int ITEM_GOLD = ITEM_MONEY;
	public const int ITEM_PREMIUM_CURRENCY = ITEM_DIAMONDS;
	public const int ITEM_VOUCHER = ITEM_TICKET;
	public const int ITEM_MUD_DOLLAR = ITEM_ENERGY;

	/// <summary>
	/// Ids from 10 to 99 inclusive are hero reputation items; IsHeroReputation, IconName and
	/// HeroConfiguration all rely on this range.
	/// </summary>
	public const int ITEM_MIN_HERO_ID = 10;
	public const int ITEM_MAX_HERO_ID = 99;

	public const int ITEM_EGG = 210;
	public const int ITEM_MILK = 200;
	public const int ITEM_BACON = 230;
	public const int ITEM_WOOL = 220;
	public const int ITEM_SAW = 481;
	public const int ITEM_WEAT = 100;
	public const int ITEM_AXE = 480;
	public const int ITEM_PICK = 482;
	public const int ITEM_PUMPKIN = 109;

	/// <summary>
	/// These ids are static fields rather than const, so they are read at runtime and cannot serve
	/// as switch case labels.
	/// </summary>
	public static int ITEM_WOOD = 1100;
	public static int ITEM_MINE_PICK = 1080;
    public static int ITEM_MINE_SQUIB = 1081;
	public static int ITEM_MINE_DYNAMITE = 1082;
	public static int ITEM_WATERING_CAN = 1083;
	public static int ITEM_BRICK = 1050;
	public static int ITEM_ROOF_TILES = 1051;
	public static int ITEM_BOLT = 1052;
	public static int ITEM_ANGLE_IRON = 1053;
	public static int ITEM_NAILS = 1054;
	public static int ITEM_PAINT = 1055;
	public static int ITEM_GLOVES = 1056;
	public static int ITEM_SEKATEORS = 1057;
	public static int ITEM_GOGGLE = 1058;

	public static int ITEM_TYPE_CURRENCY = 1;
	public static int ITEM_TYPE_HEROES = 2;
	public static int ITEM_TYPE_SIMPLE_ITEM = 3;
	public static int ITEM_TYPE_SUPER_ITEM = 4;
	public static int ITEM_TYPE_TRASH_REMOVER = 5;
	public static int ITEM_TYPE_ORE = 6;
    public static int ITEM_TYPE_FOR_BUILD = 7; 
	public static int ITEM_TYPE_COLLECTION = 11;

    public static int ITEM_IRON_ORE = 460;
    public static int ITEM_BRONZE_ORE = 461;
    public static int ITEM_SILVER_ORE = 462;
    public static int ITEM_GOLD_ORE = 463;

    public static int ITEM_IRON_INGOT = 510;
    public static int ITEM_BRONZE_INGOT = 511;
    public static int ITEM_SILVER_INGOT = 512;
    public static int ITEM_GOLD_INGOT = 513;

    public static int ITEM_CLOACK = 1021;
    public static int ITEM_BEARD = 1022;
    public static int ITEM_STICK = 1023;

    /// <summary>
    /// This equals ITEM_WEAT (100), so IsWarehouseItem rejects every id below it, including the
    /// currencies 1 to 8 and the hero reputations 10 to 99.
    /// </summary>
    public static int MINIMUM_VALUABLE_ITEM = ITEM_WEAT;

    public static int ITEM_BUILDING_TYPE_PLANT = 1;
    public static int ITEM_BUILDING_TYPE_TREE = 2;
    public static int ITEM_BUILDING_TYPE_FACTORY = 3;
    public static int ITEM_BUILDING_TYPE_TRASH = 4;
    public static int ITEM_BUILDING_TYPE_ANIMAL = 5;

    public static int ITEM_SUBTYPE_SEED = 1;

	/// <summary>
	/// Both lists are filled in the static constructor; the warehouse checks assume that they are
	/// non-null.
	/// </summary>
	private static List<int> _ignoreWarehouseItems;
	private static List<int> _ignoreWarehouseTypes;

	public static bool IsForMine(int itemId)
	{
		return itemId == ITEM_MINE_PICK || itemId == ITEM_MINE_SQUIB || itemId == ITEM_MINE_DYNAMITE;
	}

	/// <summary>
	/// Requires the id to be at least 100 and not in the exclusion list: 1100 returns true, while
	/// 1080 is excluded and returns false.
	/// </summary>
	public static bool IsWarehouseItem(int itemId)
	{
		return itemId >= MINIMUM_VALUABLE_ITEM && _ignoreWarehouseItems.IndexOf (itemId) == -1;
	}

	/// <summary>
	/// Only type 11, the collection type, is in the exclusion list, so every other type returns
	/// true.
	/// </summary>
	public static bool IsWarehouseType(int itemType)
	{
		return _ignoreWarehouseTypes.IndexOf (itemType) == -1;
	}

	public static bool IsHeroReputation(int itemId)
	{
		return itemId >= ITEM_MIN_HERO_ID && itemId <= ITEM_MAX_HERO_ID;
	}

    /// <summary>
    /// Runs once before the first use of any static member, after the static field initializers, so
    /// the constants above are already set when they are added here.
    /// </summary>
    static ItemConfiguration()
    {
		List<int> allowItems;

		allowItems = new List<int> ();
		allowItems.Add (ITEM_MINE_PICK);
		allowItems.Add (ITEM_MINE_SQUIB);
		allowItems.Add (ITEM_MINE_DYNAMITE);
		allowItems.Add (ITEM_WATERING_CAN);

		_ignoreWarehouseItems = allowItems;

		allowItems = new List<int> ();
		allowItems.Add (ITEM_TYPE_COLLECTION);

		_ignoreWarehouseTypes = allowItems;
    }

    public string name;
	public string image;
	public int level;
	public string description;
	public float buy_price;
	public int sell_price;
	public int for_orders;
	public int for_boats;
	public int for_ufo;
	public int item_type;
    public int item_sub_type;
    public int item_building_type;
    public int orders_exp;
	public int orders_money;
    public int boats_exp;
	public int ufo_exp;
	public int ufo_money;
	public int is_first;
	public float seed_f;
    public int sum_time;
    public int pack_count;
    public int notification;
    public int item_boat_box_hard_restriction_level_1;
    public int item_boat_box_hard_restriction_level_2;
    public int item_boat_box_hard_allow_level_1;
    public int item_boat_box_hard_allow_level_2;
    public int item_boat_box_medium_restriction_level_1;
    public int item_boat_box_medium_restriction_level_2;
    public int item_boat_box_easy_restriction_level_1;
    public int item_boat_box_easy_restriction_level_2;
    public int item_boat_box_easy_restriction_level_3;
    public int item_boat_hard_count;

    /// <summary>
    /// Ids below 10 use image as it is, ids from 10 to 99 share the single "ic_rep" icon, and all
    /// other ids append "_i" to image, so an image "x" gives "x_i".
    /// </summary>
    public string IconName
    {
        get
        {
            if(id < ITEM_MIN_HERO_ID)
            {
                return image;
            }

            if(id >= ITEM_MIN_HERO_ID && id <= ITEM_MAX_HERO_ID)
            {
                return "ic_rep";
            }

            return image + "_i";
        }
    }

	/// <summary>
	/// Only the watering can counts as countless.
	/// </summary>
	public static bool IsCountless(int itemId)
	{
		return itemId == ITEM_WATERING_CAN;
	}
}
