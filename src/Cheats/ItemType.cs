/// <summary>
/// Names item ids for resources; Diamond and Gem both have the diamonds id.
/// </summary>
public enum ItemType
{
    Experience = ItemConfiguration.ITEM_EXP,
    Gold = ItemConfiguration.ITEM_MONEY,
    Diamond = ItemConfiguration.ITEM_DIAMONDS,
    Gem = ItemConfiguration.ITEM_DIAMONDS
}
