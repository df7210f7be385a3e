/*
 * Holds fixed lookup data as plain strings. One static dictionary maps lowercase resource
 * identifiers to display labels, and the string constants name where a resource change came from.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomGAVariables
{
    /// <summary>
    /// Static and mutable, so every caller shares one instance. Keys mix underscores and hyphens
    /// and must match exactly; for example, "ic_gold" yields "Coins". Reading a missing key with
    /// the indexer throws KeyNotFoundException, while TryGetValue returns false.
    /// </summary>
    public static Dictionary<string, string> ResourceTypes = new Dictionary<string, string> {
        {"level", "Level"},
        {"ic_exp", "Exp"},
        {"ic_gold", "Coins"},
        {"ic_crystal", "Diamonds"},
        {"ic_ticket", "Tickets"},
        {"brick", "Brick"},
        {"roof-tiles", "RoofTiles"},
        {"bolt", "Bolt"},
        {"angle-iron", "Angles"},
        {"nails", "Nails"},
        {"paint", "Paint"},
        {"gloves", "Gloves"},
        {"sekateors", "Sekateors"},
        {"goggle", "Goggles"},
        {"pickaxe", "Pickaxe"},
        {"petard", "Petard"},
        {"dynamite", "Dynamite"}
    };

    /// <summary>
    /// These are const values, so their text is compiled into each caller; changing one needs
    /// callers rebuilt.
    /// </summary>
    public const string SOURCE_BED = "Bed";
    public const string SOURCE_ANIMAL = "Animal";
    public const string SOURCE_BUILDING = "Building";
    public const string SOURCE_ORDER = "Order";
    public const string SOURCE_BOAT = "Boat";
    public const string SOURCE_SHOP = "Shop";
    public const string SOURCE_CRAFT = "Craft";
    public const string SOURCE_TREE = "Tree";
    public const string SOURCE_BUY_WINDOW = "BuyWindow";
    public const string SOURCE_UPGRADE = "Upgrade";
    public const string SOURCE_UNKNOWN = "Unknown";
    public const string SOURCE_DAILY = "Daily";
    public const string SOURCE_MINE = "Mine";
    public const string SOURCE_BANK = "Bank";
    public const string SOURCE_WAREHOUSE = "Warehouse";
    public const string SOURCE_SPEED_UP = "SpeedUp";
    public const string SOURCE_CHEST = "Chest";
    public const string SOURCE_LOTTERY = "Lottery";
    public const string SOURCE_DUNGEON = "Dungeon";
    public const string SOURCE_EVENT_WINDOW = "EventWindow";
    public const string SOURCE_TRASH = "Trash";
    public const string SOURCE_EXTENSION = "Extension";
}
