/*
 * Drives the look and click handling of one conversation option button, with subclasses for topic
 * links and items. Three tweens hold its shared state: a fade-in value, the background colour and
 * the content colour. Hover, press and enable calls retarget those tweens, and each frame Update
 * steps them and pushes their current values onto the images and text through ApplyContentColor,
 * which the subclasses extend before calling the base. Clicks raise OnClick only while the button
 * is enabled.
 */
using Game.Conversation;
using GameResources.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Converse
{
	public abstract class ConversationOptionButton : MonoBehaviour
	{
		protected bool isEnabled = true;

		public ConverseOptionsView optionsView;

		public Image outline;
		public Image background;
		public CanvasGroup content;
		public Color backgroundNormalColor = Color.black;
		public Color backgroundHighlightedColor = Color.black;
		public Color backgroundPressedColor = Color.black;
		public Color backgroundDisabledColor = Color.black;
        
		protected FloatTween fadeInTween;
		protected ColorTween backgroundColorTween;
		protected ColorTween contentColorTween;
		
		public string infoText;
		
		// Events

		public delegate void OnClickEvent(ConversationOptionButton option);
		public event OnClickEvent OnClick;

		private void Awake()
		{
			// The tweens must exist before FadeIn uses them, and the one direct Update call
			// applies the starting fade of 0 at once, so the button starts hidden.
			fadeInTween = new FloatTween(0f);
			backgroundColorTween = new ColorTween(backgroundNormalColor);
			contentColorTween = new ColorTween(Color.white);
			
			FadeIn();
			Update();
		}

		public void Click()
		{
			if (!isEnabled) return;
			
			// Passes the button itself, so a handler can read its link or item.
			if(OnClick != null) OnClick(this);
		}

		public void FadeIn()
		{
			fadeInTween.Tween(1f, 0.25f);
		}

		public void HoverIn()
		{
			if (!isEnabled) return;
			
			backgroundColorTween.Tween(backgroundColorTween.currentValue, backgroundHighlightedColor, 0.1f);
			
			optionsView.SetInfoText(infoText);
		}
		
		public void HoverOut()
		{
			// Not gated by isEnabled, so leaving a disabled button returns it to the disabled
			// colour and clears the info text.
			backgroundColorTween.Tween(backgroundColorTween.currentValue,
				isEnabled ? backgroundNormalColor : backgroundDisabledColor, 0.1f);
			
			optionsView.SetInfoText("");
		}
		
		public void Pressed()
		{
			if (!isEnabled) return;
			
			backgroundColorTween.Tween(backgroundColorTween.currentValue, backgroundPressedColor, 0.1f);
		}
		
		public void Released()
		{
			backgroundColorTween.Tween(backgroundColorTween.currentValue,
				isEnabled ? backgroundNormalColor : backgroundDisabledColor, 0.1f);
		}

		public void SetEnabled(bool _enabled)
		{
			isEnabled = _enabled;
			
			backgroundColorTween.Tween(backgroundColorTween.currentValue,
				isEnabled ? backgroundNormalColor : backgroundDisabledColor, 0.1f);
			
			// Only alpha changes, to 1 when enabled or 0.3 when disabled, keeping the current RGB:
			// white becomes (1, 1, 1, 0.3).
			contentColorTween.Tween(contentColorTween.currentValue,
				ColorX.SetAlpha(contentColorTween.currentValue, isEnabled ? 1f : 0.3f), 0.1f);
		}
		
		protected virtual void ApplyContentColor()
		{
			background.color = backgroundColorTween.currentValue;
			// Multiplying by the fade value scales all four channels, so halfway through the fade
			// a white outline is (0.5, 0.5, 0.5, 0.5).
			outline.color = contentColorTween.currentValue * fadeInTween.currentValue;
			content.alpha = fadeInTween.currentValue;
		}
		
		private void Update()
		{
			fadeInTween.Loop();
			backgroundColorTween.Loop();
			contentColorTween.Loop();
			
			ApplyContentColor();
		}
	}

	public class LinkConversationOptionButton : ConversationOptionButton
	{
		private ConverseLink _link;

		public TMP_Text textTop;
		public Image dividerLine;
		public TMP_Text textBottom;
		
		public ConverseLink link
		{
			get => _link;
			set
			{
				// The new content tween drops any alpha set earlier by SetEnabled, so assign the
				// link before disabling; optionsView must already be set for the info text.
				_link = value;
				
				textTop.text = _link.sourceConversationTopic.displayName;
				textBottom.text = _link.targetConversationTopic.displayName;
				
				// If the link has been discovered, display in white and the journey, otherwise highlight yellow.
				contentColorTween = new ColorTween(_link.knownJourney ? Color.white : ColorX.HexToColor("ffeb7d"));
				infoText = _link.knownJourney ? 
					$"Change the subject to {link.targetConversationTopic.displayName}" 
					: $"Query {optionsView.conversationView.characterName} about {"this route..."}";
			}
		}

		protected override void ApplyContentColor()
		{
			// Text and divider take the content colour as is; the base call then sets the
			// background, outline and fade.
			textTop.color = contentColorTween.currentValue;
			dividerLine.color = contentColorTween.currentValue;
			textBottom.color = contentColorTween.currentValue;
			
			base.ApplyContentColor();
		}
	}
    
	public class ItemConversationOptionButton : ConversationOptionButton
	{
		private IItem _item;

		public TMP_Text text;
		
		public IItem item
		{
			get => _item;
			set
			{
				_item = value;
				
				text.text = _item.displayName;
				
				// Also discards any earlier SetEnabled alpha change, so set the item first.
				contentColorTween = new ColorTween(Color.white);
				infoText = "Use the " + item.displayName;
			}
		}
		
		protected override void ApplyContentColor()
		{
			text.color = contentColorTween.currentValue;
			
			base.ApplyContentColor();
		}
	}
}
