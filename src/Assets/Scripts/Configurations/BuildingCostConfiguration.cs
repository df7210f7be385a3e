/*
 * Item-and-count cost entry for the building with this id.
 */
using UnityEngine;

[System.Serializable]
public class BuildingCostConfiguration: ItemWithCount {
	public int building_id;
}
