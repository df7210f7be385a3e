/// <summary>
/// Names the decorations achievement type by its AchievementConfiguration value.
/// </summary>
public enum AchievementType
{
    Decorations = AchievementConfiguration.ACHIEVEMENT_TYPE_DECORATIONS_MONEY
}
