/*
 * Pair of quest texts for a building subtype and hero id.
 */
using UnityEngine;

[System.Serializable]
public class BuildingQuestConfiguration : BaseIdClass { 
	public int sub_type;
	public int hero_id;
	public string text;
	public string text2;
}
