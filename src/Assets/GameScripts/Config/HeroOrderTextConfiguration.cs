/*
 * Text row that is attached to a single hero through hero_id.
 */
using System;

[Serializable]
public class HeroOrderTextConfiguration : BaseIdClass
{
    public int hero_id;
    public string text;
}
