// Stand-in for Unity's Graphic, MaskableGraphic, Image, Text and TextAnchor: they keep their
// values (nothing is drawn). A Graphic is what the EventSystem's raycast hits; Text and Image report
// preferred sizes to the layout system (text by a plain monospace estimate, see TextEstimate).
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// Only four of Unity's nine anchors are declared here, but their numbers match Unity's, so the
	/// remainder-by-3 and divide-by-3 arithmetic in layout alignment still works for them.
	/// </summary>
	public enum TextAnchor
	{
		UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5
	}

}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer r = GetComponent<CanvasRenderer>();
				return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		/// <summary>
		/// Only the layout is marked here; Unity's Graphic also marks its vertices and material
		/// dirty.
		/// </summary>
		public virtual void SetAllDirty() { SetLayoutDirty(); }
		public virtual void SetLayoutDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }

		// The tint of the CanvasRenderer; applied at once (nothing is drawn to fade).
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			Color c = targetColor;
			if (!useAlpha) c.a = canvasRenderer.GetColor().a;
			canvasRenderer.SetColor(c);
		}

		protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
		protected override void OnDisable() { SetLayoutDirty(); base.OnDisable(); }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Sprite m_Sprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		/// <summary>
		/// The sprite's pixel width is returned as is; Unity's Image divides it by its
		/// pixels-per-unit ratio and uses the border size for sliced or tiled images.
		/// </summary>
		public virtual float preferredWidth { get { Sprite s = m_Sprite; return s != null ? s.rect.width : 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { Sprite s = m_Sprite; return s != null ? s.rect.height : 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] string m_Text = "";
		[SerializeField] int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (value == null) value = "";
				if (m_Text == value) return;
				m_Text = value;
				SetLayoutDirty();
			}
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth { get { return TextEstimate.Width(m_Text, m_FontSize); } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight
		{
			get
			{
				float wrap = rectTransform != null ? rectTransform.rect.width : 0f;
				return TextEstimate.Height(m_Text, m_FontSize, wrap);
			}
		}
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}
}
