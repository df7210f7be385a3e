/*
 * Item-and-count produce entry for the animal with this id.
 */
using UnityEngine;

[System.Serializable]
public class AnimalRecipeResultConfiguration: ItemWithCount {
    public int animal_id; 
}
