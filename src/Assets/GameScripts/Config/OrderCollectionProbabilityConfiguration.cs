/*
 * Row that pairs a region_id with an integer probability value.
 */
using System;

[Serializable]
public class OrderCollectionProbabilityConfiguration : BaseIdClass
{
    public int region_id;
    public int probability;
}
