/*
 * Base class for labels that float above an item view. Awake caches the rect transform and
 * animator, and SetItemView binds the item and subscribes to inventory changes. Both binding and
 * each later change call RefreshText, which subclasses override.
 */
using UnityEngine;

namespace GameViews.Item
{
    public class ItemLabelView : MonoBehaviour
    {
        public ItemView itemView
        {
            get;
            set;
        }

        public RectTransform rectTransform
        {
            get;
            set;
        }

        public Animator animator
        {
            get;
            set;
        }

        bool showing = false;
        public bool Showing
        {
            get
            {
                return showing;
            }
            set
            {
                // Skipping unchanged values stops the animator from being told the same thing
                // every frame, since callers assign this in Update.
                if (showing == value)
                {
                    return;
                }

                showing = value;
                animator.SetBool("Show", showing);
            }
        }

        protected GameData.IGameData gameData
        {
            get
            {
                return GameData.Static.gameData;
            }
        }

        protected Game.Player.IPlayer player
        {
            get
            {
                return Game.Static.player;
            }
        }

        protected virtual void Awake()
        {
            rectTransform = this.GetComponent<RectTransform>();
            animator = GetComponent<Animator>();
        }

        protected virtual void LateUpdate()
        {
            if (itemView != null)
            {
                // Runs after the item's own Update has moved it this frame and places the label 20
                // units beyond half the item's height above it; for an item 100 high, that is 70
                // above its position.
                transform.localPosition = itemView.transform.localPosition + (Vector3.up * (20f + itemView.rectTransform.GetHeight() * .5f));
            }
        }

        protected virtual void OnInventoryChange()
        {
            if (itemView != null)
            {
                RefreshText();
            }
        }

        protected virtual void RefreshText()
        {

        }

        public virtual void SetItemView(ItemView _itemView)
        {
            itemView = _itemView;
            itemView.marketAndLuggageView.OnInventoryChanged += OnInventoryChange;
            RefreshText();
        }
    }
}
