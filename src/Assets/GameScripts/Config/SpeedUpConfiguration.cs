/*
 * Row holding min_sec, max_sec and a cost value.
 */
using System;

[Serializable]
public class SpeedUpConfiguration : BaseIdClass
{
    public int min_sec;
    public int max_sec;
    public int cost;
}
