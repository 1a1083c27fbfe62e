/*
 * Shows an item's icon and display name through an assigned Image and Text, and caches its own
 * RectTransform when Awake runs.
 */
using GameResources.Items;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item {
    public class ItemLayoutView : MonoBehaviour {
        [HideInInspector] public RectTransform rectTransform;
        public Image image;
        public Text nameText;

        protected virtual void Awake() {
            rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Both image and nameText must be assigned before this is called, or setting the sprite or
        /// text throws.
        /// </summary>
        public virtual void SetItem(IItem item) {
            image.sprite = item.icon;
            nameText.text = item.displayName;
        }
    }
}
