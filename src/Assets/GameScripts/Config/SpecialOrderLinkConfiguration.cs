/*
 * Row that links an order_id to a need_order_id.
 */
using System;

[Serializable]
public class SpecialOrderLinkConfiguration : BaseIdClass
{
    public int order_id;
    public int need_order_id;
}
