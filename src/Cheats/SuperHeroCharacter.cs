/// <summary>
/// Names the typhoon hero by its HeroConfiguration id.
/// </summary>
public enum SuperHeroCharacter
{
    typhoon = HeroConfiguration.HERO_TYPHOON
}
