// Stand-in for Unity's ScrollRect: the content moves inside the viewport by dragging and by the
// scroll wheel; normalized positions as Unity computes them from the content and viewport bounds.
// Content pushed past an end comes back into the bounds at the end of the frame when not dragged
// (no elastic animation, no inertia).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] float m_ScrollSensitivity = 1f;

		[NonSerialized] bool m_Dragging;
		[NonSerialized] Vector2 m_PointerStartLocalCursor;
		[NonSerialized] Vector2 m_ContentStartPosition;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		// ---- bounds (in the viewport's space) ----

		Bounds ViewBounds()
		{
			Rect r = viewRect.rect;
			return new Bounds(r.center, r.size);
		}

		// The content's bounds, grown to the viewport's size around the content's pivot as Unity does.
		Bounds ContentBounds(Bounds view)
		{
			if (m_Content == null) return new Bounds();
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			RectTransform vr = viewRect;
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (Vector3 c in corners)
			{
				Vector3 p = vr.InverseTransformPoint(c);
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
			Bounds bounds = new Bounds(min, Vector3.zero);
			bounds.Encapsulate(max);

			Vector3 size = bounds.size, center = bounds.center;
			Vector2 pivot = m_Content.pivot;
			Vector3 excess = view.size - size;
			if (excess.x > 0f) { center.x -= excess.x * (pivot.x - 0.5f); size.x = view.size.x; }
			if (excess.y > 0f) { center.y -= excess.y * (pivot.y - 0.5f); size.y = view.size.y; }
			bounds.size = size;
			bounds.center = center;
			return bounds;
		}

		// ---- normalized positions ----

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		public float horizontalNormalizedPosition
		{
			get { return GetNormalizedPosition(0); }
			set { SetNormalizedPosition(value, 0); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		float GetNormalizedPosition(int axis)
		{
			Bounds view = ViewBounds();
			Bounds contentBounds = ContentBounds(view);
			float contentSize = contentBounds.size[axis], viewSize = view.size[axis];
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
				return view.min[axis] > contentBounds.min[axis] ? 1f : 0f;
			return (view.min[axis] - contentBounds.min[axis]) / (contentSize - viewSize);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			// Unity first forces a layout rebuild and recomputes its bounds here; this stub reads
			// the rects as they stand.
			if (m_Content == null) return;
			Bounds view = ViewBounds();
			Bounds contentBounds = ContentBounds(view);
			float hiddenLength = contentBounds.size[axis] - view.size[axis];
			float contentBoundsMinPosition = view.min[axis] - value * hiddenLength;
			Vector2 anchored = m_Content.anchoredPosition;
			float newAnchored = anchored[axis] + contentBoundsMinPosition - contentBounds.min[axis];
			if (Mathf.Abs(anchored[axis] - newAnchored) > 0.01f)
			{
				anchored[axis] = newAnchored;
				m_Content.anchoredPosition = anchored;
			}
		}

		// How far the content must move to be back inside the viewport along the scrolled axes.
		Vector2 CalculateOffset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			Bounds view = ViewBounds();
			Bounds contentBounds = ContentBounds(view);
			Vector2 min = contentBounds.min, max = contentBounds.max;
			for (int axis = 0; axis < 2; axis++)
			{
				if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
				min[axis] += delta[axis];
				max[axis] += delta[axis];
				if (min[axis] > view.min[axis]) offset[axis] = view.min[axis] - min[axis];
				else if (max[axis] < view.max[axis]) offset[axis] = view.max[axis] - max[axis];
			}
			return offset;
		}

		void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
			if (position != m_Content.anchoredPosition) m_Content.anchoredPosition = position;
		}

		// ---- pointer ----

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			m_PointerStartLocalCursor = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out m_PointerStartLocalCursor);
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Dragging = false;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			Vector2 localCursor;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out localCursor)) return;
			Vector2 position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
			// The stub always clamps a drag or scroll at once, as Unity does only with the Clamped
			// movement type. Unity's default Elastic type lets the content pass an end with
			// rubber-band resistance.
			position += CalculateOffset(position - m_Content.anchoredPosition);
			SetContentAnchoredPosition(position);
		}

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive() || m_Content == null) return;
			Vector2 delta = data.scrollDelta;
			delta.y *= -1f;
			if (m_Vertical && !m_Horizontal)
			{
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
				delta.x = 0f;
			}
			if (m_Horizontal && !m_Vertical)
			{
				if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
				delta.y = 0f;
			}
			Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
			position += CalculateOffset(position - m_Content.anchoredPosition);
			SetContentAnchoredPosition(position);
		}

		protected virtual void LateUpdate()
		{
			if (m_Content == null || m_Dragging) return;
			Vector2 offset = CalculateOffset(Vector2.zero);
			// The stub raises no onValueChanged. Unity's ScrollRect invokes it with
			// normalizedPosition from LateUpdate whenever the content or bounds have moved.
			if (offset != Vector2.zero) SetContentAnchoredPosition(m_Content.anchoredPosition + offset);
		}

		protected override void OnDisable()
		{
			m_Dragging = false;
			base.OnDisable();
		}
	}
}
