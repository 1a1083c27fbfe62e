/*
 * Sets the global AudioListener volume to the product of a user setting and a ducking factor, and
 * finds the four audio sub-controllers among its children at Awake. Each frame the ducking factor
 * moves toward a target that drops while the settings view is shown or the application lacks
 * focus, stepping by unscaled time so it still changes when the game's time scale is zero.
 */
using UnityEngine;
using Utils;

namespace Game.Audio {
	public class GameAudio : MonoBehaviour {

		public const string kAudioVolumePlayerPrefName = "Audio Volume";

		
		private MusicController _musicController;

		public float maxVolumeChangeSpeed = 2.0f;
		public float fadeOutVolumeProportion = 0.2f;

		float _settingsVolumeSlider = 1.0f;
        public float settingsVolumeSlider { 
            get { return _settingsVolumeSlider; } 
            set { 
                // The clamped setting is stored in PlayerPrefs under kAudioVolumePlayerPrefName on
                // every assignment.
                _settingsVolumeSlider = Mathf.Clamp01( value );

                PlayerPrefs.SetFloat(kAudioVolumePlayerPrefName, _settingsVolumeSlider);

                UpdateVolume();
            } 
        }

		float _gamePausedVolume = 1.0f;
        public float gamePausedVolume {
            get { return _gamePausedVolume; }
            private set 
            { 
                _gamePausedVolume = Mathf.Clamp01( value );
            
                UpdateVolume();
            } 
        }


        private void UpdateVolume() {
            AudioListener.volume = settingsVolumeSlider * gamePausedVolume;
        }
		

		public MusicController musicController { get { return _musicController; } }
		public AudioscapeController audioscapeController { get { return _audioscapeController; } }
		public StingController stingController { get { return _stingController; } }
		public SFXController sfxController { get { return _sfxController; } }

		AudioscapeController _audioscapeController;
		StingController _stingController;
		SFXController _sfxController;


		void Awake() {

			// Awake depends on children named exactly "Music", "Audioscapes", "Stings" and "SFX".
			_musicController = gameObject.FindChildWithName("Music").GetComponent<MusicController>();
			_audioscapeController = gameObject.FindChildWithName("Audioscapes").GetComponent<AudioscapeController>();
			_stingController = gameObject.FindChildWithName("Stings").GetComponent<StingController>();
			_sfxController = gameObject.FindChildWithName("SFX").GetComponent<SFXController>();

		}


		void Update() {

			float gamePauseSetting = game.applicationHasFocus ? 0f : 1f;
			// Mathf.Lerp clamps its fraction to 0..1. Example: settings fully shown (alpha 1) with
			// focus lost gives 2, clamped to 1, so the target is 0.2; credits fully shown with
			// focus gives −1, clamped to 0, so the target is full volume.
			float targetVolumeFor = Mathf.Lerp(1f, fadeOutVolumeProportion, GameViews.Static.settingsView.GetShownAlpha() + gamePauseSetting - GameViews.Static.creditsView.GetShownAlpha());
			// The allowed step is speed times unscaled frame time, e.g. 2 × 0.016 s = 0.032 per
			// frame.
			gamePausedVolume = Maths.MoveTowards(gamePausedVolume, targetVolumeFor, maxVolumeChangeSpeed * UnityEngine.Time.unscaledDeltaTime);
		}


		#region Efficient Service Location
		static private IGame game { get { return global::Game.Static.game; } }
		#endregion


	}

}
