/*
 * Shows the market of the player's current city as a title, an optional subtitle and a grid of
 * item views. Show fills in the texts and makes the panel visible through its CanvasGroup. Item
 * views are created in CreateItemViews, tracked in itemViews and handed to MarketItemGrid, which
 * arranges them a frame later. ClearAndHide destroys the views and rows and hides the panel. Every
 * frame the panel height is set to the combined height of its three parts.
 */
#region

using System;
using System.Collections.Generic;
using GameData;
using GameViews.Item;
using TMPro;
using UnityEngine;

#endregion

namespace GameViews.Market
{
    public class MarketView : ItemContainerViewBase
    {
        public TMP_Text titleText;

        public TMP_Text subtitleText;

        /// <summary>
        /// Every market item view created here; DestroyItemView keeps this list in step with
        /// destroyed views.
        /// </summary>
        private List<ItemView> itemViews;

        public MarketItemGrid marketItemGrid;

        private CanvasGroup canvasGroup;


        /// <summary>
        /// Read again on each access, so it follows whatever market the player's current city has.
        /// </summary>
        public IMarket Market => player.marketForCurrentCity;

        private static IGameData gameData => GameData.Static.gameData;

        private static Game.Player.IPlayer player => Game.Static.player;

        protected override void Update()
        {
            // Recomputed every frame, so the panel grows as the grid adds or removes rows.
            var height = titleText.rectTransform.GetHeight() + subtitleText.rectTransform.GetHeight() +
                         marketItemGrid.rectTransform.GetHeight();

            rectTransform.SetHeight(height);

            base.Update();
        }

        public override void Init(MarketAndLuggageView marketAndLuggageView)
        {
            itemViews = new List<ItemView>();

            base.Init(marketAndLuggageView);

            marketItemGrid.Init(this.marketAndLuggageView);

            canvasGroup = GetComponent<CanvasGroup>();
        }

        public override void Show()
        {
            //Update via player.marketForCurrentCity
            titleText.text = Market.displayName.ToUpper();
            subtitleText.text = Market.displayDescription;
            // The subtitle object is hidden when the description is null or empty.
            subtitleText.gameObject.SetActive(!subtitleText.text.IsNullOrEmpty());

            canvasGroup.alpha = 1;

            base.Show();
        }

        public override void ClearAndHide()
        {
            ClearItemViews();

            marketItemGrid.DestroyGridLayout();

            canvasGroup.alpha = 0;

            base.ClearAndHide();
        }

        protected void ClearItemViews()
        {
            // Walks backwards because DestroyItemView removes each entry from itemViews as it
            // goes.
            for (var i = itemViews.Count - 1; i >= 0; i--) DestroyItemView(itemViews[i]);

            itemViews.Clear();
        }

        protected override void CreateItemViews()
        {
            // Every view is created before Arrange is called, so the grid lays out the full set at
            // once.
            foreach (var marketItem in Market.items) CreateItemView(marketItem, true);

            marketItemGrid.Arrange(itemViews);
        }


        public MarketItemView CreateItemView(MarketItem marketItem, bool onOpen)
        {
            var marketItemView = InstantiateItemView();
            InitItemView(marketItemView, marketItem);

            if (onOpen)
            {
                marketItemView.opacityTween.Tween(0f, 1f, 0.25f, AnimationCurve.Linear(0.5f, 0, 1, 1));
                // The view starts fully transparent so it does not show before the opacity tween
                // runs.
                marketItemView.canvasGroup.alpha = 0;
            }

            return marketItemView;
        }

        private MarketItemView InstantiateItemView()
        {
            return Instantiate(marketAndLuggageView.assetDatabase.marketItemView);
        }

        private ItemView InitItemView(MarketItemView itemView, MarketItem marketItem)
        {
            itemView.MarketItem = marketItem;
            // Registered in itemViews before the base initialisation, so it is already in the list
            // that Arrange receives.
            itemViews.Add(itemView);
            return InitItemView(itemView);
        }

        public override void DestroyItemView(ItemView itemView)
        {
            itemViews.Remove(itemView);
            base.DestroyItemView(itemView);
        }

        public override void DestroyItemSlot(ItemSlot itemSlot)
        {
            // A slot held by a grid row is destroyed by that row; the base class handles slots
            // outside the rows.
            foreach (var row in marketItemGrid.rows)
                if (row.itemSlots.Contains(itemSlot))
                {
                    row.DestroyItemSlot(itemSlot);
                    return;
                }

            base.DestroyItemSlot(itemSlot);
        }
    }
}
