/*
 * Converts between suitcase grid cells and positions in the container's local, world and screen
 * space. Every conversion reads the block sizes stored by CalculateItemScale, so it must run
 * first; SuitcaseView calls it on Show and on every Update.
 */
using UnityEngine;

namespace GameViews.Luggage
{
    public class SuitcaseViewItemContainer : MarketLuggageViewRectTransformUIBase
    {
        public Vector2 itemBlockSize;
        public float itemScaleFactor;
        public Vector2 scaledItemBlockSize;
        public float scaledItemScaleFactor;

        public Vector2 defaultItemSize = new Vector2(120f, 100f);

        public void CalculateItemScale()
        {
            // A block is one cell in world units, and the scale factor fits the default 120 by 100
            // item into it; a 600 by 400 rect at scale 1 with 5 columns and 4 rows gives 120 by
            // 100 blocks and factor 1, while at scale 0.5 it gives 60 by 50 and 0.5.
            itemBlockSize = new Vector2(rectTransform.GetWidth() * rectTransform.lossyScale.x / Game.Luggage.SuitcasePosition.kNumColumns, rectTransform.GetHeight() * rectTransform.lossyScale.y / Game.Luggage.SuitcasePosition.kNumRows);
            itemScaleFactor = Mathf.Min(itemBlockSize.x / defaultItemSize.x, itemBlockSize.y / defaultItemSize.y);
            scaledItemBlockSize = new Vector2(itemBlockSize.x / transform.lossyScale.x, itemBlockSize.y / transform.lossyScale.y);
            scaledItemScaleFactor = itemScaleFactor / transform.lossyScale.x;
        }

        public Vector2 ItemToWorldPosition(Game.Luggage.InventoryItem item)
        {
            // Moves from the first cell's centre to its top-left corner and then to the centre of
            // an item spanning its size in columns; a size 3 item ends one block right of its
            // first cell's centre.
            return SuitcasePositionToWorldPosition(item.position) + new Vector2(-itemBlockSize.x * 0.5f, itemBlockSize.y * 0.5f) + (new Vector2(itemBlockSize.x * item.item.stats.size, - itemBlockSize.y) * .5f);
        }

        public Vector2 ItemToLocalPosition(Game.Luggage.InventoryItem item)
        {
            return SuitcasePositionToLocalPosition(item.position);
        }

        public Vector2 SuitcasePositionToWorldPosition(Game.Luggage.SuitcasePosition suitcasePosition)
        {
            return Vector2.Scale(SuitcasePositionToLocalPosition(suitcasePosition), (Vector2)rectTransform.lossyScale) + (Vector2)rectTransform.position;
        }

        public Vector2 SuitcasePositionToLocalPosition(Game.Luggage.SuitcasePosition suitcasePosition)
        {
            // Cell (0, 0) maps to the top-left cell centre, with y growing downward; for a 600 by
            // 400 rect with 120 by 100 blocks, (0, 0) gives (-240, 150) and (2, 1) gives (0, 50).
            return new Vector2(suitcasePosition.x * scaledItemBlockSize.x, -suitcasePosition.y * scaledItemBlockSize.y) - new Vector2(rectTransform.GetWidth() * 0.5f, -rectTransform.GetHeight() * 0.5f) - new Vector2(-scaledItemBlockSize.x * 0.5f, scaledItemBlockSize.y * 0.5f);
        }

        public Vector2 TransformWorldPositionToSuitcasePosition(Vector2 position)
        {
            Vector2 localPosition = position - (Vector2)rectTransform.position;
            return TransformLocalPositionToSuitcasePosition(localPosition);
        }

        public Vector2 TransformLocalPositionToSuitcasePosition(Vector2 localPosition)
        {
            // Shifts from the rect centre to its bottom-left corner and then by half a cell, so
            // cell centres come out as whole numbers; with 4 rows at scale 1, the offset (-240,
            // 150) becomes (0, 0).
            localPosition += new Vector2(rectTransform.GetWidth() * rectTransform.lossyScale.x * 0.5f, rectTransform.GetHeight() * rectTransform.lossyScale.y * 0.5f);
            localPosition += new Vector2(-itemBlockSize.x * 0.5f, itemBlockSize.y * 0.5f);
            return new Vector2(localPosition.x / itemBlockSize.x, Game.Luggage.SuitcasePosition.kNumRows - localPosition.y / itemBlockSize.y);
        }

        public Vector2 SuitcasePositionToScreenPosition(Game.Luggage.SuitcasePosition suitcasePosition)
        {
            // Unlike the local mapping, this measures from the rect's bottom-left corner with y
            // upward and returns cell corners rather than centres.
            return new Vector2(rectTransform.position.x, rectTransform.position.y) - new Vector2(rectTransform.GetWidth() * rectTransform.lossyScale.x * 0.5f, rectTransform.GetHeight() * rectTransform.lossyScale.y * 0.5f) + Vector2.Scale((Vector2)suitcasePosition, itemBlockSize);
        }

        public Vector2 SuitcasePositionToGUIScreenPosition(Game.Luggage.SuitcasePosition suitcasePosition)
        {
            return new Vector2(rectTransform.position.x, Screen.height - rectTransform.position.y) - new Vector2(rectTransform.GetWidth() * rectTransform.lossyScale.x * 0.5f, rectTransform.GetHeight() * rectTransform.lossyScale.y * 0.5f) + Vector2.Scale((Vector2)suitcasePosition, itemBlockSize);
        }
    }
}
