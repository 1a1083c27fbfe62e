/*
 * Keeps this slot under the mouse, moving it before the base slot update runs.
 */
using GameViews.Market;

namespace GameViews.Item {
	public class CursorItemSlot : ItemSlot {

		public MarketAndLuggageView marketAndLuggageView;

		protected override void Update () {
			transform.localPosition = marketAndLuggageView.localWorldMousePosition;

			base.Update ();
		}
	}
}
