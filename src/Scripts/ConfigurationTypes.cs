/// <summary>
/// Names the factory building type from BuildingConfiguration as Quest.
/// </summary>
public enum ConfigurationTypes
{
    Quest = BuildingConfiguration.BUILDING_TYPE_FACTORY
}
