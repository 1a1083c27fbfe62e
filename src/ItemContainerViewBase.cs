/*
 * Base view for a market or luggage area that keeps a list of item slots and creates, wires up and
 * destroys item views on behalf of a shared MarketAndLuggageView. Init has to run first because it
 * stores that view and creates the slot list. Show then calls CreateItemViews, which subclasses
 * override to fill slots. ClearAndHide destroys every slotted item view before destroying the
 * slots themselves.
 */
using System.Collections.Generic;
using GameViews.Item;
using GameViews.Market;
using UnityEngine;

public abstract class ItemContainerViewBase : MarketLuggageViewRectTransformUIBase {
	[HideInInspector] public MarketAndLuggageView marketAndLuggageView;
	public List<ItemSlot> itemSlots;

    public virtual void Init(MarketAndLuggageView marketAndLuggageView) {
		this.marketAndLuggageView = marketAndLuggageView;
		itemSlots = new List<ItemSlot>();
	}

	public virtual void Show() {
		CreateItemViews();
	}

	public virtual void ClearAndHide() {
		ClearItemSlotItems ();
		ClearItemSlots ();
	}

	protected List<ItemView> GetItemViews() {
		List<ItemView> itemViews = new List<ItemView>();
		foreach (var itemSlot in itemSlots) {
			if (!itemSlot.IsEmpty) {
				itemViews.Add(itemSlot.item);
			}
		}
		return itemViews;
	}

	protected virtual void CreateItemViews() {
	}
	
	/// <summary>
	/// Each item view is parented under the shared item container, and its hold and release events
	/// go to the market view; DestroyItemView removes these same handlers before destroying the
	/// object.
	/// </summary>
	protected ItemView InitItemView(ItemView itemView) {
		itemView.marketAndLuggageView = this.marketAndLuggageView;
		itemView.transform.SetParent(marketAndLuggageView.itemContainer.transform, false);
		itemView.OnHold += marketAndLuggageView.HandleOnHoldItem;
		itemView.OnRelease += marketAndLuggageView.HandleOnReleaseItem;
		return itemView;
	}
    
	public virtual void DestroyItemView(ItemView itemView) {
		itemView.OnHold -= marketAndLuggageView.HandleOnHoldItem;
		itemView.OnRelease -= marketAndLuggageView.HandleOnReleaseItem;
		Destroy(itemView.gameObject);
	}

    protected ItemSlot CreateItemSlot() {
        // The new slot is added to itemSlots so that ClearItemSlots destroys it later.
        ItemSlot itemSlot = Instantiate<ItemSlot>(marketAndLuggageView.assetDatabase.itemSlot);
        itemSlots.Add(itemSlot);
        return itemSlot;
    }

	protected void ClearItemSlotItems() {
		// This iterates backwards over every slot and passes each non-empty slot's item.
		for (int i = itemSlots.Count -1; i >= 0; i--) {
			if (!itemSlots[i].IsEmpty) {
				DestroyItemView(itemSlots[i].item);
			}
		}
	}
    
	public void ClearItemSlots() {
		// Iterating backwards is needed because DestroyItemSlot removes each slot from itemSlots
		// during the loop.
		for (int i = itemSlots.Count -1; i >= 0; i--) {
			DestroyItemSlot(itemSlots[i]);
		}
	}

	public virtual void DestroyItemSlot(ItemSlot itemSlot) {
		if (!itemSlot.IsEmpty) {
			// A slot that still holds an item is emptied before the slot object is destroyed.
			itemSlot.Empty();
		}
		itemSlots.Remove(itemSlot);
		Destroy(itemSlot.gameObject);
	}
}
