/*
 * Describes one building definition from the game configuration and answers placement questions
 * about it. The constants name values that appear in the type, sub_type and group_type fields. The
 * instance properties combine those fields with the GameConfiguration lists and the live
 * GameManager state. From these they derive how many buildings of a kind the player may own now
 * and in total, whether one more can be placed, and which cost entry is paid in diamonds or money.
 * Static helpers classify type values and search the configured building list by sub-type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class BuildingConfiguration : BaseIdClass {

	/// <summary>
	/// Values compared against the type field. They drive the switches in the two max-count
	/// properties and the helpers IsDecoration, isRoad and isFence.
	/// </summary>
	public const int BUILDING_TYPE_PLANT = 1;
	public const int BUILDING_TYPE_TREE = 2;
	public const int BUILDING_TYPE_FACTORY = 3;
	public const int BUILDING_TYPE_TRASH = 4;
	public const int BUILDING_TYPE_ANIMALS = 5;
	public const int BUILDING_TYPE_WAREHOUSE = 6;
	public const int BUILDING_TYPE_DESK = 7;
	public const int BUILDING_TYPE_HOUSE = 8;
	public const int BUILDING_TYPE_BERTH = 9;
	public const int BUILDING_TYPE_AIRPORT = 10;
	public const int BUILDING_TYPE_MINE = 11;
	public const int BUILDING_TYPE_DECOR = 12;
	public const int BUILDING_TYPE_FENCE = 13;
	public const int BUILDING_TYPE_ROAD = 14;
	public const int BUILDING_TYPE_ROAD_CUSTOM = 15;
	public const int BUILDING_TYPE_GOOD_STALL = 16;
	public const int BUILDING_TYPE_SUPERFARM_BUILDING = 17;
	public const int BUILDING_TYPE_LOTTERY = 18;
	public const int BUILDING_TYPE_EVENT = 20;
	public const int BUILDING_TYPE_ELEVATOR = 21;
	public const int BUILDIGN_TYPE_COLLECTION_DECOR = 22;

	/// <summary>
	/// Values compared against sub_type. The same number can also appear as a group_type (200 is
	/// both COWSHED and FC_6_0), so a value only has meaning next to the field it is checked
	/// against.
	/// </summary>
	public const int BUILDING_SUBTYPE_COOP = 210;
	public const int BUILDING_SUBTYPE_COWSHED = 200;
	public const int BUILDING_SUBTYPE_PIGSTY = 230;
	public const int BUILDING_SUBTYPE_FOLD = 220;
	public const int BUILDING_SUBTYPE_BED = 1;
	public const int BUILDING_SUBTYPE_PUMPKIN = 1365;  
	public const int BUILDING_SUBTYPE_HEATER_FRONT = 1366;
	public const int BUILDING_SUBTYPE_HEATER_BACK = 1367;
	public const int BUILDING_SUBTYPE_WINTER_BALL = 1374;
	public const int BUILDING_SUBTYPE_EVENT = 1386;
	public const int BUILDING_SUBTYPE_ELEVATOR = 1387;

	/// <summary>
	/// Values compared against group_type, the field
	/// GetFirstAvailableBuildingBySubTypeExcludingList matches against its exclusion list.
	/// </summary>
	public const int BUILDING_GROUP_TYPE_BED = 1;
	public const int BUILDING_GROUP_TYPE_TRSH_1 = 1200;
	public const int BUILDING_GROUP_TYPE_TRSH_2 = 1201;
	public const int BUILDING_GROUP_TYPE_TRSH_18 = 1217;
	public const int BUILDING_GROUP_TYPE_TRSH_19 = 1218;
	public const int BUILDING_GROUP_TYPE_TRSH_3 = 1202;
	public const int BUILDING_GROUP_TYPE_TRSH_4 = 1203;
	public const int BUILDING_GROUP_TYPE_TRSH_11 = 1210;
	public const int BUILDING_GROUP_TYPE_TRSH_31 = 1230; 
	public const int BUILDING_GROUP_TYPE_TRSH_7 = 1206;
	public const int BUILDING_GROUP_TYPE_TRSH_5 = 1204;
	public const int BUILDING_GROUP_TYPE_TRSH_6 = 1205;
	public const int BUILDING_GROUP_TYPE_TRSH_14 = 1213;
	public const int BUILDING_GROUP_TYPE_TRSH_29 = 1228;
	public const int BUILDING_GROUP_TYPE_TRSH_30 = 1229;
	public const int BUILDING_GROUP_TYPE_TRSH_23 = 1222;
	public const int BUILDING_GROUP_TYPE_TRSH_10 = 1209;
	public const int BUILDING_GROUP_TYPE_TRSH_32 = 1231;
	public const int BUILDING_GROUP_TYPE_TRSH_8 = 1207;
	public const int BUILDING_GROUP_TYPE_TRSH_9 = 1208;
	public const int BUILDING_GROUP_TYPE_TRSH_12 = 1211;
	public const int BUILDING_GROUP_TYPE_TRSH_20 = 1219;
	public const int BUILDING_GROUP_TYPE_TRSH_22 = 1221;//дополнительное здание для Чудопункта
	public const int BUILDING_GROUP_TYPE_TRSH_25 = 1224; // Сарай-здание
	public const int BUILDING_GROUP_TYPE_TRSH_26 = 1225; // Курятник-здание
	public const int BUILDING_GROUP_TYPE_TRSH_27 = 1226; // Коровник-здание
	public const int BUILDING_GROUP_TYPE_TRSH_28 = 1227; // Свинарник-здание
	public const int BUILDING_GROUP_TYPE_TRSH_17 = 1216;
	public const int BUILDING_GROUP_TYPE_BD_1 = 1000;
	public const int BUILDING_GROUP_TYPE_BD_2 = 10;
	public const int BUILDING_GROUP_TYPE_BD_3 = 20;
	public const int BUILDING_GROUP_TYPE_FL_1 = 1; 
	public const int BUILDING_GROUP_TYPE_FC_1 = 400;
	public const int BUILDING_GROUP_TYPE_FC_2_0 = 300;
	public const int BUILDING_GROUP_TYPE_FC_2_1 = 310;
	public const int BUILDING_GROUP_TYPE_FC_3 = 410;
	public const int BUILDING_GROUP_TYPE_FC_4 = 420;
	public const int BUILDING_GROUP_TYPE_FC_5_0 = 210;
	public const int BUILDING_GROUP_TYPE_FC_5_1 = 211;
	public const int BUILDING_GROUP_TYPE_FC_5_2 = 212;
	public const int BUILDING_GROUP_TYPE_FC_6_0 = 200;
	public const int BUILDING_GROUP_TYPE_FC_6_1 = 201;
	public const int BUILDING_GROUP_TYPE_FC_6_2 = 202;
	public const int BUILDING_GROUP_TYPE_FC_7_0 = 230;
	public const int BUILDING_GROUP_TYPE_FC_8_0 = 220;
	public const int BUILDING_GROUP_TYPE_FC_8_1 = 221;
	public const int BUILDING_GROUP_TYPE_FC_9 = 580;
	public const int BUILDING_GROUP_TYPE_FC_10 = 540;//Консервный завод
	public const int BUILDING_GROUP_TYPE_FC_11 = 480;
	public const int BUILDING_GROUP_TYPE_FC_12 = 590;//event
	public const int BUILDING_GROUP_TYPE_FC_13 = 450;
	public const int BUILDING_GROUP_TYPE_FC_14 = 440;
	public const int BUILDING_GROUP_TYPE_FC_15 = 430;
	public const int BUILDING_GROUP_TYPE_FC_16 = 560;//Мебельная фабрика (вышивка окошка)
	public const int BUILDING_GROUP_TYPE_FC_18 = 470;//Фабрика упаковки
	public const int BUILDING_GROUP_TYPE_FC_19 = 500;//Новый завод
	public const int BUILDING_GROUP_TYPE_FC_20 = 530;//Пошивочный цех
	public const int BUILDING_GROUP_TYPE_FC_21 = 510;//Новая фабрика
	public const int BUILDING_GROUP_TYPE_FC_22 = 490;//Костровой цех
	public const int BUILDING_GROUP_TYPE_FC_23 = 520;//Цветочный цех
	public const int BUILDING_GROUP_TYPE_FC_24 = 570;//Цех доставки
	public const int BUILDING_GROUP_TYPE_FC_25 = 550;//Военная фабрика
	public const int BUILDING_GROUP_TYPE_FC_26 = 600;//Производственный комплекс
	public const int BUILDING_GROUP_TYPE_FC_27 = 610;//Сувенирный завод
	public const int BUILDING_GROUP_TYPE_PRISTAN = 30;
	public const int BUILDING_GROUP_TYPE_AIRPORT = 40;
	public const int BUILDING_GROUP_TYPE_MINE = 460;
	public const int BUILDING_GROUP_TYPE_TR_1 = 151;//вход
	public const int BUILDING_GROUP_TYPE_TR_2 = 155;//фонтан
	public const int BUILDING_GROUP_TYPE_TR_7 = 156;//клумба
	public const int BUILDING_GROUP_TYPE_TR_8 = 154;//marker
	public const int BUILDING_GROUP_TYPE_TR_9 = 152;//absolut.png
	public const int BUILDING_GROUP_TYPE_TR_10 = 153;//Потешные огни
	public const int BUILDING_GROUP_TYPE_TR_11 = 150;//Выбор экологии
	public const int BUILDING_GROUP_TYPE_TR_12 = 157;//trolleybus.png

	//event
	public const int BUILDING_GROUP_TYPE_DC_F = 1300;//F.png
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED = 1301;//flowerbed.png
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED2 = 1302;//flowerbed2.png
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED3 = 1303;//flowerbed3.png
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED4 = 1304;//flowerbed4.png
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED5 = 1305;//flowerbed5.png
	public const int BUILDING_GROUP_TYPE_DC_BUSH_1 = 1306;//bush.png
	public const int BUILDING_GROUP_TYPE_DC_TULIP = 1307;//tulipan.png
	public const int BUILDING_GROUP_TYPE_DC_BUSH2 = 1308;//bush2.png
	public const int BUILDING_GROUP_TYPE_DC_LOGS = 1309;//logs.png
	public const int BUILDING_GROUP_TYPE_DC_STRAW = 1310;//straw.png
	public const int BUILDING_GROUP_TYPE_DC_STUMP = 1311;//stump.png
	public const int BUILDING_GROUP_TYPE_DC_GNOME = 1312;//gnome.png
	public const int BUILDING_GROUP_TYPE_DC_HOURGLASS = 1313;//hourglass.png
    public const int BUILDING_GROUP_TYPE_DC_BIRDHOUSE = 1314;//turner.png
	public const int BUILDING_GROUP_TYPE_DC_BENCH2 = 1315;//bench2.png
	public const int BUILDING_GROUP_TYPE_DC_STREETLIGHT = 1316;//streetlight.png
	public const int BUILDING_GROUP_TYPE_DC_TABLE = 1317;//table.png
	public const int BUILDING_GROUP_TYPE_DC_WELL = 1318;//well.png
	public const int BUILDING_GROUP_TYPE_DC_GRILL = 1319;//grill.png
	public const int BUILDING_GROUP_TYPE_DC_SEESAW = 1320;//seesaw.png
	public const int BUILDING_GROUP_TYPE_DC_BENCH = 1321;//bench.png
	public const int BUILDING_GROUP_TYPE_TRSH_33 = 1232;//Уличный фонарь ПЛЕНЕР
	public const int BUILDING_GROUP_TYPE_DC_FENCE1 = 1322;//fencering.png
	public const int BUILDING_GROUP_TYPE_DC_FENCE2 = 1323;//fenceocean.png
	public const int BUILDING_GROUP_TYPE_DC_FENCE3 = 1324;//fencerainbow.png
	public const int BUILDING_GROUP_TYPE_DC_FENCE4 = 1325;//fenceramka.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD1 = 1326;//roadcircle.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD2 = 1327;//roadpixel.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD3 = 1328;//roadrainbow.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD4 = 1329;//roadsquare.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD5 = 1330;//roadstar.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD6 = 1331;//roadstrip.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD7 = 1332;//roadstrip1.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD8 = 1333;//roadstrip2.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD9 = 1334;//roadstrip3.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD10 = 1335;//roadstrip4.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD11 = 1336;//roadtriangle.png
	public const int BUILDING_GROUP_TYPE_DC_ROAD12 = 1337;//stardust.png
	public const int BUILDING_GROUP_TYPE_TRSH_34 = 1233;//Фонарь-маленький
	public const int BUILDING_GROUP_TYPE_TRSH_35 = 1234;//Столик-и-стул
	public const int BUILDING_GROUP_TYPE_TRSH_36 = 1235;//Фонарь-фанерный
	public const int BUILDING_GROUP_TYPE_TRSH_37 = 1236;//Гостевая-машинка-Трафик
	public const int BUILDING_GROUP_TYPE_TRSH_38 = 1237;//Мостик-чудес-деревяный
	public const int BUILDING_GROUP_TYPE_TRSH_39 = 1238;//Телефонная-будка-золотая
	public const int BUILDING_GROUP_TYPE_TRSH_40 = 1239;//Большой-столик
	public const int BUILDING_GROUP_TYPE_TRSH_41 = 1240;//Жердь-удлинительная
	public const int BUILDING_GROUP_TYPE_TRSH_42 = 1241;//Насесты-на-башню
	public const int BUILDING_GROUP_TYPE_TRSH_43 = 1242;//Фонарь-из-мешочков

	//Лотерея
	public const int BUILDING_GROUP_TYPE_LOTTERY = 60;

	// event 2097v2
	public const int BUILDING_GROUP_TYPE_ELEVATOR = 1387;

	/// <summary>
	/// Unlike the constants above, these are mutable static fields, so other code can reassign
	/// them. Their starting values equal BUILDING_SUBTYPE_HEATER_FRONT and
	/// BUILDING_SUBTYPE_HEATER_BACK.
	/// </summary>
	public static int BUILDING_ID_HEATER_1 = 1366;
	public static int BUILDING_ID_HEATER_2 = 1367;
	
	public string name;
	public string description;
	public string const_name;
	public int type;
	public int upgrade_time;
	public int group_type;
	/// <summary>
	/// Owned buildings are counted per sub_type in IsAvaliable, so every configuration sharing a
	/// sub_type shares one placement limit.
	/// </summary>
	public int sub_type;
	public int width;
	public int height;
	/// <summary>
	/// Only entries with level 1 are counted or returned by the static search helpers, so each
	/// building line is counted once and not once per level.
	/// </summary>
	public int level;
	public string image;

	/// <summary>
	/// Minimum player level. IsAvaliable rejects the building below it, and
	/// GetBuildingsCountBySubTypeAndLevel counts only entries whose user_level is at or below the
	/// given cap.
	/// </summary>
	public int user_level;
	public int specific_1;
	public int specific_2;
	public int specific_3;
	/// <summary>
	/// For trees this is read as the placement limit by both max-count properties.
	/// </summary>
	public int specific_4;
	public int need_finalize;
	public int in_shop;
	public int notification;

	/// <summary>
	/// Searched in list order by ValuableCost.
	/// </summary>
	public List<BuildingCostConfiguration> cost;
	public List<BuildingFinalizeCostConfiguration> finalizeCost;
	public List<BuildingFinalizeRewardConfiguration> finalizeReward;

	/// <summary>
	/// Appends "_i" to the image name, so an image "barn" gives the icon name "barn_i".
	/// </summary>
	public string IconName {
		get {
			return image + "_i";
		}
	}
	
	/// <summary>
	/// Limit for the player's current level. Plants use max_beds of the current level
	/// configuration. Factories and animals count the level-1 entries of the same sub_type unlocked
	/// so far: with entries at user_level 5, 10 and 20 and a player at level 12, the limit is 2.
	/// Trees use specific_4, and every other type allows 1.
	/// </summary>
	public int MaxBuildingCountByLevel {
		get {
			int userLevel;

			switch (type)
			{
				case BuildingConfiguration.BUILDING_TYPE_PLANT:
					return LevelConfiguration.getCurrentLevelConfiguration().max_beds;
				case BuildingConfiguration.BUILDING_TYPE_FACTORY:
				case BuildingConfiguration.BUILDING_TYPE_ANIMALS:
					userLevel = GameManager.instance.gameState.getUserLevel();
					return GetBuildingsCountBySubTypeAndLevel(sub_type, userLevel);
				case BuildingConfiguration.BUILDING_TYPE_TREE:
					return specific_4;
				default:
					return 1;
			}
		}
	}

	/// <summary>
	/// Same cases as MaxBuildingCountByLevel, but for the whole game. Plants read max_beds from the
	/// last entry of the levels list. Factories and animals pass 10000 as the level cap, so every
	/// level-1 entry of the sub_type at or below that level is counted.
	/// </summary>
	public int MaxBuildingCountTotal {
		get {
			switch (type)
			{
				case BuildingConfiguration.BUILDING_TYPE_PLANT:
					return GameConfiguration.levels.list[GameConfiguration.levels.list.Count - 1].max_beds;
				case BuildingConfiguration.BUILDING_TYPE_FACTORY:
				case BuildingConfiguration.BUILDING_TYPE_ANIMALS:
					return GetBuildingsCountBySubTypeAndLevel(sub_type, 10000);
				case BuildingConfiguration.BUILDING_TYPE_TREE:
					return specific_4;
				default:
					return 1;
			}
		}
	}

	/// <summary>
	/// Checks run in order. The level gate comes first, even for decorations. Decoration types then
	/// pass with no count limit. Any other type passes only while the player owns fewer buildings
	/// of this sub_type than MaxBuildingCountByLevel allows, so owning exactly the limit returns
	/// false.
	/// </summary>
	public bool IsAvaliable {
		get {
			int userLevel = GameManager.instance.gameState.getUserLevel();
			if (userLevel < user_level) 
			{
				return false;
			}

			if (IsDecoration(type))
			{
				return true;				
			}

			List<UserBuilding> buildings = GameManager.instance.gameState.GetBuildingsBySubType(sub_type);
			int buildingsCount = buildings.Count;
			if (buildingsCount < MaxBuildingCountByLevel) 
			{
				return true;
			}
			else
			{
				return false;				
			}
		}
	}

	/// <summary>
	/// Returns the first cost entry, in list order, whose item is diamonds or money. Other cost
	/// items are skipped, and null comes back when no such entry exists.
	/// </summary>
	public BuildingCostConfiguration ValuableCost {
		get {
			foreach(var entry in cost)
			{
				if (entry.item_id == ItemConfiguration.ITEM_DIAMONDS || entry.item_id == ItemConfiguration.ITEM_MONEY)
				{
					return entry;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// True for fence, both road types, plain decor and collection decor. IsAvaliable exempts
	/// exactly these types from the count limit.
	/// </summary>
	public static bool IsDecoration(int buildingType) {
		return (buildingType == BUILDING_TYPE_FENCE ||
		        buildingType == BUILDING_TYPE_ROAD || 
		        buildingType == BUILDING_TYPE_ROAD_CUSTOM ||
		        buildingType == BUILDING_TYPE_DECOR ||
		        buildingType == BUILDIGN_TYPE_COLLECTION_DECOR);
	}

	/// <summary>
	/// Both the plain and the custom road types count as roads.
	/// </summary>
	public static bool isRoad(int buildingType) {
		return (buildingType == BUILDING_TYPE_ROAD || 
		        buildingType == BUILDING_TYPE_ROAD_CUSTOM);
	}
	
	public static bool isFence(int buildingType) {
		return (buildingType == BUILDING_TYPE_FENCE);
	}

	/// <summary>
	/// Counts level-1 configurations of the sub-type whose required user_level is at or below
	/// maxUserLevel. Passing the player's level gives the current limit, and passing 10000 gives
	/// the overall limit.
	/// </summary>
	public static int GetBuildingsCountBySubTypeAndLevel(int subType, int maxUserLevel)
	{
		int count = GameConfiguration.buildings.list.Count(building => building.sub_type == subType && building.level == 1 && building.user_level <= maxUserLevel);
		return count;
	}

	/// <summary>
	/// Walks the configured list in its stored order and returns the first level-1 entry of the
	/// sub-type whose group_type is not in builtBuildingsIds. The list is compared against
	/// group_type, not against id. Returns null when every candidate is excluded or none exists.
	/// </summary>
	public static BuildingConfiguration GetFirstAvailableBuildingBySubTypeExcludingList (int subType, List<int> builtBuildingsIds)
	{
		foreach (var building in GameConfiguration.buildings.list)
		{
			if(building.level != 1)
			{
				continue;
			}
			if(building.sub_type != subType)
			{
				continue;
			}
			if (builtBuildingsIds.Contains(building.group_type))
			{
				continue;
			}
			return building;
		}

		return null;
	}
}
