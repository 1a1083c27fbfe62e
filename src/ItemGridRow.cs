/*
 * A single grid row that accepts item views while the sum of their item sizes stays within
 * columnsSize, placing each one in a new slot parented to the row.
 */
using GameViews.Item;
using UnityEngine;

public class ItemGridRow : ItemContainerViewBase {
 
    public int columnsSize = 5;

    public int currentColumnsSize {
        get {
            var itemViews = GetItemViews();
            int itemsSize = 0;
            foreach (var itemView in itemViews) {
                itemsSize += itemView.item.stats.size;
            }
            return itemsSize;
        }
    }

    public bool CanFitItemInRow(ItemView itemView) {
        // With columnsSize 5 and items already totalling 3, an item of size 2 fits (5) but one of
        // size 3 does not (6).
        return (currentColumnsSize + itemView.item.stats.size) <= columnsSize;
    }

    public void AddItemToRow(ItemView itemView) {
        var itemSlot = CreateItemSlot();

        itemSlot.transform.SetParent(rectTransform, false);
        itemSlot.Slot(itemView, true);
    }
}
