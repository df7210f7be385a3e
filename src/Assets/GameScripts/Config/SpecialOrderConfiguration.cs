/*
 * Special order row with text, dialog, a hero link, super, region and pin, plus
 * restriction_hero_id and restriction_hero_level fields.
 */
using System;

[Serializable]
public class SpecialOrderConfiguration : BaseIdClass
{
	public int user_level;
    public string text;
    public string dialog;
    public int hero_id;
	public int super;
	public int region;
	public int pin;
	public int restriction_hero_id;
	public int restriction_hero_level;
}
