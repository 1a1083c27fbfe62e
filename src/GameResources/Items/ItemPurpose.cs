namespace GameResources.Items
{
	/// <summary>
	/// What an item set is used for on a journey.
	/// </summary>
	public enum ItemPurpose
	{
		Bribe,
		Health,
	}
}
