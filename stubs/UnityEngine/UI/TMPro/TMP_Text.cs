// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TextAlignmentOptions: the text and its
// style are kept (nothing is drawn); preferred sizes come from a plain monospace estimate (a
// character is fontSize * 0.5 wide, a line fontSize * 1.2 high, wrapping at the rect's width).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257,
		Left = 513,
		Center = 514
	}

	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (value == null) value = "";
				if (m_text == value) return;
				m_text = value;
				SetLayoutDirty();
			}
		}

		public float fontSize { get { return m_fontSize; } set { if (m_fontSize == value) return; m_fontSize = value; SetLayoutDirty(); } }
		public virtual TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth { get { return TextEstimate.Width(m_text, m_fontSize); } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight
		{
			get
			{
				float wrap = rectTransform != null ? rectTransform.rect.width : 0f;
				return TextEstimate.Height(m_text, m_fontSize, wrap);
			}
		}
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
