/*
 * Describes one animal kind with its feed and its produce. Two static lookups map a building
 * subtype to the animal it houses and an animal to the achievement type its produce counts toward.
 * Icon names are derived from image on every read.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AnimalConfiguration : BaseIdClass { 
	public const int COW = 1;
	public const int CHICKEN = 2;
	public const int SHEEP = 3;
	public const int PIG = 4;

	/// <summary>
	/// Each of the four animal codes appears once as a value, so the map can be inverted. An
	/// unlisted subtype has no key, and the indexer throws for it.
	/// </summary>
	public static Dictionary<int, int> buildingAnimal = new Dictionary<int, int>()
	{
		{BuildingConfiguration.BUILDING_SUBTYPE_COWSHED, AnimalConfiguration.COW},
		{BuildingConfiguration.BUILDING_SUBTYPE_FOLD, AnimalConfiguration.SHEEP},
		{BuildingConfiguration.BUILDING_SUBTYPE_PIGSTY, AnimalConfiguration.PIG},
		{BuildingConfiguration.BUILDING_SUBTYPE_COOP, AnimalConfiguration.CHICKEN}
	};

	public static Dictionary<int, int> animalAchievement = new Dictionary<int, int>()
	{
		{COW, AchievementConfiguration.ACHIEVEMENT_TYPE_MILK},
		{SHEEP, AchievementConfiguration.ACHIEVEMENT_TYPE_WOOL},
		{PIG, AchievementConfiguration.ACHIEVEMENT_TYPE_MEAT},
		{CHICKEN, AchievementConfiguration.ACHIEVEMENT_TYPE_EGGS}
	};

	public string name;
	public string image;

	/// <summary>
	/// For image "cow" this gives cow_i, and SwypeIconName gives cow_c_i. A null image yields only
	/// the suffix.
	/// </summary>
	public string IconName {
		get {
			return image + "_i";
		}
	}

	public string SwypeIconName {
		get {
			return image + "_c_i";
		}
	}

    public int time;
    public int eat_item_id;
    public int eat_item_count; 
    public int notification;
    public List<AnimalRecipeResultConfiguration> result; 
}
