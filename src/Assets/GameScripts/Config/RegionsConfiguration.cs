/*
 * Region row with an order_id, a max_pins count and hint text.
 */
using System;

[Serializable]
public class RegionsConfiguration : BaseIdClass
{
    public int order_id;
    public int max_pins;
    public string hint;
}
