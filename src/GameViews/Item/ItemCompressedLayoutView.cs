/*
 * Compressed item layout that adds nothing to the base layout view.
 */
using UnityEngine;

namespace GameViews.Item {
	public class ItemCompressedLayoutView : ItemLayoutView {

	}
}
