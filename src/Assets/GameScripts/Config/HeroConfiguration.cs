/*
 * Hero config row with constants for nine hero ids, 1 through 9, plus static converters between
 * hero ids and the reputation item ids that ItemConfiguration reserves from 10 to 99.
 */
using UnityEngine;
using System;

[Serializable]
public class HeroConfiguration : BaseIdClass
{
    public const int HERO_STEEL = 1;
    public const int HERO_TYPHOON = 2;
    public const int HERO_SCRIPT = 3;
    public const int HERO_WINDBREAK = 4;
    public const int HERO_WILDIVY = 5;
    public const int HERO_SENSEI = 6;
    public const int HERO_HOROLOGIST = 7;
    public const int HERO_QUARTZ = 8;
    public const int HERO_STORM = 9;

    public string name;
    public string image;
    public int user_level;
    public int item_id;

    public string greeting_title;
    public string greeting_text;
    public string greeting_social;
    public string hint;

    /// <summary>
    /// Shifts the id by ITEM_MIN_HERO_ID minus HERO_STEEL, so hero 1 maps to item 10 and hero 9 to
    /// item 18; HeroReputationToHeroId reverses it, and neither method checks the range.
    /// </summary>
    public static int HeroIdToHeroReputation(int heroId)
	{
        return heroId - HERO_STEEL + ItemConfiguration.ITEM_MIN_HERO_ID;
    }

    public static int HeroReputationToHeroId(int itemId)
	{
        return itemId - ItemConfiguration.ITEM_MIN_HERO_ID + HERO_STEEL;
    }
}
