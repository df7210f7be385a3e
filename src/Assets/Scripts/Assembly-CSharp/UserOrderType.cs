/// <summary>
/// Typhoon takes the value of HeroConfiguration.HERO_TYPHOON, so casts between them agree.
/// </summary>
public enum UserOrderType
{
    Typhoon = HeroConfiguration.HERO_TYPHOON
}
