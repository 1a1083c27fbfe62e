/*
 * Holds at most one item view and sizes itself to match it. Slot and Empty keep the item's own
 * slot link in step, and UpdateSize copies the item's size into the layout element.
 */
using UnityEngine.UI;

namespace GameViews.Item {
	public class ItemSlot : MarketLuggageViewRectTransformUIBase {

		LayoutElement layoutElement;
		public ItemView item;

		public bool IsEmpty => item == null;

		protected override void Awake () {
			base.Awake ();
			layoutElement = GetComponent<LayoutElement> ();
		}

		/// <summary>
		/// _item must not be null, because EnterSlot is called on it straight away.
		/// </summary>
		public void Slot (ItemView _item, bool snapToPosition = false) {
			item = _item;
			item.EnterSlot (this, snapToPosition);
		}

		public void Empty () {
			// Only call this while an item is slotted; ExitSlot clears the item's link back to
			// this slot.
			item.ExitSlot ();
			item = null;
		}

		/// <summary>
		/// The item calls this a frame after it enters, so the layout group gives the slot the
		/// item's measured size.
		/// </summary>
		public void UpdateSize () {
			layoutElement.preferredWidth = item.rectTransform.sizeDelta.x;
			rectTransform.SetWidth (layoutElement.preferredWidth);
			layoutElement.preferredHeight = item.rectTransform.sizeDelta.y;
			rectTransform.SetHeight (layoutElement.preferredHeight);
		}
	}
}
