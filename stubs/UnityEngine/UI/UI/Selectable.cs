// Stand-in for Unity's Selectable, ColorBlock, Button, Toggle and Slider. They take the pointer
// events the EventSystem sends: a click invokes Button.onClick, flips Toggle.isOn; pressing or
// dragging on a Slider sets its value from the pointer's place along its rect (left to right).
// The colour tint of the state (normal, highlighted, pressed, selected, disabled) goes to the target
// graphic's CanvasRenderer, as Unity's ColorTint transition does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color selectedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color32(255, 255, 255, 255),
					highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255),
					selectedColor = new Color32(245, 245, 245, 255),
					disabledColor = new Color32(200, 200, 200, 128),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] bool m_Interactable = true;

		[NonSerialized] bool isPointerInside;
		[NonSerialized] bool isPointerDown;
		[NonSerialized] bool hasSelection;

		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
				OnSetProperty();
			}
		}

		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// The stub fades to the state's tint over fadeDuration here, whereas Unity's OnEnable
			// sets it at once.
			OnSetProperty();
		}

		protected override void OnDisable()
		{
			// The stub only clears the flags. Unity also snaps the tint back to white on disable.
			isPointerInside = isPointerDown = hasSelection = false;
			base.OnDisable();
		}

		// Interactable, and no CanvasGroup above says otherwise.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled) continue;
					if (!group.interactable) return false;
					if (group.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			OnSetProperty();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			isPointerDown = false;
			OnSetProperty();
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; OnSetProperty(); }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; OnSetProperty(); }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; OnSetProperty(); }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; OnSetProperty(); }

		void OnSetProperty()
		{
			if (m_TargetGraphic == null || !isActiveAndEnabled) return;
			Color tint;
			if (!IsInteractable()) tint = m_Colors.disabledColor;
			else if (isPointerDown) tint = m_Colors.pressedColor;
			else if (hasSelection) tint = m_Colors.selectedColor;
			else if (isPointerInside) tint = m_Colors.highlightedColor;
			else tint = m_Colors.normalColor;
			m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, m_Colors.fadeDuration, true, true);
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		/// <summary>
		/// Submitting only invokes onClick. Unity's Button also shows the pressed tint and fades it
		/// back afterwards.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				// The stub has no ToggleGroup or checkmark graphic. Unity's Toggle also updates
				// its group and fades the checkmark when isOn changes.
				onValueChanged.Invoke(m_IsOn);
			}
		}

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value, true); }
		}

		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		float ClampValue(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			return m_WholeNumbers ? Mathf.Round(v) : v;
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue) return;
			m_Value = newValue;
			// No fill or handle rect moves here, unlike Unity's Slider, which updates them
			// whenever the value changes.
			if (sendCallback) m_OnValueChanged.Invoke(newValue);
		}

		bool MayDrag(PointerEventData eventData)
		{
			return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
		}

		// The pointer's place along the slider's rect, left to right, gives the value.
		void UpdateDrag(PointerEventData eventData)
		{
			RectTransform rt = transform as RectTransform;
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out local)) return;
			Rect r = rt.rect;
			if (r.width <= 0f) return;
			normalizedValue = Mathf.Clamp01((local.x - r.xMin) / r.width);
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (!MayDrag(eventData)) return;
			base.OnPointerDown(eventData);
			UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!MayDrag(eventData)) return;
			UpdateDrag(eventData);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			eventData.useDragThreshold = false;
		}
	}
}
