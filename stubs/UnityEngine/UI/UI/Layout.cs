// Stand-in for Unity's auto layout: the ILayout* interfaces, LayoutElement, LayoutGroup,
// HorizontalLayoutGroup / VerticalLayoutGroup (a row or a column, sized from the children's
// min/preferred/flexible sizes as Unity does, without padding), ContentSizeFitter, LayoutUtility and
// LayoutRebuilder. Layout runs for the roots marked dirty, at the end of each frame (each Canvas's
// LateUpdate), on Canvas.ForceUpdateCanvases and on LayoutRebuilder.ForceRebuildLayoutImmediate.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }
	public interface ILayoutIgnorer { bool ignoreLayout { get; } }

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1f;
		[SerializeField] float m_MinHeight = -1f;
		[SerializeField] float m_PreferredWidth = -1f;
		[SerializeField] float m_PreferredHeight = -1f;
		[SerializeField] float m_FlexibleWidth = -1f;
		[SerializeField] float m_FlexibleHeight = -1f;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; SetDirty(); } }
		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; SetDirty(); } }
		public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; SetDirty(); } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; SetDirty(); } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }
		public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; SetDirty(); } }
		public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; SetDirty(); } }
		/// <summary>
		/// Fixed at 1 here; Unity's LayoutElement has a settable priority that defaults to 1.
		/// </summary>
		public virtual int layoutPriority { get { return 1; } }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }

		/// <summary>
		/// Moving the element under another parent marks nothing in this stub; Unity's
		/// LayoutElement also marks the layout dirty when its parent changes.
		/// </summary>
		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnDisable() { SetDirty(); base.OnDisable(); }

		protected void SetDirty()
		{
			if (_gameObject == null) return;
			LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		[NonSerialized] readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
		Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { SetProperty(ref m_ChildAlignment, value); } }

		protected RectTransform rectTransform { get { return transform as RectTransform; } }
		protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

		// Collects the active children that take part in the layout.
		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			RectTransform rt = rectTransform;
			for (int i = 0; i < rt.childCount; i++)
			{
				RectTransform child = rt.GetChild(i) as RectTransform;
				if (child == null || !child.gameObject.activeInHierarchy) continue;
				bool ignore = false;
				foreach (ILayoutIgnorer ignorer in child.GetComponents<ILayoutIgnorer>())
				{
					Behaviour b = ignorer as Behaviour;
					if ((b == null || b.isActiveAndEnabled) && ignorer.ignoreLayout) { ignore = true; break; }
				}
				if (!ignore) m_RectChildren.Add(child);
			}
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth { get { return m_TotalMinSize.x; } }
		public virtual float preferredWidth { get { return m_TotalPreferredSize.x; } }
		public virtual float flexibleWidth { get { return m_TotalFlexibleSize.x; } }
		public virtual float minHeight { get { return m_TotalMinSize.y; } }
		public virtual float preferredHeight { get { return m_TotalPreferredSize.y; } }
		public virtual float flexibleHeight { get { return m_TotalFlexibleSize.y; } }
		public virtual int layoutPriority { get { return 0; } }

		protected float GetTotalMinSize(int axis) { return m_TotalMinSize[axis]; }
		protected float GetTotalPreferredSize(int axis) { return m_TotalPreferredSize[axis]; }
		protected float GetTotalFlexibleSize(int axis) { return m_TotalFlexibleSize[axis]; }

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float surplusSpace = rectTransform.rect.size[axis] - requiredSpaceWithoutPadding;
			return surplusSpace * GetAlignmentOnAxis(axis);
		}

		protected float GetAlignmentOnAxis(int axis)
		{
			return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
		}

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMinSize[axis] = totalMin;
			m_TotalPreferredSize[axis] = totalPreferred;
			m_TotalFlexibleSize[axis] = totalFlexible;
		}

		// Places the child from the left (axis 0) or top (axis 1) edge, keeping its size.
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
		{
			if (rect == null) return;
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, rect.sizeDelta[axis]);
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null) return;
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}

		bool isRootLayoutGroup
		{
			get
			{
				Transform parent = transform.parent;
				return parent == null || !LayoutRebuilder.HasEnabled<ILayoutGroup>(parent);
			}
		}

		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnDisable() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			if (isRootLayoutGroup) SetDirty();
		}

		protected virtual void OnTransformChildrenChanged() { SetDirty(); }

		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
			currentValue = newValue;
			SetDirty();
		}

		/// <summary>
		/// A mark made while a rebuild is running is lost here, because MarkLayoutForRebuild
		/// returns early then; Unity's LayoutGroup instead waits a frame and marks again.
		/// </summary>
		protected void SetDirty()
		{
			if (!IsActive()) return;
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;

		public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
		public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { SetProperty(ref m_ChildForceExpandWidth, value); } }
		public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { SetProperty(ref m_ChildForceExpandHeight, value); } }
		public bool childControlWidth { get { return m_ChildControlWidth; } set { SetProperty(ref m_ChildControlWidth, value); } }
		public bool childControlHeight { get { return m_ChildControlHeight; } set { SetProperty(ref m_ChildControlHeight, value); } }

		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			float totalMin = 0f, totalPreferred = 0f, totalFlexible = 0f;
			bool alongOtherAxis = isVertical ^ (axis == 1);
			foreach (RectTransform child in rectChildren)
			{
				float min, preferred, flexible;
				GetChildSizes(child, axis, controlSize, forceExpand, out min, out preferred, out flexible);
				if (alongOtherAxis)
				{
					totalMin = Mathf.Max(min, totalMin);
					totalPreferred = Mathf.Max(preferred, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				}
				else
				{
					totalMin += min + spacing;
					totalPreferred += preferred + spacing;
					totalFlexible += flexible;
				}
			}
			if (!alongOtherAxis && rectChildren.Count > 0)
			{
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			totalPreferred = Mathf.Max(totalMin, totalPreferred);
			SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			float alignmentOnAxis = GetAlignmentOnAxis(axis);
			bool alongOtherAxis = isVertical ^ (axis == 1);
			if (alongOtherAxis)
			{
				foreach (RectTransform child in rectChildren)
				{
					float min, preferred, flexible;
					GetChildSizes(child, axis, controlSize, forceExpand, out min, out preferred, out flexible);
					float requiredSpace = Mathf.Clamp(size, min, flexible > 0f ? size : preferred);
					float startOffset = GetStartOffset(axis, requiredSpace);
					if (controlSize) SetChildAlongAxis(child, axis, startOffset, requiredSpace);
					else SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis);
				}
				return;
			}

			float pos = 0f;
			float itemFlexibleMultiplier = 0f;
			float surplusSpace = size - GetTotalPreferredSize(axis);
			if (surplusSpace > 0f)
			{
				if (GetTotalFlexibleSize(axis) == 0f) pos = GetStartOffset(axis, GetTotalPreferredSize(axis));
				else if (GetTotalFlexibleSize(axis) > 0f) itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
			}
			float minMaxLerp = 0f;
			if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
				minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
			foreach (RectTransform child in rectChildren)
			{
				float min, preferred, flexible;
				GetChildSizes(child, axis, controlSize, forceExpand, out min, out preferred, out flexible);
				float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
				if (controlSize) SetChildAlongAxis(child, axis, pos, childSize);
				else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis);
				pos += childSize + spacing;
			}
		}

		static void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
		{
			if (!controlSize)
			{
				min = child.sizeDelta[axis];
				preferred = min;
				flexible = 0f;
			}
			else
			{
				min = LayoutUtility.GetMinSize(child, axis);
				preferred = LayoutUtility.GetPreferredSize(child, axis);
				flexible = LayoutUtility.GetFlexibleSize(child, axis);
			}
			if (forceExpand) flexible = Mathf.Max(flexible, 1f);
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, false);
		}
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}

	// Sizes its own rect to its layout min or preferred size.
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

		[SerializeField] FitMode m_HorizontalFit;
		[SerializeField] FitMode m_VerticalFit;

		/// <summary>
		/// Only the vertical fit can be set from code here; Unity's ContentSizeFitter also has a
		/// horizontalFit property.
		/// </summary>
		public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; SetDirty(); } }

		public virtual void SetLayoutHorizontal() { Fit(0); }
		public virtual void SetLayoutVertical() { Fit(1); }

		void Fit(int axis)
		{
			FitMode fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
			if (fit == FitMode.Unconstrained) return;
			RectTransform rt = transform as RectTransform;
			float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
			rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
		}

		/// <summary>
		/// There is no OnDisable here, so disabling the fitter marks nothing; Unity's
		/// ContentSizeFitter marks its layout for a rebuild when it is disabled.
		/// </summary>
		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnRectTransformDimensionsChange() { SetDirty(); }

		protected void SetDirty()
		{
			if (!IsActive()) return;
			LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}
	}

	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
		public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
		public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }

		public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0f); }
		public static float GetPreferredWidth(RectTransform rect)
		{
			return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
		}
		public static float GetFlexibleWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleWidth, 0f); }

		public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0f); }
		public static float GetPreferredHeight(RectTransform rect)
		{
			return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
		}
		public static float GetFlexibleHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleHeight, 0f); }

		// The value from the enabled ILayoutElements of the highest priority (the largest among equals);
		// negative values mean "not set".
		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
		{
			if (rect == null) return 0f;
			float result = defaultValue;
			int maxPriority = int.MinValue;
			foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
			{
				Behaviour b = element as Behaviour;
				if (b != null && !b.isActiveAndEnabled) continue;
				int priority = element.layoutPriority;
				if (priority < maxPriority) continue;
				float value = property(element);
				if (value < 0f) continue;
				if (priority > maxPriority) { result = value; maxPriority = priority; }
				else if (value > result) result = value;
			}
			return result;
		}
	}

	public class LayoutRebuilder
	{
		static readonly List<RectTransform> s_pending = new List<RectTransform>();
		static bool s_rebuilding;

		internal static bool HasEnabled<T>(Transform t)
		{
			if (t == null) return false;
			foreach (T c in t.GetComponents<T>())
			{
				Behaviour b = c as Behaviour;
				if (b == null || b.isActiveAndEnabled) return true;
			}
			return false;
		}

		// Marks the topmost layout root above the rect for a rebuild at the end of the frame.
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			// A mark made during a rebuild is dropped without a message; Unity refuses it as well,
			// but logs an error.
			if (rect == null || s_rebuilding) return;
			RectTransform root = rect;
			while (true)
			{
				RectTransform parent = root.parent as RectTransform;
				if (parent == null || !HasEnabled<ILayoutGroup>(parent)) break;
				root = parent;
			}
			if (root == rect && !HasEnabled<ILayoutController>(root)) return;
			if (!s_pending.Contains(root)) s_pending.Add(root);
		}

		// Runs the rebuilds marked so far, parents first.
		internal static void RebuildPending()
		{
			if (s_rebuilding || s_pending.Count == 0) return;
			var roots = s_pending.ToArray();
			s_pending.Clear();
			Array.Sort(roots, (a, b) => Depth(a).CompareTo(Depth(b)));
			s_rebuilding = true;
			try
			{
				foreach (RectTransform root in roots)
				{
					if (root == null || !root.gameObject.activeInHierarchy) continue;
					try { Rebuild(root); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
			finally { s_rebuilding = false; }
		}

		static int Depth(Transform t)
		{
			int depth = 0;
			for (; t != null; t = t.parent) depth++;
			return depth;
		}

		static void Rebuild(RectTransform root)
		{
			PerformLayoutCalculation(root, e => e.CalculateLayoutInputHorizontal());
			PerformLayoutControl(root, c => c.SetLayoutHorizontal());
			PerformLayoutCalculation(root, e => e.CalculateLayoutInputVertical());
			PerformLayoutControl(root, c => c.SetLayoutVertical());
		}

		static List<T> Enabled<T>(RectTransform rect)
		{
			var list = new List<T>();
			foreach (T c in rect.GetComponents<T>())
			{
				Behaviour b = c as Behaviour;
				if (b == null || b.isActiveAndEnabled) list.Add(c);
			}
			return list;
		}

		// Controllers top down: self controllers first, then groups, then the children.
		static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
		{
			if (rect == null) return;
			var controllers = Enabled<ILayoutController>(rect);
			if (controllers.Count == 0) return;
			foreach (ILayoutController c in controllers) if (c is ILayoutSelfController) action(c);
			foreach (ILayoutController c in controllers) if (!(c is ILayoutSelfController)) action(c);
			for (int i = 0; i < rect.childCount; i++) PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
		}

		// Layout inputs bottom up: children before their parent.
		static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
		{
			if (rect == null) return;
			var elements = Enabled<ILayoutElement>(rect);
			if (elements.Count == 0 && rect.GetComponent<ILayoutGroup>() == null) return;
			for (int i = 0; i < rect.childCount; i++) PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
			foreach (ILayoutElement e in elements) action(e);
		}
	}
}
