/*
 * Serializable config row with an id, an integer name and min_level and max_level fields.
 */
using UnityEngine;
using System;

[Serializable]
public class DailyConfiguration : BaseIdClass
{
    public int name;
    public int min_level;
    public int max_level;
}
