/*
 * Drives one item drawn inside a suitcase. While it is dragged, each move re-checks whether the
 * hover point is a legal drop and stores the result in validDrop and the two validHovered fields,
 * which Release refreshes and then reads. Release moves the item within or between suitcases,
 * buying an unowned or ghost suitcase on the way; it sells or discards the item when let go over
 * open space, and otherwise snaps it back. A sold item becomes a market item view when the current
 * city's market lists it, and otherwise its view is destroyed.
 */
using GameResources.MapData;
using GameViews.Luggage;
using GameViews.Market;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item
{
    public class InventoryItemView : ItemView
    {
        Game.Luggage.InventoryItem inventoryItem;

        public Game.Luggage.InventoryItem InventoryItem
        {
            get
            {
                return inventoryItem;
            }
            // Keeps the base class item in step with the inventory entry, and tints the name with
            // a highlight colour when the entry is flagged valuable here.
            set
            {
                inventoryItem = value;
                item = inventoryItem.item;
                if (inventoryItem.isValuableHere)
                {
                    nameText.color = ColorX.HexToColor("ffea5f");
                }
            }
        }

        InventoryItemDescriptionView itemDescriptionView
        {
            get
            {
                return itemDescription as InventoryItemDescriptionView;
            }
        }

        /// <summary>
        /// This is null when the instantiated sale label is not the inventory subtype, and
        /// DestroyItemSaleLabel checks for that.
        /// </summary>
        InventoryItemSaleLabelView itemSaleLabelView
        {
            get
            {
                return itemSaleLabel as InventoryItemSaleLabelView;
            }
        }

        global::GameViews.Luggage.SuitcaseView _suitcaseView;
        public global::GameViews.Luggage.SuitcaseView suitcaseView
        {
            get
            {
                return _suitcaseView;
            }
            // Moves the position-change handler from the old suitcase to the new one, so only the
            // current suitcase's event refers to this view; assigning null just detaches it.
            set
            {
                if (suitcaseView != null)
                {
                    suitcaseView.OnChangePosition -= HandleOnChangePosition;
                }
                _suitcaseView = value;
                if (suitcaseView != null)
                {
                    suitcaseView.OnChangePosition += HandleOnChangePosition;
                }
            }
        }

        static GameData.IGameData gameData
        {
            get
            {
                return GameData.Static.gameData;
            }
        }

        static Game.IGame game
        {
            get
            {
                return Game.Static.game;
            }
        }

        static Game.Player.IPlayer player
        {
            get
            {
                return Game.Static.player;
            }
        }

        protected override void Awake()
        {
            gameObject.name = "Inventory Item";
            base.Awake();
        }

        protected override void Update()
        {
            // The label shows exactly when the item is held and the pointer is over neither a
            // suitcase nor the luggage area, which is the same condition under which Release sells
            // or drops it.
            itemSaleLabelView.Showing = isHeld && marketAndLuggageView.luggageView.hoveredSuitcaseView == null && !marketAndLuggageView.luggageView.hovering;
            gameObject.name = "Inventory Item (" + inventoryItem.item.displayName + ")";
            base.Update();
        }

        /// <summary>
        /// Result of the last hover check: validDrop is reset on every check, while the suitcase
        /// and position keep older values and mean something only when validDrop is true.
        /// </summary>
        Game.Luggage.SuitcasePosition validHoveredSuitcasePosition;
        global::GameViews.Luggage.SuitcaseView validHoveredSuitcaseView;
        bool validDrop = false;

        #region methods

        protected override void OnDestroy()
        {
            suitcaseView = null; // to avoid memory leak
            base.OnDestroy();
        }

        void HandleOnChangePosition(Vector2 deltaPosition)
        {
        }

        protected override void UpdateHeldPosition()
        {
            base.UpdateHeldPosition();
            UpdateValidHoveredProperties();
        }

        void UpdateValidHoveredProperties()
        {
            // Cleared first so that every early return below leaves the drop marked invalid.
            validDrop = false;

            // Refreshed before hoveredSuitcaseView is read, so the check uses the current pointer
            // position.
            marketAndLuggageView.luggageView.RefreshIsHoveringOnSuitcases();

            if (marketAndLuggageView.luggageView.hoveredSuitcaseView == null) return;

            var localPosition = GetSuitcasePosition();

            if (!localPosition.IsValid()) return;

            bool canFit = false;

            // dropping item back into same suitcase
            if (marketAndLuggageView.luggageView.hoveredSuitcaseView == suitcaseView)
            {
                // When the target is the item's own suitcase, the item's current position is
                // passed as well; a different suitcase gets only the item and the target cell.
                canFit = marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase.CanFitItem(item, localPosition, InventoryItem.position);
            }
            else
            {
                canFit = marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase.CanFitItem(item, localPosition);
            }

            if (canFit)
            {
                validHoveredSuitcaseView = marketAndLuggageView.luggageView.hoveredSuitcaseView;
                validHoveredSuitcasePosition = localPosition;
                validDrop = true;
            }
        }

        protected override Vector3 GetTargetDragPosition()
        {
            // Slot positions mark the item's first cell, so the drag target shifts right by half
            // of every extra column; a size 3 item moves one full block width.
            return slot.transform.position + new Vector3(suitcaseView.itemContainer.itemBlockSize.x * (InventoryItem.item.stats.size - 1) * 0.5f, 0, 0);
        }

        /// <summary>
        /// Both outcomes remove the whole stack, quantity included, from the player and raise the
        /// inventory-changed notification before the view is converted or destroyed.
        /// </summary>
        void SellOrDropItem()
        {
            var price = inventoryItem.SellPriceIfPossible();
            // Only a price above zero counts as a sale, and the coin sound is skipped when no game
            // audio is present.
            if (price.pence > 0)
            {
                player.NoteProfitIfProfitableSelling(item, price);
                player.GainMoney(price);
                itemSaleLabelView.Sell();
                if (game.gameAudio != null) {
                    game.gameAudio.sfxController.PlayCoin(price);
                }
                Debug.Log("Sold " + inventoryItem.item.name + " for " + price.ToString());
            }
            else
            {
                itemSaleLabelView.Drop();
                Debug.Log("Dropped " + inventoryItem.item.name + " because it was worthless");
            }

            player.DropInventoryItem(InventoryItem, InventoryItem.quantity);
            marketAndLuggageView.InventoryChanged();
            
            // The item becomes a market item only while the market is open beside the luggage and
            // the current city's market lists it, which also keeps GetMarketItemFromItem from
            // reaching its fallback.
            if (marketAndLuggageView.mode == MarketAndLuggageViewMode.MarketAndLuggage && MarketItemExistsForItem(item))
            {
                ConvertToMarketItemView();
            }
            else
            {
                DestroyThisItem();
            }
        }

        /// <summary>
        /// Any release not treated as a drop or a sale, including every release with allowChange
        /// false, snaps the item back to its saved slot, and base.Release runs after all three
        /// branches.
        /// </summary>
        public override void Release(bool allowChange = true)
        {
            UpdateValidHoveredProperties();

            if (allowChange && validDrop) // need updated info for validDrop variable (update method may not have run after unholding this item)
            {
                // A drop into a different suitcase needs that suitcase to be owned;
                // BuyAndAddSuitcase is tried only when the player lacks it, and a failed purchase
                // falls through to snapping the item back.
                if (validHoveredSuitcaseView != suitcaseView)
                {
                    if (!player.suitcases.Contains(marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase) && !player.BuyAndAddSuitcase(marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase))
                    {
                        Debug.Log("We cannot afford the extra suitcase");
                        // The spoken hint is queued only while the player has two suitcases or
                        // fewer, but the log line is written every time.
                        if (player.numberOfSuitcases <= 2) {
                            DynamicEvent.Raise(
                                "AddFoggSpeechBubbleToQueue", 
                                new System.Collections.Generic.Dictionary<string, object>() {
                                    {
                                        "string", "We cannot afford the extra suitcase we'd need to carry the " + item.displayName
                                    }
                                }
                            );
                        }
                    }
                    else
                    {
                        inventoryItem.position = validHoveredSuitcasePosition;
                        // Dropping into a ghost suitcase buys it, and the coin sound plays only
                        // when a current city exists and the market's suitcase price there is
                        // above zero.
                        if (validHoveredSuitcaseView.ghost)
                        {
                            validHoveredSuitcaseView.Buy();
                            ICityInfo city = Game.Static.player.currentCity;
                            if (city != null) {
                                if (GameData.Static.markets.PriceOfSuitcaseInMarket(city).pence > 0 && game.gameAudio != null) {
                                    game.gameAudio.sfxController.PlayCoin(GameData.Static.markets.PriceOfSuitcaseInMarket(city));
                                }
                            }
                        }
                        // Removal from the old suitcase's model and slot list must happen before
                        // suitcaseView is reassigned, because the setter switches which suitcase
                        // this view belongs to.
                        suitcaseView.suitcase.RemoveInventoryItem(InventoryItem);
                        suitcaseView.itemSlots.Remove(savedSlot);
                        suitcaseView = validHoveredSuitcaseView;
                        suitcaseView.suitcase.AddInventoryItem(InventoryItem);
                        suitcaseView.itemSlots.Add(savedSlot);
                        savedSlot.transform.SetParent(suitcaseView.itemContainer.rectTransform, false);


                        validHoveredSuitcaseView.TweenScrollRectToSuitcase();
                    }
                }
                else
                {
                    inventoryItem.position = validHoveredSuitcasePosition;
                }

                RestoreToSavedSlot();
                // This reads suitcaseView after any reassignment above, so the slot lands on the
                // new cell in whichever suitcase now holds the item.
                slot.transform.localPosition = suitcaseView.itemContainer.ItemToLocalPosition(InventoryItem);
            }
            else if (allowChange && marketAndLuggageView.luggageView.hoveredSuitcaseView == null && !marketAndLuggageView.luggageView.hovering)
            {
                SellOrDropItem();
            }
            else
            {
                RestoreToSavedSlot();
                slot.transform.localPosition = suitcaseView.itemContainer.ItemToLocalPosition(InventoryItem);
            }

            base.Release(allowChange);
        }

        /// <summary>
        /// Replaces this view with a new market view for the same item, placed where this one
        /// stands, and then destroys this view and its slot.
        /// </summary>
        void ConvertToMarketItemView()
        {
            player.DropInventoryItem(InventoryItem, InventoryItem.quantity);
            var marketItem = GetMarketItemFromItem(item);
            var newView = marketAndLuggageView.marketView.CreateItemView(marketItem, false);
            marketAndLuggageView.marketView.marketItemGrid.AddItem(newView);
            newView.transform.position = transform.position; // avoid visual flicker
            scaleFactor = marketAndLuggageView.marketView.marketItemGrid.itemScaleFactor;
            DestroyThisItem();
        }

        /// <summary>
        /// Both the slot and the view are destroyed through the owning suitcase view, so
        /// suitcaseView must still be set.
        /// </summary>
        void DestroyThisItem()
        {
            suitcaseView.DestroyItemSlot(savedSlot);
            suitcaseView.DestroyItemView(this);
        }

        /// <summary>
        /// Matches by reference against the current city's market and returns the first hit; with
        /// no match it logs an error and returns the default MarketItem.
        /// </summary>
        GameData.MarketItem GetMarketItemFromItem(GameResources.Items.IItem item)
        {
            foreach (var marketItem in player.marketForCurrentCity.items)
            {
                if (item == marketItem.item)
                {
                    return marketItem;
                }
            }

            // won't really happen
            Debug.LogError("Shouldn't get here!");
            return default(GameData.MarketItem);
        }

        bool MarketItemExistsForItem(GameResources.Items.IItem item)
        {
            foreach (var marketItem in player.marketForCurrentCity.items)
            {
                if (item == marketItem.item)
                {
                    return true;
                }
            }

            return false;
        }

        GameData.MarketItem CreateMarketItemFromItem()
        {
            return new GameData.MarketItem(item, default(GameData.MoneyValue));
        }

        protected override void DestroyItemSaleLabel()
        {
            // Without an inventory sale label nothing happens, not even the base cleanup.
            if (itemSaleLabelView == null)
            {
                return;
            }

            if (player == null || (player.currentCity != null && player.currentCity.isLondon))
            {
                // we're leaving the game presumably, don't bother animating out
                Destroy(itemSaleLabelView.gameObject);
            }
            else if (itemSaleLabelView.animator.isActiveAndEnabled)
            {
                // While the animator is running, the label is left alive and set to its slow exit;
                // otherwise it is destroyed straight away.
                itemSaleLabelView.animator.SetBool("Slow", true);
            }
            else
            {
                Destroy(itemSaleLabelView.gameObject);
            }

            base.DestroyItemSaleLabel();
        }

        protected override ItemDescriptionView InstantiateItemDescription()
        {
            return Instantiate((ItemDescriptionView)marketAndLuggageView.assetDatabase.inventoryItemDescriptionView);
        }

        protected override ItemSaleLabelView InstantiateItemSaleLabel()
        {
            return Instantiate((ItemSaleLabelView)marketAndLuggageView.assetDatabase.inventoryItemSaleLabelView);
        }

        #endregion
    }
}
