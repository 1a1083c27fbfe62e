/*
 * Expanded item layout that also shows the item's description once the base layout has set the
 * item.
 */
using UnityEngine.UI;
using GameResources.Items;

namespace GameViews.Item {
	public class ItemExpandedLayoutView : ItemLayoutView {
		
		public Text descriptionText;

		protected override void Awake () {
			base.Awake ();
		}

		public override void SetItem (IItem item) {
			base.SetItem (item);
			descriptionText.text = item.displayDescription;
		}
	}
}
