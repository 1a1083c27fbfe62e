using System.Collections.Generic;
using GameResources.Items;
using GameResources.MapData;

namespace GameData {
	/// <summary>
	/// The game's items and the ones the player holds, with the best item set for a purpose.
	/// </summary>
	public interface IItems {
		ICollection<IItem> allItems { get; }
		ICollection<IItem> heldItems { get; }
		IItemSet BestItemSetForPurposeOnJourney(ItemPurpose purpose, IJourneyInfo journey);
		float AvailablePowerOfItemSet(IItemSet itemSet);
	}
}
