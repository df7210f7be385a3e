/*
 * Text row that is keyed to a hero and to a level of that hero.
 */
using System;

[Serializable]
public class HeroRewardStringConfiguration : BaseIdClass
{
    public string text;
    public int hero_id;
    public int hero_level;
}
