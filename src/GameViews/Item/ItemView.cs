/*
 * Base view for a draggable item on the market and luggage screen. Shared mouse-hold events pick
 * the item up while it is hovered and drop it when the mouse is released. While held, the item
 * sits in the shared held-item container, and subclasses decide where it lands through overrides
 * and OnRelease. Each frame Update drives the drag target, the hover colour tween and the delay
 * before the description popup appears. The description and sale label are sibling objects created
 * in Start and removed in OnDestroy.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Game.Luggage;
using TMPro;
using GameResources.Items;
using Game.UserInput;
using GameData;
using GameViews.Market;
using Constants = Game.UserInput.Constants;

namespace GameViews.Item {
	public abstract class ItemView : MarketLuggageViewRectTransformUIBase {
		public delegate void OnHoldEvent (ItemView itemView);
		public delegate void OnReleaseEvent (ItemView itemView);
        
		IItem _item;
		public IItem item {
			get { return _item; }
			// Setting the item refreshes the icon and name at once, so the value must not be null.
			protected set {
				_item = value;
				image.sprite = _item.icon;
				nameText.text = _item.displayName;
			}
		}

		public MarketAndLuggageView marketAndLuggageView { get; set; }

		/// <summary>
		/// Multiplies the sprite's pixel size. For example, a 64x32 sprite at 1.5 gets a preferred
		/// size of 96x48.
		/// </summary>
		[SerializeField] float _scaleFactor = 1;

		public float scaleFactor {
			get { return _scaleFactor; }
			set {
				_scaleFactor = value;
				RefreshImageSize ();
			}
		}

		static IGameData gameData => GameData.Static.gameData;

		/// <summary>
		/// Seconds the mouse must rest on the item before its description may show.
		/// </summary>
		public float hoverDelayTime = 0.25f;

		public Image background;
		public Image image;
		public TMP_Text nameText;

		Draggable dragger;
		protected bool isHeld;

		protected ItemDescriptionView itemDescription;
		protected ItemSaleLabelView itemSaleLabel;

		protected Vector3 savedPosition;

		public ItemSlot slot;
		/// <summary>
		/// Records the slot the item came from when it was picked up. RestoreToSavedSlot returns
		/// the item there, and MarketItemView destroys this slot after a purchase.
		/// </summary>
		protected ItemSlot savedSlot;

		public ColorTween backgroundColorTween;
		public Color idleColor;
		public Color hoveredColor;

		Timer hoverDelayTimer;

		/// <summary>
		/// The handler references are kept so OnDestroy can unregister the same delegates; without
		/// that, DynamicEvent would keep calling into a destroyed view.
		/// </summary>
		EventHandler<DynamicEvent.Args> _mouseDownHandler;
		EventHandler<DynamicEvent.Args> _mouseUpHandler;

		public event OnHoldEvent OnHold;
		public event OnReleaseEvent OnRelease;

		protected abstract ItemDescriptionView InstantiateItemDescription ();
		protected abstract ItemSaleLabelView InstantiateItemSaleLabel ();

		protected override void Awake () {
			dragger = GetComponent<Draggable> ();
			RefreshImageSize ();
			// Every item view hears the same mouse-hold events. Only a hovered item that is not
			// already held picks itself up, and only a held item releases.
			_mouseDownHandler = DynamicEvent.AddListener (
				Constants.kEvent_UserHeldMouse_Begin,
				(object src, DynamicEvent.Args args) => {
					if (hovering && !isHeld) Hold ();
				}
			);
			_mouseUpHandler = DynamicEvent.AddListener (
				Constants.kEvent_UserHeldMouse_End,
				(object src, DynamicEvent.Args args) => {
					if (isHeld) Release ();
				}
			);
			base.Awake ();
		}

		protected virtual void Start () {
			CreateItemDescription ();
			CreateItemSaleLabel ();
			backgroundColorTween = new ColorTween (idleColor);
			hoverDelayTimer = new Timer ();
		}

		protected override void Update () {

			// Pointing at the scroll arrows cancels the hover and fades the background back to
			// idle on every frame.
			if (marketAndLuggageView.hoveringOverArrows) {
				SetHovering (false);
				backgroundColorTween.Tween (background.color, idleColor, 0.15f);
			}

			// While held, subclasses resize and place the item and the dragger chases the holding
			// target. Otherwise the dragger chases the slot.
			if (isHeld) {
				UpdateImageSize ();
				UpdateHeldPosition ();
				dragger.SetDragTargetPosition (GetTargetDragPositionHolding ());
			} else {
				dragger.SetDragTargetPosition (GetTargetDragPosition ());
			}

			// Average mouse movement above 5 restarts the hover delay, so the description waits
			// until the pointer settles, by default 0.25 s after it slows.
			if (hovering && marketAndLuggageView.averageMouseMovement > 5) {
				hoverDelayTimer.Reset ();
				hoverDelayTimer.Start ();
			}
			// itemDescription is created in Start, so Update assumes Start has already run.
			itemDescription.Showing = (
					hovering &&
					!marketAndLuggageView.popupDelayActive &&
					hoverDelayTimer.timerState == Timer.State.Stopped &&
					!marketAndLuggageView.IsHoldingItemView &&
					!(marketAndLuggageView.lastHeldStillHoveringItem == item)
				);

	        background.color = backgroundColorTween.Loop();

			hoverDelayTimer.Loop ();

			dragger.UpdateDrag ();

			base.Update ();
		}

		protected override void SetHovering(bool _hovering) {

	        // Hover is refused over the arrows and, while another item is held, for every item
	        // other than the held one.
	        if (_hovering && marketAndLuggageView.hoveringOverArrows) {
		        _hovering = false;
	        }

	        // The item, then its sale label, then its description are moved to the end of the
	        // sibling list, so the description draws on top of both.
	        if (_hovering) {
		        if (!marketAndLuggageView.IsHoldingItemView || marketAndLuggageView.heldItemView == this) {
			        backgroundColorTween.Tween (background.color, hoveredColor, 0.15f);
			        transform.SetAsLastSibling ();
			        itemSaleLabel.transform.SetAsLastSibling ();
			        itemDescription.transform.SetAsLastSibling ();
		        }
	        }

			_hovering = _hovering && (!marketAndLuggageView.IsHoldingItemView || marketAndLuggageView.heldItemView == this);

			// Each new hover re-arms the one-shot timer, and Update shows the description only
			// after the timer has stopped.
			if (_hovering) {
				hoverDelayTimer.Set (hoverDelayTime, Timer.TimerMode.OneShot);
				hoverDelayTimer.Start ();
			} else {
				if (!isHeld) backgroundColorTween.Tween (background.color, idleColor, 0.15f);

				// Leaving the item clears the marker for the last held item still under the
				// cursor, so Update can show its description on the next hover.
				if (marketAndLuggageView.lastHeldStillHoveringItem == item) {
					marketAndLuggageView.lastHeldStillHoveringItem = null;
				}
			}

	        base.SetHovering(_hovering);
		}

		protected virtual void OnDestroy () {
			DestroyItemDescription ();
			DestroyItemSaleLabel ();
			DynamicEvent.RemoveListener (Constants.kEvent_UserHeldMouse_Begin, _mouseDownHandler);
			DynamicEvent.RemoveListener (Constants.kEvent_UserHeldMouse_End, _mouseUpHandler);
		}

		/// <summary>
		/// Saves where the item came from, moves it from its slot into the held-item container, and
		/// then notifies OnHold listeners.
		/// </summary>
		protected virtual void Hold () {
			isHeld = true;
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayPickUpItem ();
			}
			savedPosition = rectTransform.position;
			// This is captured before Empty, because Empty clears slot through ExitSlot.
			savedSlot = slot;
			slot.Empty ();
			marketAndLuggageView.heldItemContainer.Slot (this);
			if (OnHold != null) OnHold (this);
		}

		/// <summary>
		/// Undoes the scale and name fade that held subclasses apply, then raises OnRelease;
		/// passing allowChange as false skips the drop sound.
		/// </summary>
		public virtual void Release (bool allowChange = true) {
			isHeld = false;
			if (allowChange && Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayDropItem ();
			}
			transform.localScale = Vector3.one;
			nameText.color = new Color (nameText.color.r, nameText.color.g, nameText.color.b, 1);

			if (OnRelease != null) OnRelease (this);
		}

		protected virtual void UpdateHeldPosition () {
		}

		/// <summary>
		/// By default the drag target is the slot position both when idle and when held; subclasses
		/// override these.
		/// </summary>
		protected virtual Vector3 GetTargetDragPosition () {
			return slot.transform.position;
		}

		protected virtual Vector3 GetTargetDragPositionHolding () {
			return slot.transform.position;
		}

		public void EnterSlot (ItemSlot newSlot, bool snapToPosition = false) {
			slot = newSlot;
			if (snapToPosition) transform.position = slot.transform.position;
			// Resizing waits for the coroutine so the slot is sized after layout; snapToPosition
			// places the item immediately instead of letting it drag toward the slot.
			StartCoroutine (WaitFrameAndResize ());
		}

		public void ExitSlot () {
			slot = null;
		}

		/// <summary>
		/// This runs while the item is held, so slot is the held-item container; emptying it frees
		/// that container before the item re-enters savedSlot.
		/// </summary>
		protected virtual void RestoreToSavedSlot () {
			slot.Empty ();
			savedSlot.Slot (this);
		}

		protected virtual ItemDescriptionView CreateItemDescription () {
			// Returns the existing description if there is one, so repeated calls create only one.
			if (itemDescription != null) return itemDescription;
			itemDescription = InstantiateItemDescription ();
			InitItemDescription (itemDescription);
			return itemDescription;
		}

		void InitItemDescription (ItemDescriptionView newItemDescriptionView) {
			itemDescription.SetItemView (this);
			// Parenting to the item's parent makes the description a sibling, which SetHovering
			// can raise above the item.
			itemDescription.transform.SetParent (transform.parent, false);
		}

		protected void DestroyItemDescription () {
			if (itemDescription == null) return;
			Destroy (itemDescription.gameObject);
			itemDescription = null;
		}

		protected virtual ItemSaleLabelView CreateItemSaleLabel () {
			if (itemSaleLabel != null) return itemSaleLabel;
			itemSaleLabel = InstantiateItemSaleLabel ();
			InitItemSaleLabel (itemSaleLabel);
			return itemSaleLabel;
		}

		void InitItemSaleLabel (ItemSaleLabelView newItemSaleLabelView) {
			itemSaleLabel.SetItemView (this);
			itemSaleLabel.transform.SetParent (transform.parent, false);
		}

		/// <summary>
		/// Flags the label for destruction and hides it rather than destroying its object here,
		/// then drops the reference.
		/// </summary>
		protected virtual void DestroyItemSaleLabel () {
			if (itemSaleLabel == null) return;
			itemSaleLabel.markedForDestroy = true;
			itemSaleLabel.Showing = false;
			itemSaleLabel = null;
		}

		/// <summary>
		/// Callers must make sure a suitcase view is hovered, because both this method and
		/// GetSuitcasePosition read it.
		/// </summary>
		protected bool CanFitInHoveredSuitcaseAsInventoryItem () {
			SuitcasePosition suitcasePosition = GetSuitcasePosition ();
			Suitcase suitcase = marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase;
			return CanFitInSuitcaseAsInventoryItem (suitcase, suitcasePosition);
		}

		protected bool CanFitInSuitcaseAsInventoryItem (Suitcase suitcase, SuitcasePosition suitcasePosition) {
			// The position is checked first, so an invalid position never reaches CanFitItem.
			return suitcasePosition.IsValid() && suitcase != null && suitcase.CanFitItem (item, suitcasePosition);
		}

		protected SuitcasePosition GetSuitcasePosition () {
			// Shifts the item's centre left by half its extra blocks so the grid lookup lands on
			// its first block. A block width of 50 and size 3 give an offset of 50; size 1 gives
			// no offset.
			Vector2 parentOffset = new Vector2 (marketAndLuggageView.luggageView.hoveredSuitcaseView.itemContainer.itemBlockSize.x * (_item.stats.size - 1) * 0.5f, 0);
			Vector2 dragTargetPosition = (Vector2)transform.position - parentOffset;
			return (SuitcasePosition)marketAndLuggageView.luggageView.hoveredSuitcaseView.itemContainer.TransformWorldPositionToSuitcasePosition (dragTargetPosition);
		}

		protected virtual void UpdateImageSize () {
	    }

		void RefreshImageSize () {
			LayoutElement layoutElement = image.GetComponent<LayoutElement> ();
			// A missing sprite leaves the preferred size unchanged.
			if (image.sprite != null) {
				layoutElement.preferredWidth = image.sprite.rect.width * scaleFactor;
				layoutElement.preferredHeight = image.sprite.rect.height * scaleFactor;
		    }
		}

		IEnumerator WaitFrameAndResize () {
			yield return new WaitForEndOfFrame ();
			// Skips the resize if the item left its slot before the frame ended.
			if (slot != null) {
				slot.UpdateSize ();
			}
		}
	}
}
