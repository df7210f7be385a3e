/*
 * Links an animal id to a building group type.
 */
using UnityEngine;

[System.Serializable]
public class AnimalBuildingConfiguration: BaseIdClass {
	public int animal_id;
	public int building_group_type;
}
