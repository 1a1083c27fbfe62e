/*
 * Each frame, sets a ScrollRect's scroll sensitivity to its value at Awake times two
 * player-settings multipliers read from PlayerPrefsReader.
 */
using GameViews.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace GlobeViews
{
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectSensitivityUpdater : MonoBehaviour
	{
		private ScrollRect _scrollRect;
		private float _baseScrollSensitivity = 1f;

		private void Awake()
		{
			_scrollRect = gameObject.GetComponent<ScrollRect>();
			// Stored once, so each frame scales the original value rather than compounding the
			// previous result.
			_baseScrollSensitivity = _scrollRect.scrollSensitivity;
		}

		private void Update()
		{
			UpdateScrollRectSensitivity();
		}

		private void UpdateScrollRectSensitivity()
		{
			_scrollRect.scrollSensitivity = _baseScrollSensitivity * PlayerPrefsReader.scrollSensitivity * PlayerPrefsReader.platformScrollSensitivityMultiplier;
		}
	}
}
