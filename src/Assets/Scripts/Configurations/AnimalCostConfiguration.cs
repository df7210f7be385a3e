/*
 * Item cost entry for an animal, together with the animal count.
 */
using UnityEngine;

[System.Serializable]
public class AnimalCostConfiguration: ItemWithCount {
	public int animal_id;
	public int animal_count;
}
