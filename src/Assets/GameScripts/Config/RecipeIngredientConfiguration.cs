/*
 * Item-and-count ingredient row that is linked to a recipe by recipe_id.
 */
using UnityEngine;
using System;

[Serializable]
public class RecipeIngredientConfiguration : ItemWithCount
{
    public int recipe_id;
}
