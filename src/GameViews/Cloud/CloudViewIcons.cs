/*
 * Manages a row of menu icons. Callers clear the row, add icons made from a prefab and matched by
 * name to configured data, then lay them out centred and evenly spaced. While shown, each view
 * update fades icons in one after another from the last transition start; when hidden, it fades
 * them all out together. Removed icons are destroyed either at once or after their own fade-out. A
 * number key n clicks the icon at position n, counting from 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameData;
using Game.Player;
using Utils;
using GameObject = UnityEngine.GameObject;

namespace GameViews.Cloud
{
	public class CloudViewIcons: ShowHideViewBase
	{
		public Icon.IconData[] iconsData;

		public GameObject iconPrefab;

		[Tooltip("Horizontal spacing between icons, measured in pixels")]
		public float iconXSpacingInPixels = 150f;

		private const float kIconFadeDuration = 0.25f;

		private bool _layoutIsDirty = false;
		/// <summary>
		/// Reset by showing or hiding and by any layout that does not skip the fade; UpdateIcons
		/// measures fades from it.
		/// </summary>
		private float _showTransitionStartTime = -1f;

		private IList<Icon> _icons = new List<Icon>();
		/// <summary>
		/// Icons removed without fading are destroyed on the next update. Faded ones stay in the
		/// second list, ignoring clicks, until their alpha reaches 0.
		/// </summary>
		private IList<Icon> _immediateDestroyIcons = new List<Icon>();
		private IList<Icon> _fadeDestroyingIcons = new List<Icon>();

		public Icon AddIcon(string iconName)
		{
			var icon = CreateIcon(iconName);
			_icons.Add(icon);

			_layoutIsDirty = true;

			return icon;
		}

		public Icon AddIcon(string iconName, string subtitle)
		{
			var icon = AddIcon(iconName);
			icon.subtitle = subtitle;

			return icon;
		}

		public Icon AddIcon(string iconName, Utils.Time timeSkippedByOption)
		{
			int hoursDelay = (int) timeSkippedByOption.hours;

			// Whole hours only: 3 gives "(+3 hours)", 2.5 gives "(+2 hours)", and zero or less
			// gives no subtitle.
			string extraInfoString = hoursDelay > 0 ? string.Format("(+{0} hours)", hoursDelay) : null;

			var icon = AddIcon(iconName);
			icon.subtitle = extraInfoString;

			return icon;
		}

		public void LayoutIcons(bool skipFade)
		{
			if (_layoutIsDirty)
			{
				if (!skipFade)
				{
					// Restarting the clock makes the staggered fade-in begin again from the first
					// icon.
					_showTransitionStartTime = UnityEngine.Time.unscaledTime;
				}

				var iconCount = _icons.Count;

				if (iconCount > 0)
				{
					var numIconGaps = iconCount - 1;
					var totalEffectiveWidth = numIconGaps * iconXSpacingInPixels;

					// Example with 3 icons and 150 spacing: the width is 300 and the edges are
					// -150 and 150, so the icons sit at -150, 0 and 150. A single icon gets
					// normalised position 0 and is centred.
					var leftEdge = -0.5f * totalEffectiveWidth;
					var rightEdge = 0.5f * totalEffectiveWidth;

					for (var i = 0; i < iconCount; ++i)
					{
						var icon = _icons[i];

						float normalisedPosition = (iconCount > 1 ? (float)i / (float)numIconGaps : 0);

						var xPos = normalisedPosition.ConvertBetweenRanges(0, 1, leftEdge, rightEdge);

						icon.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos, 0);
					}
				}
			}

			// Cleared even when nothing needed laying out.
			_layoutIsDirty = false;
		}

		public void ClearIcons(bool skipFade)
		{
			// With skipFade, icons are destroyed on the next update; otherwise they stop taking
			// clicks and fade out from their current alpha.
			if( skipFade )
			{
				foreach (var icon in _icons)
				{
					_immediateDestroyIcons.Add(icon);
				}
			}
			else
			{
				foreach (var icon in _icons)
				{
					icon.ignoreClicks = true;
					_fadeDestroyingIcons.Add(icon);
				}
			}
			_icons.Clear();
			_layoutIsDirty = true;
		}

		public override float GetShownAlpha()
		{
			float alpha = 0;

			foreach (var i in _icons)
			{
				alpha = Mathf.Max(alpha, i.fadeAlpha);
			}

			return alpha;
		}

		#region ShowHideViewBase implementation
		override protected void OnShownValueChanged()
		{
			_showTransitionStartTime = UnityEngine.Time.unscaledTime;
			UpdateIcons();
		}
		#endregion

		Icon CreateIcon(string iconName)
		{
			GameObject newIconGameObject = Instantiate(iconPrefab);
			newIconGameObject.transform.SetParentKeepingLocalTransform(gameObject.transform);

			var iconComponent = newIconGameObject.GetComponent<Icon>();
			var data = GetIconDataForName(iconName);

			newIconGameObject.name = iconName;
			iconComponent.iconData = data;

			return iconComponent;
		}

		Icon.IconData GetIconDataForName(string iconName)
		{
			// Gives null for an unknown name and throws if two entries share the name.
			return iconsData.SingleOrDefault(x => x.name == iconName);
		}

		#region MonoBehaviour methods
		private void Awake()
		{
		}

		override protected void OnViewUpdate()
		{
			UpdateIcons();
			LayoutIcons( false );

			UpdateNumberKeys();

			base.OnViewUpdate();
		}
		#endregion

		void UpdateIcons()
		{
			float elapsedTime = UnityEngine.Time.unscaledTime - _showTransitionStartTime;

			if (isShown)
			{
				var count = _icons.Count;

				for (int i = 0; i < count; ++i)
				{
					// Icon i fades in over its own quarter-second slot; for example, icon 0 fades
					// from 0 to 0.25s and icon 2 from 0.5 to 0.75s after the transition start.
					float minOnTime = i * kIconFadeDuration;
					float maxOnTime = (i + 1) * kIconFadeDuration;

					float normalisedAlpha = elapsedTime.ConvertBetweenRanges(minOnTime, maxOnTime, 0f, 1f);
					normalisedAlpha = Mathf.Clamp01(normalisedAlpha);

					_icons[i].fadeAlpha = normalisedAlpha;
				}
			}
			else
			{
				// Hiding fades every icon together over one slot, from 1 down to 0.
				float normalisedAlpha = elapsedTime.ConvertBetweenRanges(0, kIconFadeDuration, 1f, 0f);
				normalisedAlpha = Mathf.Clamp01(normalisedAlpha);

				foreach (var i in _icons)
				{
					i.fadeAlpha = normalisedAlpha;
				}
			}

			foreach( var i in _immediateDestroyIcons )
			{
				Destroy( i.gameObject );
			}
			_immediateDestroyIcons.Clear();

			var iconsToRemove = new List<Icon>();
			foreach( var i in _fadeDestroyingIcons )
			{
				float oldAlpha = i.fadeAlpha;
				// Loses one full alpha per fade duration of unscaled time, so a fully visible icon
				// is gone after about 0.25 seconds.
				float newAlpha = Mathf.Max(0, oldAlpha - UnityEngine.Time.unscaledDeltaTime / kIconFadeDuration);
				i.fadeAlpha = newAlpha;
				if( newAlpha == 0 )
				{
					Destroy( i.gameObject );
					iconsToRemove.Add(i);
				}
			}
			// Removal happens after the loop because the list cannot change while it is being
			// enumerated.
			foreach( var i in iconsToRemove )
			{
				_fadeDestroyingIcons.Remove(i);
			}
		}

		void UpdateNumberKeys()
		{
			int key = InputX.GetNumberKey();
			// Key 1 maps to index 0; an index outside the row does nothing.
			var index = key - 1;

			if (_icons.IsIndexValid(index))
			{
				_icons[index].OnClicked();
			}
		}
	}
}
