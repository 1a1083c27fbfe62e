/*
 * Lays out one suitcase view per player suitcase in a horizontal scroll area. It adds an empty
 * ghost suitcase when the market sells cases in market-and-luggage mode. Init must run before
 * Show, because it sets the show/hide controller and the suitcase list. Suitcase enter and exit
 * events keep hoveredSuitcaseView current, and item views read it when they are dropped. Each
 * frame the bookends are resized and scrolling is paused while an item is held.
 */
using System.Collections.Generic;
using UnityEngine;
using GameViews.Luggage;
using GameViews.Item;
using Game.Luggage;
using GameData;

namespace GameViews.Market {
	public class LuggageView : MarketLuggageViewRectTransformUIBase {
		static IGameData gameData => GameData.Static.gameData;
		static Game.Player.IPlayer player => Game.Static.player;

		[HideInInspector]
		public MarketAndLuggageView marketAndLuggageView;

		public List<SuitcaseView> suitcases;
 		public SuitcaseView ghostSuitcase;
		public SuitcaseView hoveredSuitcaseView;
		public RectTransform suitcaseContainer;
		public PositionTween positionTween;
		LuggageViewShowHideController showHideController;
		public UnityEngine.UI.ScrollRect scrollRect;
		public UnityEngine.UI.LayoutElement leftBookend;
		public UnityEngine.UI.LayoutElement rightBookend;

		public void Init (MarketAndLuggageView marketAndLuggageView) {
			showHideController = GetComponent<LuggageViewShowHideController> ();
			this.marketAndLuggageView = marketAndLuggageView;
			suitcases = new List<SuitcaseView> ();
		}

		public void Show () {
			CreateSuitcaseViews ();
			showHideController.Show ();
			// Resets the horizontal offset to 0 and keeps the vertical one.
			positionTween.transform.localPosition = new Vector2 (0, positionTween.transform.localPosition.y);
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayOpenCaseSFX ();
			}
		}

		public void Hide () {
			// Hiding when already hidden does nothing, so the close sound plays only once.
			if (!showHideController.isShown) return;
			showHideController.Hide ();
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayCloseCaseSFX ();
			}
		}

		public void Clear () {
			ClearSuitcaseViews ();
		}

		protected override void Update () {
			RefreshBookends ();
			// Scrolling is turned off while an item is held, so dragging an item does not move the
			// row.
			scrollRect.enabled = !marketAndLuggageView.IsHoldingItemView;
			base.Update ();
		}

		void RefreshBookends () {
			float parentWidth = ((RectTransform)marketAndLuggageView.canvas.transform).rect.width;
			float cellWidth = marketAndLuggageView.assetDatabase.suitcaseView.GetComponent<UnityEngine.UI.LayoutElement> ().preferredWidth;
			float cellSpacing = suitcaseContainer.GetComponent<UnityEngine.UI.HorizontalLayoutGroup> ().spacing;
			// Pads each end so an end suitcase can sit at the canvas centre. For example, width
			// 1920, cell 400 and spacing 20 give 960 - 220 = 740.
			float bookendsWidth = (parentWidth * 0.5f) - (cellWidth * 0.5f + cellSpacing);
			leftBookend.preferredWidth = bookendsWidth;
			rightBookend.preferredWidth = bookendsWidth;
		}

		void CreateSuitcaseViews () {
			foreach (Suitcase suitcase in player.suitcases) {
				CreateSuitcaseView (suitcase);
			}
			if (marketAndLuggageView.mode == MarketAndLuggageViewMode.MarketAndLuggage && player.marketForCurrentCity.sellsCases) {
				CreateGhostSuitcase ();
			}
		}

		void CreateGhostSuitcase () {
			// Built like any suitcase view, then given a new empty Suitcase and the ghost flag,
			// which MarketItemView checks after a purchase.
			ghostSuitcase = CreateSuitcaseView (null);
			ghostSuitcase.suitcase = new Suitcase();
			ghostSuitcase.ghost = true;
		}

		SuitcaseView CreateSuitcaseView (Suitcase suitcase) {
			SuitcaseView suitcaseView = Instantiate (marketAndLuggageView.assetDatabase.suitcaseView);
			suitcaseView.Init (marketAndLuggageView);
			suitcaseView.luggageView = this;
			suitcaseView.transform.SetParent (suitcaseContainer, false);
			suitcaseView.suitcase = suitcase;
			// Names are numbered from 1, using the count before this view is added.
			suitcaseView.name = "Suitcase " + (suitcases.Count + 1);
			suitcaseView.OnEnter += HandleOnEnterSuitcase;
			suitcaseView.OnExit += HandleOnExitSuitcase;
			suitcaseView.Show ();
			suitcases.Add (suitcaseView);
			ScrollToCompensateForNewSuitcase (suitcaseView);
			return suitcaseView;
		}

		void ScrollToCompensateForNewSuitcase (SuitcaseView suitcaseView) {
			UnityEngine.UI.HorizontalLayoutGroup cellGroup = suitcaseView.transform.parent.GetComponent<UnityEngine.UI.HorizontalLayoutGroup> ();
			float offset = suitcaseView.GetComponent<UnityEngine.UI.LayoutElement> ().preferredWidth + cellGroup.spacing;
			UnityEngine.RectTransform contentTransform = scrollRect.content;
			// Shifts the content by half the width a new cell adds; a cell of 400 plus spacing of
			// 20 moves it by 210.
			contentTransform.localPosition = contentTransform.localPosition + new Vector3 (offset * 0.5f, 0, 0);
			// Rebuilds the layout now rather than waiting for the end of the frame.
			Canvas.ForceUpdateCanvases ();
		}

		void ClearSuitcaseViews () {
			// Walks backward because DestroySuitcaseView removes each view from the list.
			for (int i = suitcases.Count - 1; i >= 0; i--) {
				DestroySuitcaseView (suitcases[i]);
	        }

			if (ghostSuitcase != null) {
				DestroySuitcaseView (ghostSuitcase);
			}
		}

		void DestroySuitcaseView (SuitcaseView suitcaseView) {
			suitcaseView.ClearAndHide ();
			// Unsubscribes before destroying, so no more hover events reach this view.
			suitcaseView.OnEnter -= HandleOnEnterSuitcase;
			suitcaseView.OnExit -= HandleOnExitSuitcase;
			suitcases.Remove (suitcaseView);

			Destroy (suitcaseView.gameObject);
		}

		void HandleOnEnterSuitcase (SuitcaseView suitcaseView) {
			hoveredSuitcaseView = suitcaseView;
		}

		void HandleOnExitSuitcase (SuitcaseView suitcaseView) {
			// Clears only if the exited suitcase is the current one, so an enter on a neighbour
			// that arrived first is kept.
			if (hoveredSuitcaseView == suitcaseView) hoveredSuitcaseView = null;
		}

		public void RefreshIsHoveringOnSuitcases () {
			// Asks each suitcase view to recompute its own hover state.
			for (int i = suitcases.Count - 1; i >= 0; i--) {
				suitcases[i].UpdateHovering ();
	        }
		}

		public void OnBuyGhostSuitcase () {
			// Adds another ghost suitcase view as the last child of the row.
			CreateGhostSuitcase ();
		}
	}
}
