/// <summary>
/// Names the bed building group type from BuildingConfiguration as Bedrooms.
/// </summary>
public enum ConfigurationGroups
{
    Bedrooms = BuildingConfiguration.BUILDING_GROUP_TYPE_BED
}
