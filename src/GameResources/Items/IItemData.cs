namespace GameResources.Items
{
	/// <summary>
	/// All items and item sets by name.
	/// </summary>
	public interface IItemData
	{
		Utils.ReadOnlyDictionary<string, IItem> items { get; }
		Utils.ReadOnlyDictionary<string, IItemSet> itemSets { get; }
	}
}
