/*
 * Presents one suitcase in the luggage area. Its look is one of six states, combining ghost, empty
 * or normal with whether an item is being held over it. Any change to ghost, emptiness, hovering
 * or holding recomputes the state, which swaps the visible state view and raises OnStateChange.
 * The suitcase also turns a short, nearly still press into a scroll of the luggage area onto
 * itself, reports how far it moved each frame, and builds one item view and slot for each entry in
 * its suitcase model.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameViews.Market;

namespace GameViews.Luggage
{
    // deals with the visuals of the suitcase
    // contains a list of the items currently contain inside the suitcase (or is given one)
    public class SuitcaseView : ItemContainerViewBase
    {
        public enum SuitcaseState
        {
            Normal,
            NormalHovered,
            Empty,
            EmptyHovered,
            Ghost,
            GhostHovered,
        }

        public delegate void OnChangeGhostStateEvent(bool ghostState);
        public event OnChangeGhostStateEvent OnChangeGhostState;

        public delegate void OnStateChangeEvent(SuitcaseState suitcaseState);
        public event OnStateChangeEvent OnStateChange;

        [SerializeField] SuitcaseState _state;
        public SuitcaseState state {
            get {
                return _state;
            }
            // Every assignment refreshes the state view and raises OnStateChange, even when the
            // value is unchanged.
            set {
                _state = value;
                SetViewFromState(state);
                if (OnStateChange != null) {
                    OnStateChange(state);
                }
            }
        }

        public Game.Luggage.Suitcase suitcase {
            get;
            set;
        }

        bool _ghost = false;
        public bool ghost {
            get {
                return _ghost;
            }
            // Listeners hear the new ghost flag before the state is recomputed, and assigning the
            // same value does nothing.
            set {
                if (_ghost != value) {
                    _ghost = value;
                    if (OnChangeGhostState != null) {
                        OnChangeGhostState(_ghost);
                    }
                    state = GetState();
                }
            }
        }

        bool empty = false;
        public bool Empty {
            get {
                return empty;
            }
            set {
                if (empty != value) {
                    empty = value;
                    state = GetState();
                }
            }
        }

        public Market.LuggageView luggageView;

        public SuitcaseViewItemContainer itemContainer;

        SuitcaseStateView _currentStateView;
        public SuitcaseStateView currentStateView {
            get {
                return _currentStateView;
            }
            // The previous view is hidden before the new one is shown, and the new value must be
            // non-null because Show is called on it.
            set {
                if (_currentStateView != null) {
                    _currentStateView.Hide();
                }
                _currentStateView = value;
                _currentStateView.Show();
            }
        }

        public SuitcaseStateView purchasedIdleView;
        public SuitcaseStateView purchasedHoveredView;
        public SuitcaseStateView emptyIdleView;
        public SuitcaseStateView emptyHoveredView;
        public SuitcaseGhostIdleStateView ghostIdleView;
        public SuitcaseStateView ghostHoveredView;

        public delegate void OnEnterEvent(SuitcaseView suitcaseView);
        public delegate void OnExitEvent(SuitcaseView suitcaseView);

        public event OnEnterEvent OnEnter;
        public event OnExitEvent OnExit;

        /// <summary>
        /// Seeding lastPosition here keeps the first UpdateDeltaPosition from measuring against the
        /// zero vector.
        /// </summary>
        public override void Init(MarketAndLuggageView marketAndLuggageView)
        {
            base.Init(marketAndLuggageView);
            purchasedIdleView.Init(this);
            purchasedHoveredView.Init(this);
            ghostIdleView.Init(this);
            ghostHoveredView.Init(this);

            UpdateLastPosition();
        }

        /// <summary>
        /// Update calls validClickTimer.Loop, so Show must run before the first Update; each Show
        /// creates a fresh timer, and ClearAndHide removes the completion handler from it.
        /// </summary>
        public override void Show()
        {
            marketAndLuggageView.OnHoldItem += HandleOnHoldItem;
            marketAndLuggageView.OnReleaseItem += HandleOnReleaseItem;

            itemContainer.CalculateItemScale();

            state = GetState();

            validClickTimer = new Timer();
            validClickTimer.OnComplete += HandleOnCompleteValidClickTimer;

            UpdateLastPosition();

            base.Show();
        }

        public override void ClearAndHide()
        {
            marketAndLuggageView.OnHoldItem -= HandleOnHoldItem;
            marketAndLuggageView.OnReleaseItem -= HandleOnReleaseItem;

            validClickTimer.OnComplete -= HandleOnCompleteValidClickTimer;

            base.ClearAndHide();
        }

        void HandleOnCompleteValidClickTimer()
        {
            clickDownValid = false;
        }

        /// <summary>
        /// Clearing the ghost flag recomputes the state. The luggage view is then told of the
        /// purchase, and the area scrolls to this suitcase now and again after the end of the
        /// frame, so the second scroll targets the position as it stands once that frame is done.
        /// </summary>
        public void Buy()
        {
            ghost = false;
            marketAndLuggageView.luggageView.OnBuyGhostSuitcase();
            TweenScrollRectToSuitcase();
            StartCoroutine(WaitFrameAndTweenScrollRectToSuitcase());
        }

        IEnumerator WaitFrameAndTweenScrollRectToSuitcase()
        {
            yield return new WaitForEndOfFrame();
            TweenScrollRectToSuitcase();
        }

        bool clickDownValid = false;
        Vector2 clickDownMousePosition = Vector2.zero;
        Timer validClickTimer;

        protected override void Update()
        {
            base.Update();

            // Block sizes are recomputed every frame so they follow any resize or rescale of the
            // container.
            itemContainer.CalculateItemScale();

            validClickTimer.Loop();

            // A press counts only when it is made over this suitcase with no item held. It records
            // where it happened and starts the timer whose completion clears clickDownValid, so a
            // press held until the timer completes is not a click.
            if (hovering && Input.GetMouseButtonDown(0) && !marketAndLuggageView.IsHoldingItemView)
            {
                clickDownValid = true;
                clickDownMousePosition = Input.mousePosition;
                validClickTimer.Set(0.2f, 1);
                validClickTimer.Start();
            }

            // The release must also fall within 30 units of the press point; pressing at (100,
            // 100) and releasing at (120, 110) is about 22.4 away, so it counts.
            if (hovering && Input.GetMouseButtonUp(0) && !marketAndLuggageView.IsHoldingItemView && clickDownValid && (Vector2.Distance(clickDownMousePosition, Input.mousePosition) < 30f))
            {
                OnPointerClick();
            }

            UpdateDeltaPosition();
        }

        public Vector2 deltaPosition;
        Vector2 lastPosition;

        public delegate void OnChangePositionEvent(Vector2 deltaPosition);
        public event OnChangePositionEvent OnChangePosition;

        public void UpdateDeltaPosition()
        {
            // The delta is the previous position minus the current one, so moving right from x 0
            // to x 10 gives -10; the event fires only when the delta is non-zero.
            deltaPosition = lastPosition - (Vector2)transform.localPosition;
            UpdateLastPosition();

            if (deltaPosition != Vector2.zero && OnChangePosition != null)
            {
                OnChangePosition(deltaPosition);
            }
        }

        void UpdateLastPosition()
        {
            lastPosition = transform.localPosition;
        }

        /// <summary>
        /// OnEnter or OnExit follows the new hovering value, and then the state is recomputed
        /// because the hovered variants depend on it.
        /// </summary>
        protected override void SetHovering(bool _hovering)
        {
            base.SetHovering(_hovering);

            if (hovering)
            {
                if (OnEnter != null)
                {
                    OnEnter(this);
                }
            }
            else
            {
                if (OnExit != null)
                {
                    OnExit(this);
                }
            }

            state = GetState();
        }

        /// <summary>
        /// Picking up or letting go of an item cancels any pending click and re-picks the state,
        /// because the hovered variants need an item to be held.
        /// </summary>
        void HandleOnHoldItem(global::GameViews.Item.ItemView itemView)
        {
            clickDownValid = false;
            state = GetState();
        }

        void HandleOnReleaseItem(global::GameViews.Item.ItemView itemView)
        {
            clickDownValid = false;
            state = GetState();
        }

        public void OnPointerClick()
        {
            TweenScrollRectToSuitcase();
        }

        public void TweenScrollRectToSuitcase()
        {
            // Scrolls the content so its x becomes the negative of this suitcase's local x while y
            // stays put; a suitcase at x 400 scrolls the content to -400 over 0.6 seconds.
            float cancelledX = -rectTransform.localPosition.x;
            Vector2 targetPosition = new Vector2(cancelledX, luggageView.positionTween.content.localPosition.y);
            luggageView.positionTween.tween.Tween((Vector2)luggageView.positionTween.content.localPosition, targetPosition, 0.6f, AnimationCurveX.easeOut);
        }

        protected override void CreateItemViews()
        {
            // With no suitcase model there are no item views; otherwise one view is made per
            // content entry.
            if (suitcase == null) return;

            foreach (Game.Luggage.InventoryItem inventoryItem in suitcase.contents)
            {
                CreateItemView(inventoryItem);
            }
        }

        public Item.InventoryItemView CreateItemView(Game.Luggage.InventoryItem inventoryItem)
        {
            Item.InventoryItemView newItemView = InstantiateItemView(inventoryItem);
            InitItemView(newItemView, inventoryItem);
            return newItemView;
        }

        Item.InventoryItemView InstantiateItemView(Game.Luggage.InventoryItem inventoryItem)
        {
            return Instantiate(marketAndLuggageView.assetDatabase.inventoryItemView);
        }

        /// <summary>
        /// Setting suitcaseView subscribes the view to this suitcase's movement. The slot is
        /// parented without keeping its world position and then placed at the item's first-cell
        /// centre from ItemToLocalPosition, after which the base overload finishes setup.
        /// </summary>
        protected Item.ItemView InitItemView(Item.InventoryItemView newItemView, Game.Luggage.InventoryItem inventoryItem)
        {
            newItemView.InventoryItem = inventoryItem;
            newItemView.suitcaseView = this;
            newItemView.scaleFactor = itemContainer.scaledItemScaleFactor;
            Item.ItemSlot newSlot = CreateItemSlot();
            newSlot.transform.SetParent(itemContainer.rectTransform, false);
            newSlot.Slot(newItemView, true);
            newSlot.transform.localPosition = itemContainer.ItemToLocalPosition(newItemView.InventoryItem);
            return InitItemView(newItemView);
        }

        /// <summary>
        /// Ghost outranks empty, which outranks normal. The hovered variant is chosen only when the
        /// pointer is over the suitcase and an item is held, so hovering with empty hands still
        /// shows the idle look.
        /// </summary>
        SuitcaseState GetState()
        {
            if (ghost)
            {
                if (hovering && marketAndLuggageView.IsHoldingItemView)
                {
                    return SuitcaseState.GhostHovered;
                }

                return SuitcaseState.Ghost;
            }
            else if (Empty)
            {
                if (hovering && marketAndLuggageView.IsHoldingItemView) 
                {
                    return SuitcaseState.EmptyHovered;
                }
                
                return SuitcaseState.Empty;
            }

            if (hovering && marketAndLuggageView.IsHoldingItemView)
            {
                return SuitcaseState.NormalHovered;
            }
            
            return SuitcaseState.Normal;
        }

        /// <summary>
        /// A value outside the six listed states leaves the current view untouched.
        /// </summary>
        void SetViewFromState(SuitcaseState suitcaseState)
        {
            switch (suitcaseState)
            {
                case SuitcaseState.Ghost:
                    currentStateView = ghostIdleView;
                    break;
                case SuitcaseState.GhostHovered:
                    currentStateView = ghostHoveredView;
                    break;
                case SuitcaseState.Empty:
                    currentStateView = emptyIdleView;
                    break;
                case SuitcaseState.EmptyHovered:
                    currentStateView = emptyHoveredView;
                    break;
                case SuitcaseState.Normal:
                    currentStateView = purchasedIdleView;
                    break;
                case SuitcaseState.NormalHovered:
                    currentStateView = purchasedHoveredView;
                    break;
            }
        }
    }
}
