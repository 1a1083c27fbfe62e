/*
 * Stores item stacks on a grid of kNumRows rows by kNumColumns columns. Each item fills `size`
 * neighbouring columns within one row. Adding first tops up existing stacks of the same item, then
 * opens new stacks at free positions, scanning rows top to bottom and columns left to right. Each
 * new stack is limited to the item's base quantity. Every added stack re-sorts the contents by
 * position and becomes recentlyAddedInventoryItem. Removal takes units from stacks in list order
 * and drops any stack that empties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

using Newtonsoft.Json;
using GameResources.Items;

namespace Game.Luggage
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Suitcase
    {
        [JsonProperty] private InventoryItem _recentlyAddedInventoryItem;
        /// <summary>
        /// RemoveItem replaces this list with a new one, so a reference to the old list, or a
        /// wrapper taken from contents earlier, stops tracking the suitcase.
        /// </summary>
        [JsonProperty] public List<InventoryItem> _contents = new List<InventoryItem>();

        public ReadOnlyCollection<InventoryItem> contents { get { return _contents.AsReadOnly(); } }
        public bool isEmpty { get { return contents.Count == 0; } }
        public InventoryItem recentlyAddedInventoryItem { get { return _recentlyAddedInventoryItem; } private set { _recentlyAddedInventoryItem = value; } }

        // Returns true if the item was added
        public bool AddItem(IItem item)
        {
            // True when at least one unit was placed, even if the full quantity did not fit.
            return AddItem(item, quantity: 1) > 0;
        }

        /// <summary>
        /// Returns how many units were placed. Units that don't fit are not stored anywhere.
        /// Example with base quantity 5: adding 4 next to a stack of 3 tops that stack up by 2,
        /// then opens a stack of 2 at the first free spot, and returns 4.
        /// </summary>
        public int AddItem(IItem item, int quantity)
        {
            var remainingQuantity = quantity;

            foreach (var inventoryItem in contents)
            {
                if (inventoryItem.item == item && inventoryItem.quantity < inventoryItem.maxQuantity)
                {
                    var spaceRemaining = inventoryItem.maxQuantity - inventoryItem.quantity;
                    var quantityToAdd = Mathf.Min(remainingQuantity, spaceRemaining);

                    inventoryItem.IncreaseQuantity(quantityToAdd);

                    remainingQuantity -= quantityToAdd;
                    if (remainingQuantity <= 0)
                    {
                        break;
                    }
                }
            }

            // Each attempt goes through the position overload, so spots that are taken or too
            // close to the right edge add 0. Both loops stop once everything has been placed.
            for (int fromTop = 0; fromTop < SuitcasePosition.kNumRows && remainingQuantity > 0; fromTop++)
            {
                for (int fromLeft = 0; fromLeft < SuitcasePosition.kNumColumns && remainingQuantity > 0; fromLeft++)
                {
                    var quantityAdded = AddItem(item, remainingQuantity, new SuitcasePosition(fromLeft, fromTop));
                    remainingQuantity -= quantityAdded;
                }
            }

            return quantity - remainingQuantity;
        }

        public int AddItem(IItem item, int quantity, SuitcasePosition position)
        {
            if (!CanFitItem(item, position))
            {
                return 0;
            }

            var maxQuantity = item.stats.baseQuantity;
            // A new stack never exceeds the base quantity. Any surplus goes back to the caller as
            // remaining quantity.
            var quantityToAdd = Mathf.Min(quantity, maxQuantity);
            var newInventoryItem = new InventoryItem(item, quantityToAdd);
            newInventoryItem.position = position;

            AddInventoryItem(newInventoryItem);

            return quantityToAdd;
        }

        /// <summary>
        /// Does not check for overlap, so callers must run CanFitItem first. The position must
        /// already be set, because the sort uses it.
        /// </summary>
        public void AddInventoryItem(InventoryItem inventoryItem)
        {
            _contents.Add(inventoryItem);

            SortContents();
            recentlyAddedInventoryItem = inventoryItem;
        }

        /// <summary>
        /// Matches only a stack's starting position, not the other columns a wide item covers.
        /// </summary>
        public InventoryItem ItemAtPosition(SuitcasePosition position)
        {
            foreach (var inventoryItem in contents)
            {
                if (inventoryItem.position == position)
                {
                    return inventoryItem;
                }
            }
            return null;
        }

        public bool CanFitItem(IItem item, SuitcasePosition position)
        {
            return CanFitItem(item, position, SuitcasePosition.invalid);
        }

        /// <summary>
        /// ignorePosition leaves out the stack starting there, so an item being moved is not
        /// blocked by its own current spot.
        /// </summary>
        public bool CanFitItem(IItem item, SuitcasePosition position, SuitcasePosition ignorePosition)
        {
            var itemSize = item.stats.size;
            var desiredXValues = Enumerable.Range(position.x, itemSize);

            // Fails when the item would run past the last column. For example, size 2 at x =
            // kNumColumns - 1 would need column kNumColumns.
            var fitsInPlayerInventory = (position.x + itemSize - 1) < SuitcasePosition.kNumColumns;
            if (fitsInPlayerInventory)
            {
                foreach (var inventoryItem in contents)
                {
                    if (ignorePosition != inventoryItem.position)
                    {
                        if (inventoryItem.position.y == position.y)
                        {
                            // Compares the occupied column spans in the same row. A new item at
                            // x=1 of size 2 covers 1–2, so it clashes with an existing item at
                            // x=2.
                            var existingItemXValues = Enumerable.Range(inventoryItem.position.x, inventoryItem.item.stats.size);
                            var itemsShareASpace = desiredXValues.Intersect(existingItemXValues).Count() > 0;

                            if (itemsShareASpace)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes units from matching stacks in position order and returns how many were actually
        /// removed. This is less than asked if the suitcase held fewer.
        /// </summary>
        public int RemoveItem(IItem item, int quantity)
        {
            var remainingQuantity = quantity;
            var inventoryItemsToRemove = new List<InventoryItem>();

            foreach (var inventoryItem in contents)
            {
                if (item == inventoryItem.item)
                {
                    // Example: asking for 4 from stacks of 3 and 5 empties the first stack and
                    // leaves 4 in the second.
                    var quantityToRemove = Mathf.Min(remainingQuantity, inventoryItem.quantity);

                    inventoryItem.DecreaseQuantity(quantityToRemove);

                    remainingQuantity -= quantityToRemove;
                    if (inventoryItem.isEmpty)
                    {
                        inventoryItemsToRemove.Add(inventoryItem);
                    }
                    if (remainingQuantity <= 0)
                    {
                        break;
                    }
                }
            }

            // Except keeps the stacks that remain in their existing order, so the position sort
            // still holds without re-sorting.
            _contents = contents.Except(inventoryItemsToRemove).ToList();
            return quantity - remainingQuantity;
        }

        /// <summary>
        /// Removes by reference and leaves recentlyAddedInventoryItem unchanged, even if it is this
        /// stack.
        /// </summary>
        public bool RemoveInventoryItem(InventoryItem inventoryItem)
        {
            if (_contents.Contains(inventoryItem))
            {
                _contents.Remove(inventoryItem);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Like ItemAtPosition, this matches only a stack's starting position. It returns the
        /// removed stack, or null if none starts there.
        /// </summary>
        public InventoryItem RemoveItemAtPosition(SuitcasePosition position)
        {
            for (int i = 0; i < contents.Count; i++)
            {
                var inventoryItem = contents[i];
                if (inventoryItem.position == position)
                {
                    _contents.RemoveAt(i);
                    return inventoryItem;
                }
            }
            return null;
        }

        // Keep this list sorted depending on the positioning of the InventoryItems
        private void SortContents()
        {
            _contents.Sort((lhs, rhs) => lhs.position.CompareTo(rhs.position));
        }
    }
}
