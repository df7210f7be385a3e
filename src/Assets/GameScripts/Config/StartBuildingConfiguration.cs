/*
 * Row describing a building placed at start, with its coordinates, rotation, status and ext_id.
 */
using UnityEngine;
using System;

[Serializable]
public class StartBuildingConfiguration : BaseIdClass
{
	public int building_id;

	public int x;
	public int y;
	public int rotation;
	public int status;
	public int ext_id;

	/// <summary>
	/// Copies the fields from a UserBuilding; ext_id is not set here and stays 0.
	/// </summary>
	public StartBuildingConfiguration(UserBuilding building)
	{
		this.building_id = building.building_id;
		this.x = building.coords_x;
		this.y = building.coords_y;
		this.rotation = building.rotation;
		this.status = building.status;
	}
}
