/// <summary>
/// Names the berth, superfarm and elevator building types from BuildingConfiguration.
/// </summary>
public enum BuildingsTypes
{
    DOCK = BuildingConfiguration.BUILDING_TYPE_BERTH,
    SUPER_HERO_STAGE = BuildingConfiguration.BUILDING_TYPE_SUPERFARM_BUILDING,
    ELEVATOR = BuildingConfiguration.BUILDING_TYPE_ELEVATOR
}
