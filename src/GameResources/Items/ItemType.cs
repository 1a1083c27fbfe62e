namespace GameResources.Items
{
	/// <summary>
	/// Kind of item, read by name from the items data ("itemType"); Social when absent or unknown.
	/// The first six values index Markets' rarity table (Trading 1.8, Precious 0, Story 0,
	/// Timetable 0.8, Despatch 0.8, Social 1), so items in the data use only those six.
	/// </summary>
	public enum ItemType
	{
		Trading,
		Precious,
		Story,
		Timetable,
		Despatch,
		Social,
		Suit,
		Suitcase,
		OnlyPickedUp,
	}
}
