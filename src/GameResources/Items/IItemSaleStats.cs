namespace GameResources.Items
{
	/// <summary>
	/// An item's base price, base quantity and luggage size.
	/// </summary>
	public interface IItemSaleStats
	{
		GameData.MoneyValue basePrice { get; }
		int baseQuantity { get; }
		int size { get; }
	}
}
