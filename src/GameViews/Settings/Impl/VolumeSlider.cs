/*
 * Mirrors the game audio's settings volume on a child slider: Start copies the audio value onto
 * the slider, and slider changes write it back. Neither step does anything without game audio.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
	public class VolumeSlider : MonoBehaviour
	{
		private Slider _slider;

		public void OnSliderChanged ()
		{
            if(Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.settingsVolumeSlider = slider.value;
            }
		}

		// Use this for initialization
		void Start ()
        {
			if(Game.Static.gameAudio != null)
            {
                slider.value = Game.Static.gameAudio.settingsVolumeSlider;
            }
		}
		
		// Update is called once per frame
		void Update ()
        {
		}

        /// <summary>
        /// The child named Slider is found once and cached.
        /// </summary>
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
