using System.Collections.ObjectModel;
using GameResources.MapData;

namespace GameResources.Items
{
	/// <summary>
	/// A set of items that together bribe or ease journeys with given conditions.
	/// </summary>
	public interface IItemSet
	{
		string name { get; }
		string displayName { get; }
		ReadOnlyCollection<IItem> items { get; }
		string descriptionOfSet { get; }
		string conditionWithPrimaryBribeEffect { get; }
		string conditionWithPrimaryHealthEffect { get; }
		int scaleOfEffect { get; }
		bool ValidForJourneyAndPurpose(IJourneyInfo journey, ItemPurpose purpose);
		bool ValidForPurpose(ItemPurpose purpose);
	}
}
