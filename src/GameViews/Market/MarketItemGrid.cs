/*
 * Lays out market item views in rows that each hold up to columnsSize width units, where an item's
 * width is its stats.size. Arrange rebuilds the whole grid. It removes the old rows, waits for the
 * end of the frame, and scales every item so one width unit fills a column. It then packs items
 * greedily, largest that still fits first, into ItemGridRow objects parented under this transform.
 * AddItem instead appends one item to the first existing row with room.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using GameViews.Item;
using UnityEngine;

namespace GameViews.Market
{
public class MarketItemGrid : MonoBehaviour
{ 
    private MarketAndLuggageView marketAndLuggageView;

    /// <summary>
    /// Total width units per row, and the divisor for the grid width when computing the column
    /// size.
    /// </summary>
    public int columnsSize=5;
    
    [HideInInspector]
    public RectTransform rectTransform;

    public float defaultItemBlockSize = 100;
    public ItemGridRow itemContainerRowPrefab;
    public float itemScaleFactor;

    public List<ItemGridRow> rows;
    
    public void Init(MarketAndLuggageView marketAndLuggageView)
    {
        rectTransform = GetComponent<RectTransform>();
        this.marketAndLuggageView = marketAndLuggageView;
    }
    
    public void AddItem(ItemView itemView)
    {
        // Rows are tried in creation order; a new row is created only when no existing row can fit
        // the item.
        itemView.scaleFactor = itemScaleFactor;
        
        if (rows != null)
            foreach (var itemGridRow in rows)
                if (itemGridRow.CanFitItemInRow(itemView))
                {
                    itemGridRow.AddItemToRow(itemView);
                    return;
                }
            
        CreateRow().AddItemToRow(itemView);
    }

    public void Arrange(List<ItemView> items)
    {
        StartCoroutine(WaitFrameAndArrange(items));
    }

    public IEnumerator WaitFrameAndArrange(List<ItemView> items)
    {
        // Old rows go before the frame wait, so the grid stays empty until the new rows are built.
        DestroyGridLayout();
        
        // The rect width is only read after this wait, in SetItemBlockSize.
        yield return new WaitForEndOfFrame();
        
        SetItemBlockSize();
        ScaleGridElements(ref items);
        SortGridElementsByWidth(ref items);
        var grid = CreateGrid(ref items);
        ArrangeElementsInGrid(ref grid);
    }

    public void DestroyGridLayout()
    {
        if(rows == null || rows.Count == 0)
            return;

        for (int i = rows.Count-1; i >= 0;  i--)
        {
            rows[i].ClearItemSlots();
            Destroy(rows[i].gameObject);
            rows.RemoveAt(i);
        }
       
        rows.Clear();
    }
    
    private void SetItemBlockSize()
    {
        // With a 600-unit-wide grid, 5 columns and a default block of 100, the block is 120 and
        // the scale factor 1.2.
        var itemBlockSize = rectTransform.rect.size.x / columnsSize;

        itemScaleFactor = itemBlockSize / defaultItemBlockSize;
    }

    private void ScaleGridElements(ref List<ItemView> items)
    {
        foreach (var item in items)
        {
            item.scaleFactor = itemScaleFactor;
        }
    }

    private void SortGridElementsByWidth(ref List<ItemView> uiElements)
    {
        // OrderBy is a stable sort, so shuffling first makes the order of equal-size items random.
        // The result is ascending by size.
        uiElements.Shuffle();

        // ToList yields a new list, so later removals in CreateRow empty this copy and leave the
        // list passed to Arrange untouched.
        uiElements = uiElements.OrderBy(go =>
            go.GetComponent<ItemView>().item.stats.size).ToList();
    }


    private List<List<ItemView>> CreateGrid(ref List<ItemView> uiElements)
    {
        var grid = new List<List<ItemView>>();
        while (uiElements.Count > 0) grid.Add(CreateRow(columnsSize, ref uiElements));

        return grid;
    }

    private List<ItemView> CreateRow(int remainingSize, ref List<ItemView> items)
    {
        var row = new List<ItemView>();

        ItemView largestItem = null;
        // Each pass takes the largest item that fits the remaining width. For sizes 1, 1, 2, 3 and
        // 5 columns, the first row gets 3 then 2, and the next row gets 1 and 1.
        while (GetLargestValidItem(ref largestItem, ref remainingSize, ref items))
        {
            remainingSize -= largestItem.item.stats.size;
            items.Remove(largestItem);
            row.Add(largestItem);
        }
        
        // Shuffles the row so it does not always display from largest to smallest.
        row.Shuffle();
        
        return row;
    }

    private bool GetLargestValidItem(ref ItemView bestItem, ref int remainingSize, ref List<ItemView> items)
    {
        bestItem = null;
        for (var j = 0; j < items.Count; j++)
        {
            var itemsSize = items[j].item.stats.size;
            // Relies on the ascending order: the first item too wide ends the scan, and the last
            // one that fit is kept.
            if (itemsSize > remainingSize)
                break;

            bestItem = items[j];
        }

        return bestItem != null;
    }

    private void ArrangeElementsInGrid(ref List<List<ItemView>> grid)
    {
        // A fresh list is created because CreateRow appends each new row to rows.
        rows = new List<ItemGridRow>();

        for (var i = 0; i < grid.Count; i++)
        {
            var row = CreateRow();

            for (var j = 0; j < grid[i].Count; j++)
            {
                row.AddItemToRow(grid[i][j]);
            }
        }
    }
    
    private ItemGridRow CreateRow()
    {
        var row =Instantiate(marketAndLuggageView.assetDatabase.itemContainerRow);
        row.columnsSize = columnsSize;
        row.Init(marketAndLuggageView);
        row.transform.SetParent(transform, false);
        rows.Add(row);
        
        // Row names are 1-based and follow creation order.
        row.name = "Row " + rows.Count;
        
        return row;
    }
}
}
