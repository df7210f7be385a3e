/*
 * Holds one player building as serializable state: which configuration it uses, grid coordinates,
 * rotation, status, map-or-storage position, levels and timing. It can be built from a
 * starting-layout record or from a configuration at a given spot. The second way stamps the
 * current start time and marks plants, decor, fences, trees and roads as already finalized. The
 * configuration property resolves building_id on each read, and CanFinalize combines that
 * configuration with the current time, the player's item counts and the player's level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UserBuilding : BaseIdClass
{
	public int building_id;
	public List<UserCraft> crafts = new List<UserCraft> ();
	/// <summary>
	/// Values stored in status; Finalized compares against STATUS_FINALIZED.
	/// </summary>
	public const int STATUS_NOT_FINALIZED = 0;
	public const int STATUS_FINALIZED = 1;
	/// <summary>
	/// Values stored in position, read by OnMap and InStorage.
	/// </summary>
	public const int POSITION_ON_MAP = 0;
	public const int POSITION_IN_STORAGE = 1;

	/// <summary>
	/// x - координата по горизонтали
	/// y - координата по вертикали
	/// </summary>
	public int coords_x;

	/// <summary>
	/// x - координата по горизонтали
	/// y - координата по вертикали
	/// </summary>
	public int coords_y;
	public int status;
	public int rotation;
	public int position;
	public int build_level;
	public int finalize_level;
	public int start_time;
	public int finish_time;
	private BuildingConfiguration _configuration;

	public int data_1;

	/// <summary>
	/// Copies only id, building_id, coordinates, status and rotation; the other fields keep their
	/// defaults, so position is 0 (on map) and the times are 0.
	/// </summary>
	public UserBuilding (StartBuildingConfiguration startBuilding)
	{
		id = startBuilding.id;
		building_id = startBuilding.building_id;
		coords_x = startBuilding.x;
		coords_y = startBuilding.y;
		status = startBuilding.status;
		rotation = startBuilding.rotation;
	}

	public UserBuilding (BuildingConfiguration buildingConfiguration, int x = 0, int y = 0)
	{
		building_id = buildingConfiguration.id;
		coords_x = x;
		coords_y = y;
		start_time = Helpers.GetCurrentTime ();
		// A type absent from notFinalizableBuildings (IndexOf gives -1) starts unfinalized; a
		// road, for example, is finalized at once.
		status = notFinalizableBuildings.IndexOf (buildingConfiguration.type) == -1 ? STATUS_NOT_FINALIZED : STATUS_FINALIZED;
	}

	public BuildingConfiguration configuration {
		// Not cached: each read calls GameConfiguration.GetBuilding, so changing building_id
		// switches the configuration immediately.
		get { return GameConfiguration.GetBuilding (this.building_id); }
	}

	public static List<int> notFinalizableBuildings = new List<int> {
		BuildingConfiguration.BUILDING_TYPE_PLANT,
		BuildingConfiguration.BUILDING_TYPE_DECOR,
		BuildingConfiguration.BUILDING_TYPE_FENCE,
		BuildingConfiguration.BUILDING_TYPE_TREE,
		BuildingConfiguration.BUILDING_TYPE_ROAD,
		BuildingConfiguration.BUILDING_TYPE_ROAD_CUSTOM
	};

	/// <summary>
	/// Checks run in order and the first failing one returns false: missing configuration,
	/// need_finalize not 1, finish_time still ahead, any finalize cost item short, or a mine below
	/// MineBuilding.MINE_LEVEL.
	/// </summary>
	public bool CanFinalize {
		get { 
			if (configuration == null)
				return false;
			
			bool needFinilize = configuration.need_finalize == 1;
			if (!needFinilize)
				return false;

			// Inclusive: with finish_time 1000, a current time of 1000 passes and 999 fails.
			bool canFinalize = finish_time <= Helpers.GetCurrentTime ();
			if (!canFinalize)
				return false;
			
			var buildingFinalizeCost = GameConfiguration.GetBuildingFinalizeCost (configuration.id);
			foreach (BuildingFinalizeCostConfiguration itemCost in buildingFinalizeCost) {
				var hasItems = GameManager.instance.gameState.getItemCount (itemCost.item_id) >= itemCost.item_count;
				if (!hasItems)
					return false;
			}

			if (configuration.type == BuildingConfiguration.BUILDING_TYPE_MINE && GameManager.instance.gameState.getUserLevel () < MineBuilding.MINE_LEVEL)
				return false;

			return true;
		}
	}

	public bool Finalized {
		get { 
			return status == STATUS_FINALIZED;
		}
	}

	public bool OnMap {
		get {
			return this.position == POSITION_ON_MAP;
		}
	}

	public bool InStorage {
		get {
			return this.position == POSITION_IN_STORAGE;
		}
	}
}
