/// <summary>
/// Names the plant-beds achievement type as the seed-planted achievement.
/// </summary>
public static class AchievementIdentifier
{
    public const int SEED_PLANTED = AchievementConfiguration.ACHIEVEMENT_TYPE_PLANT_BEDS;
}
