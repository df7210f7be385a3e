/*
 * Item-and-count reward for finalizing the building with this id.
 */
using UnityEngine;

[System.Serializable]
public class BuildingFinalizeRewardConfiguration: ItemWithCount {
	public int building_id;
}
