/*
 * Runs the market-and-luggage screen, which hosts a MarketView and a LuggageView and shows them in
 * one of two modes. ShowMarketAndLuggageViews and ShowLuggageView record the mode and start the
 * show animation. Subview setup and teardown happen in the animator callbacks. The class tracks
 * the item view the player is dragging and starts a short popup delay when it is released. It also
 * keeps a smoothed mouse speed and the mouse position in canvas space for its subviews. Closing is
 * always requested by raising "MarketRequestedClose", whether from the back key, the close button
 * or any globe camera interaction.
 */
#region

using GameData;
using System;
using Opencoding.CommandHandlerSystem;
using TMPro;
using GameResources.Items;
using GameViews.Item;
using UnityEngine;
using Utils;
using GameObject = UnityEngine.GameObject;
using Input = UnityEngine.Input;
using Time = UnityEngine.Time;

#endregion

namespace GameViews.Market
{
    public class MarketAndLuggageView : ShowHideViewUsingAnimatorBase, IMarketAndLuggageView, IShowHideView
    {
        public delegate void OnHoldItemEvent(ItemView itemView);

        public delegate void OnReleaseItemEvent(ItemView itemView);

        public delegate void OnInventoryChangedEvent();

        /// <summary>
        /// Length given to popupDelayTimer on every item release; popupDelayActive reads true while
        /// that timer is playing.
        /// </summary>
        private float popupDelayTime = 0.9f;

        private DynamicEventHelper _eventHelper = new();

        public MarketView marketView;
        public LuggageView luggageView;
        
        public Transform itemContainer;
        
        public ItemSlot heldItemContainer;


        public AssetDatabase assetDatabase;

        public ItemView heldItemView;

        /// <summary>
        /// Set on every release and never cleared here, so it keeps the most recently dropped item.
        /// </summary>
        public IItem lastHeldStillHoveringItem;
        private Vector2 lastMousePosition;

        /// <summary>
        /// Exponentially smoothed distance, in screen pixels, that the mouse moved per frame; see
        /// UpdateAverageMouseMovement.
        /// </summary>
        [SerializeField] private float _averageMouseMovement;
        /// <summary>
        /// Mouse position in the local space of the canvas RectTransform, refreshed each view
        /// update.
        /// </summary>
        [HideInInspector]public Vector2 localWorldMousePosition;

        public ScrollButton leftScrollButton;
        public ScrollButton rightScrollButton;


        public float normalizedMarketSuitcaseDistance =>
            MathX.Normalize(marketView.rectTransform.GetScreenRect().yMin,
                luggageView.rectTransform.GetScreenRect().yMax, localWorldMousePosition.y);

        public bool IsHoldingItemView => heldItemView != null;

        private Camera uiCamera;
        [HideInInspector]public Canvas canvas;


        private Timer popupDelayTimer;
        public event OnHoldItemEvent OnHoldItem;
        public event OnReleaseItemEvent OnReleaseItem;
        public event OnInventoryChangedEvent OnInventoryChanged;

        public float averageMouseMovement
        {
            get => _averageMouseMovement;
            private set => _averageMouseMovement = value;
        }
        
        public MarketAndLuggageViewMode mode { get; set; }

        public bool popupDelayActive => popupDelayTimer.timerState == TimerState.Playing;
        
        public bool hoveringOverArrows => leftScrollButton.hovering || rightScrollButton.hovering;

        private static IGameData gameData => GameData.Static.gameData;

        private static Game.Player.IPlayer player => Game.Static.player;

        public void OnLuggageButtonClicked()
        {
            DynamicEvent.Raise("BottomNavLuggageChosen");
            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }
        }

        public void PressEnterKey()
        {
        }

        public void PressBackKey()
        {
            OnCloseButtonClicked();
        }
        
        /// <summary>
        /// The isShown guard means mode cannot change while the view is already on screen; a call
        /// then does nothing.
        /// </summary>
        public void ShowMarketAndLuggageViews()
        {
            if (!isShown)
            {
                mode = MarketAndLuggageViewMode.MarketAndLuggage;
                Show();
            }
        }

        public void ShowLuggageView()
        {
            if (!isShown)
            {
                mode = MarketAndLuggageViewMode.Luggage;
                Show();
            }
        }

        public void OnCloseButtonClicked()
        {
            DynamicEvent.Raise("MarketRequestedClose");
        }


        /// <summary>
        /// Looks up the canvas and animator by child name and the camera by scene name, so renaming
        /// any of these objects breaks setup. Both subviews are initialised with this view before
        /// any show can reach them.
        /// </summary>
        void Awake()
        {
            var canvasGo = GameObjectExtensions.FindChildWithName(gameObject, "MarketAndLuggageCanvas");
            canvas = canvasGo.GetComponent<Canvas>();
            
            var animatorGo = GameObjectExtensions.FindChildWithName(canvasGo, "MarketAndLuggage");
            showHideAnimator = animatorGo.GetComponent<Animator>();
            uiCamera = GameObject.Find("UI Camera").GetComponent<Camera>();
            popupDelayTimer = new Timer();

            marketView.Init(this);
            luggageView.Init(this);
            
            _eventHelper.AddListener("UserInteractedWithGlobeCamera", (src, data) =>
            {
                OnUserInteractedWithGlobeCamera();
            });
        }
        /// <summary>
        /// Removes the globe camera listener so the lambda cannot call into this destroyed view.
        /// </summary>
        private void OnDestroy()
        {
            _eventHelper.RemoveAllListeners();
        }

        private void OnUserInteractedWithGlobeCamera()
        {
            DynamicEvent.Raise("MarketRequestedClose");
        }

        /// <summary>
        /// The timer and mouse values are refreshed before the base update, so anything that runs
        /// after this in the same frame sees current values.
        /// </summary>
        protected override void OnViewUpdate()
        {
            popupDelayTimer.Loop();
            UpdateAverageMouseMovement();
            SetWorldMousePosition();

            base.OnViewUpdate();
        }

        private void UpdateAverageMouseMovement()
        {
            var distance = Vector2.Distance(Input.mousePosition, lastMousePosition);
            // Mathf.Lerp clamps its factor to 1, so above 0.1 s per frame the value jumps straight
            // to the latest distance. At 60 fps the factor is about 0.167, so from 0 a 12 px move
            // yields 2.
            averageMouseMovement = Mathf.Lerp(averageMouseMovement, distance, Time.deltaTime * 10);
            lastMousePosition = Input.mousePosition;
        }

        private void SetWorldMousePosition()
        {
            Vector2 pos;
            // If the point cannot be mapped, the previous position is kept rather than reset.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform) canvas.transform, Input.mousePosition, uiCamera, out pos))
                localWorldMousePosition = pos;
        }

        protected override void OnFullyShownEnd()
        {
            // A dragged item is dropped without its normal release behaviour (argument false)
            // before the luggage view is hidden.
            if (heldItemView != null)
                heldItemView.Release(false);//Incase it's shown whileg the play is carrying\dragging

            luggageView.Hide();

            base.OnFullyShownEnd();
        }

        protected override void OnFullyHiddenBegin()
        {
            if (heldItemView != null)
                heldItemView.Release(false);//Incase it's shown whileg the play is carrying\dragging

            // Market items and grid rows are destroyed and luggage is cleared at the start of
            // every hide, so each later show rebuilds them.
            marketView.ClearAndHide();
            luggageView.Clear();
            luggageView.Hide();

            // Suitcases emptied during this session are removed from the player here.
            player.RemoveEmptySuitcases();

            showHideAnimator.SetBool("Show Instantly", false);
            
            base.OnFullyHiddenBegin();
        }

        protected override void OnFullyHiddenEnd()
        {
            // Sets "Show Instantly" back to true after it was false for the whole hide. The
            // subviews are then set up according to the mode chosen by the last Show call.
            showHideAnimator.SetBool("Show Instantly", true);

            if (mode == MarketAndLuggageViewMode.MarketAndLuggage)
                marketView.Show();
            else
                marketView.ClearAndHide();

            luggageView.Show();


            
            base.OnFullyHiddenEnd();
        }

        public virtual void HandleOnHoldItem(ItemView itemView)
        {
            // Assigned before the event fires, so handlers already see IsHoldingItemView as true.
            heldItemView = itemView;

            OnHoldItem?.Invoke(itemView);
        }

        public virtual void HandleOnReleaseItem(ItemView itemView)
        {
            // The timer starts and heldItemView is nulled before the event fires, so handlers see
            // popupDelayActive true and IsHoldingItemView false.
            lastHeldStillHoveringItem = itemView.item;
            popupDelayTimer.Set(popupDelayTime, 1);
            popupDelayTimer.Start();
            heldItemView = null;

            OnReleaseItem?.Invoke(itemView);
        }

        public void InventoryChanged()
        {
            OnInventoryChanged?.Invoke();
        }
    }
}
