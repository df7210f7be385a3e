/// <summary>
/// UFOSENDFULL equals AchievementConfiguration's event achievement type, so casts between them
/// match.
/// </summary>
public enum AchievementsType
{
    UFOSENDFULL = AchievementConfiguration.ACHIEVEMENT_TYPE_EVENT
}
