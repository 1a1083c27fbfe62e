/*
 * Turns pointer presses and releases on a selectable UI element into OnHold and OnRelease events,
 * each passing the pressed ButtonBase to its listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameViews
{
	public class ButtonBase : Selectable
	{
		public delegate void OnHoldEvent(ButtonBase button);
		public delegate void OnReleaseEvent(ButtonBase button);

		public event OnHoldEvent OnHold;
		public event OnReleaseEvent OnRelease;

		protected RectTransform rectTransform;
		public Button button;

		protected override void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			base.Awake();
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			// The null check skips raising the event when nobody has subscribed.
			if (OnHold != null)
				OnHold(this);
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			if (OnRelease != null)
				OnRelease(this);
		}
	}
}
