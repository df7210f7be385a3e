/*
 * Per-user_level row that holds six integer values, slot_1 through slot_6.
 */
using System;

[Serializable]
public class OrderSlotsProbConfiguration : BaseIdClass
{
    public int user_level;
    public int slot_1;
    public int slot_2;
    public int slot_3;
    public int slot_4;
    public int slot_5;
    public int slot_6;
}
