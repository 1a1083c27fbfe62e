/*
 * Shows and edits the stored mouse scroll sensitivity through a child Slider and a value label.
 */
using UnityEngine;
using UnityEngine.UI;
using GameViews.Settings;
using TMPro;
using Utils;

namespace GameViews.Settings.Impl {
    public class ScrollSensitivitySlider : MonoBehaviour
	{
		void Awake()
		{
			_valueText = gameObject.FindChildWithName("ValueText").GetComponent<TMP_Text>();
			_slider = gameObject.FindChildWithName("Slider").GetComponent<Slider>();
		}

		void Start()
		{
			_slider.value = PlayerPrefsReader.scrollSensitivity;
		}

		void UpdateText()
		{
			_valueText.text = _slider.value.ToString("0.0");
		}

		public void OnSliderValueChanged()
		{
			// Rounded to two decimals before storing, while the label shows one; e.g. 2.456 is
			// stored as 2.46 and shown as "2.5".
			PlayerPrefsReader.scrollSensitivity = (float) System.Math.Round(_slider.value, 2);
			UpdateText();
        }
        
        TMP_Text _valueText;
        Slider _slider;
    }
}
