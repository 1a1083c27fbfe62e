/*
 * Keeps a text speed value in player prefs. On enable it loads the stored value, writing a default
 * of 1 first when none exists, and puts it on the slider; each slider change saves it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
	public class TextSpeedSlider : MonoBehaviour
	{
		public const string kTextSpeedPlayerPrefName = "Text Speed";
		
		private Slider _slider;
		
		private float _textSpeedSlider = 1.0f;
		public float textSpeedSlider
		{
			get
			{
				return _textSpeedSlider;
			}
			// Every assignment writes and saves the pref immediately.
			set
			{
				_textSpeedSlider = value;
				PlayerPrefs.SetFloat(kTextSpeedPlayerPrefName, _textSpeedSlider);
				PlayerPrefs.Save();
			}
		}

		public void OnSliderChanged()
		{
			textSpeedSlider = slider.value;
		}

		private void GetInitialValue()
		{
			if(PlayerPrefs.HasKey(kTextSpeedPlayerPrefName) == false)
			{
				textSpeedSlider = 1.0f;
			}
			
			textSpeedSlider = PlayerPrefs.GetFloat(kTextSpeedPlayerPrefName);
		}

		private void OnEnable()
		{
			GetInitialValue();
			slider.value = textSpeedSlider;
		}

		private Slider slider
		{
			get
			{
				if(_slider == null)
				{
					_slider = gameObject.FindChildWithName("Slider").GetComponent<Slider>();
				}
				
				return _slider;
			}
		}
	}
}
