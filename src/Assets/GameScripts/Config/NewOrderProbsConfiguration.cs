/*
 * Per-user_level row that gives order_type, slots_count, order_count and exp values.
 */
using UnityEngine;
using System;

[Serializable]
public class NewOrderProbsConfiguration : BaseIdClass
{
    public int user_level;
    public int order_type;
    public int slots_count;
    public int order_count;
    public int exp;
}
