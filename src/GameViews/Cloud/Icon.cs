/*
 * A single clickable cloud menu icon. Its data supplies the sprite, display name, tooltip and the
 * dynamic event raised on click. Its own state (availability, fade alpha, and the hover and click
 * tweens) sets the colours of its background, sprite and name. Each frame it advances both tweens
 * and reapplies everything, and setting data, availability or a changed alpha reapplies at once.
 * Awake must find the Icon, Image, Name and Subtitle children before any property is set.
 */
using Utils;
using GameData;
using Game.Player;
using Game;
using Parse;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace GameViews.Cloud
{
    public class Icon : MonoBehaviour
	{
		[Serializable]
		public class IconData
		{
			public string name;
			public string iconDisplayName;
			public Sprite sprite;
			public string clickEventName;
			public string tooltipText;

			/// <summary>
			/// Tooltip text is optional; the other four fields must be non-empty.
			/// </summary>
			public bool GetIsValid()
			{
				return !string.IsNullOrEmpty(name) &&
					!string.IsNullOrEmpty(iconDisplayName) &&
					sprite != null &&
					!string.IsNullOrEmpty (clickEventName);
			}
		}

		public Color bgImageHoverColor = new Color(0.1f,0.1f,0.1f,1f);
		public Color bgImageClickColor = new Color(0.1f,0.1f,0.1f,1f);
		public Color iconHoverColor = new Color(1f, 1f, 1f, 1f);
		public Color textHoverColor = new Color(0.1f,0.1f,0.1f,1f);
		public FloatTween hoverColorIntensityTween;
		public FloatTween clickColorIntensityTween;

		IconData _iconData = null;
		bool _available = true;
		bool _ignoreClicks = false;
		float _fadeAlpha = 0;

		Image _icon;
		Image _bgImage;
		TMPro.TMP_Text _name;
		TMPro.TMP_Text _subtitle;
		TooltipInfo _tooltip;

		/// <summary>
		/// Starts black and moves toward the hover colour, then the click colour, by each tween's
		/// value. An unavailable icon drops to alpha 0.5 before the fade scales it, so unavailable
		/// at fadeAlpha 0.5 gives 0.25.
		/// </summary>
		Color bgImageColor
		{
			get
			{
				var color = Color.black;
				color = Color.Lerp(color, bgImageHoverColor, hoverColorIntensityTween.currentValue);
				color = Color.Lerp(color, bgImageClickColor, clickColorIntensityTween.currentValue);
				if( !_available ) color.a = 0.5f;

				color.a *= fadeAlpha;
				return color;
			}
		}

		Color iconColor
		{
			get
			{
				var color = Color.white;
				color = Color.Lerp(color, iconHoverColor, hoverColorIntensityTween.currentValue);
				if( !_available ) color.a = 0.5f;

				color.a *= fadeAlpha;
				return color;
			}
		}

		Color textColor
		{
			get
			{
				var color = Color.black;
				color = Color.Lerp(color, textHoverColor, hoverColorIntensityTween.currentValue);
				if( !_available ) color.a = 0.5f;

				color.a *= fadeAlpha;
				return color;
			}
		}

		public IconData iconData
		{
			get { return _iconData; }
			// Applies at once, so the sprite and name show as soon as CreateIcon assigns the data.
			set { _iconData = value; Refresh(); }
		}

		public string subtitle
		{
			get { return _subtitle.text; }
			set { _subtitle.text = value; }
		}

		public bool available
		{
			get { return _available; }
			set
			{
				_available = value;
				Refresh();
			}
		}

		public bool ignoreClicks
		{
			get { return _ignoreClicks; }
			set { _ignoreClicks = value; }
		}

		public float fadeAlpha
		{
			get { return _fadeAlpha; }
			set
			{
				// Only a real change triggers a refresh.
				if( value != _fadeAlpha )
				{
					_fadeAlpha = value;
					Refresh();
				}
			}
		}

		#region Event handling
		public void OnHoverIn()
		{
			if( available )
			{
				hoverColorIntensityTween.Tween(1f, 0.1f);
			}
		}

		public void OnHoverOut()
		{
			hoverColorIntensityTween.Tween(0f, 0.1f);
		}

		public void OnDown()
		{
			if( available )
			{
				clickColorIntensityTween.Tween(1f, 0.1f);
			}
		}

		public void OnUp()
		{
			clickColorIntensityTween.Tween(0f, 0.1f);
		}

		public void OnClicked()
		{
			// A click counts only while the icon is available, not being faded out for removal,
			// and at least partly visible.
			if( available && !ignoreClicks && fadeAlpha > 0 && iconData.clickEventName != null) // this null also checks for existence of a clickEvent
			{
				// The click sound plays only when game audio exists; the event is raised either
				// way.
				if (Game.Static.gameAudio != null)
				{
					Game.Static.gameAudio.sfxController.PlayUIClickSFX();
				}

				DynamicEvent.Raise (iconData.clickEventName);
			}
		}
		#endregion


		#region MonoBehaviour methods
		void Awake()
		{
			hoverColorIntensityTween = new FloatTween(0.0f);
			clickColorIntensityTween = new FloatTween(0.0f);

			var icon = gameObject.FindChildWithName("Icon");
			_icon = icon.GetComponent<Image>();

			var image = gameObject.FindChildWithName("Image");
			_bgImage = image.GetComponent<Image>();

			var name = gameObject.FindChildWithName("Name");
			_name = name.GetComponent<TMPro.TMP_Text>();

			var subtitle = gameObject.FindChildWithName("Subtitle");
			_subtitle = subtitle.GetComponent<TMPro.TMP_Text>();
		}
		
		void Update() {
			hoverColorIntensityTween.Loop();
			clickColorIntensityTween.Loop();

			// Refreshes every frame so that the tween progress shows in the colours.
			Refresh();
		}
		#endregion

		void Refresh()
		{
			RefreshBGImage();
			RefreshIcon();
			RefreshName();
			RefreshTooltip();

			// At alpha 0 the object is deactivated and Update stops running, so only a setter that
			// changes the alpha can bring it back.
			gameObject.SetActive(fadeAlpha > 0f);
		}

		private void RefreshBGImage() {
			_bgImage.color = bgImageColor;
		}

		private void RefreshIcon() {
			_icon.sprite = _iconData.sprite;
			_icon.color = iconColor;
		}

		private void RefreshName() {
			_name.text = _iconData.iconDisplayName;
			_name.color = textColor;
		}

		private void RefreshTooltip() {
			// The tooltip component is added on first need and then kept; when the icon is hidden,
			// unavailable or has empty text, the tooltip content is blanked instead.
			if( fadeAlpha > 0 && available && iconData.tooltipText != "" )
			{
				if (_tooltip == null)
				{
					_tooltip = gameObject.AddComponent<TooltipInfo>();
				}
				_tooltip.content = iconData.tooltipText;
			}
			else if (_tooltip != null)
			{
				_tooltip.content = "";
			}
		}
	}
}
