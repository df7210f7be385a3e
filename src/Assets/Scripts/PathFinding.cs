/// <summary>
/// Named girl-map cell values from LocationController; Girl walks only on these two.
/// </summary>
public enum PathFinding
{
    GROUND = LocationController.GIRL_MAP_FREE,
    BUILDING_AREA = LocationController.GIRL_MAP_WALKABLE
}
