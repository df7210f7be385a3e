/// <summary>
/// Names the money and diamonds item ids as gold and crystal.
/// </summary>
public enum CurrencyType
{
    gold = ItemConfiguration.ITEM_MONEY,
    crystal = ItemConfiguration.ITEM_DIAMONDS
}
