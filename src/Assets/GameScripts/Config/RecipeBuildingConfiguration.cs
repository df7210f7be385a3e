/*
 * Row that joins a recipe_id to a building_group_type.
 */
using System;

[Serializable]
public class RecipeBuildingConfiguration : BaseIdClass
{
    public int recipe_id;
    public int building_group_type;
}
