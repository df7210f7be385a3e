/*
 * Item-and-count result row that is linked to a recipe by recipe_id.
 */
using UnityEngine;
using System;

[Serializable]
public class RecipeResultConfiguration : ItemWithCount
{
    public int recipe_id;
}
