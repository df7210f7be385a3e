/*
 * Item-and-count cost entry for finalizing the building with this id.
 */
using UnityEngine;

[System.Serializable]
public class BuildingFinalizeCostConfiguration: ItemWithCount {
	public int building_id;
}
