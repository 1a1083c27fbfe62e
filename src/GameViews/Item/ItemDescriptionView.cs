/*
 * Base description label that fills the description and effect text from the shown item, leaving
 * priceText for subclasses to fill.
 */
using UnityEngine;
using TMPro;

namespace GameViews.Item
{
    public class ItemDescriptionView : ItemLabelView
    {
        public TMP_Text descriptionText;
        public TMP_Text effectText;
        public TMP_Text priceText;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void RefreshText()
        {
            descriptionText.text = itemView.item.displayDescription;
            effectText.text = TextGen.DetailTextForItem(itemView.item);
        }
    }
}
