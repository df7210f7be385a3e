/// <summary>
/// SUPPLIER equals AchievementConfiguration's orders achievement type, so casts between them match.
/// </summary>
public enum TrackableAchievements
{
    SUPPLIER = AchievementConfiguration.ACHIEVEMENT_TYPE_ORDERS
}
