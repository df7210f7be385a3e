/*
 * Jewelry order row with min_level and max_level fields.
 */
using System;

[Serializable]
public class JewelryOrderConfiguration : BaseIdClass
{
    public int min_level;
    public int max_level;
}
