/// <summary>
/// Gives names to three building group type values from BuildingConfiguration for walls, paths and
/// tops.
/// </summary>
public static class BuildingGroupType
{
    public const int WALLS_FENCES = BuildingConfiguration.BUILDING_GROUP_TYPE_BD_1;
    public const int PATH = BuildingConfiguration.BUILDING_GROUP_TYPE_BD_2;
    public const int BUILDING_GROUD_TOP = BuildingConfiguration.BUILDING_GROUP_TYPE_BD_3;
}
