/*
 * Inventory queries built on the player's carried quantities. They score an item set by the share
 * of its total size the player holds, which is used to choose the best set for a purpose on a
 * journey.
 */
using GameResources;
using GameResources.Items;
using GameResources.MapData;
using System.Collections.Generic;
using UnityEngine;

namespace GameData {
	public class Items : MonoBehaviour, IItems {
		private const float kMultiplierForIncompleteSet = 0.9f;

		public ICollection<IItem> allItems {
			get {
				return GameResources.Static.itemData.items.Values;
			}
		}

		/// <summary>
		/// Builds a new set on every read by checking each known item's carried quantity.
		/// </summary>
		public ICollection<IItem> heldItems {
			get {
				ICollection<IItem> heldItems = new HashSet<IItem>();
				foreach(var item in allItems) {
					if(CarriedQuantityOfItem(item) > 0) {
						heldItems.Add(item);
					}
				}
				return heldItems;
			}
		}

		public int CarriedQuantityOfItem(IItem currItem) {
			return Game.Static.player.CarriedQuantityOfItem(currItem);
		}

		public ICollection<IItem> HeldItemsInItemSet(IItemSet itemSet) {
			return Game.Static.player.HeldItemsInItemSet(itemSet);
		}

		/// <summary>
		/// Keeps the highest-scoring valid set. Because the comparison is strict, ties keep the
		/// first set found and a set scoring 0 is never chosen, so the result is null when nothing
		/// usable is held. Health purposes weight the score by scaleOfEffect.
		/// </summary>
		public IItemSet BestItemSetForPurposeOnJourney(ItemPurpose purpose, IJourneyInfo journey) {
			IItemSet bestItemSet = null;			
			float powerOfBestItemSet = 0;
			foreach (var itemSet in Static.gameData.resources.itemData.itemSets.Values) {
				if (itemSet.ValidForPurpose(purpose) && itemSet.ValidForJourneyAndPurpose(journey, purpose)) {
					var power = AvailablePowerOfItemSet(itemSet);
					if (purpose == ItemPurpose.Health) {
						power *= itemSet.scaleOfEffect;
					}
					if (power > powerOfBestItemSet) {
						powerOfBestItemSet = power;
						bestItemSet = itemSet;
					}
				}
			}
			return bestItemSet;
		}

		/// <summary>
		/// Score is held size over total size, cut by 10% when the set is incomplete. Example: 3 of
		/// 5 size units held gives 0.6 × 0.9 = 0.54, and a complete set gives 1. A null set scores
		/// 0.
		/// </summary>
		public float AvailablePowerOfItemSet(IItemSet itemSet) {
			float decimalPower = 0;
			if (itemSet != null) {
				float heldSize = ItemsUtils.SumOfSizesOf(HeldItemsInItemSet(itemSet));
				float totalSize = ItemsUtils.SumOfSizesOf(itemSet.items);
				decimalPower = heldSize / totalSize;
				if(totalSize != heldSize) {
					decimalPower *= kMultiplierForIncompleteSet;
				}
			}
			return decimalPower;
		}
	}

	static public class ItemsUtils {
		public static int SumOfSizesOf(ICollection<IItem> items) {
			int size = 0;
			foreach (var item in items) {
				size += item.stats.size;
			}
			return size;
		}
	}
}
