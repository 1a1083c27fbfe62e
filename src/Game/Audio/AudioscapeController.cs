using UnityEngine;
using Utils;
using Game.Player;
using GameData;
using GameResources;

namespace Game.Audio {
	/// <summary>
	/// Picks the ambient soundscape each frame and swaps instances when it changes, fading the old
	/// one out.
	/// </summary>
	public class AudioscapeController : MonoBehaviour {

		public AudioscapeInstance audioscapeInstancePrefab;

		public float volumeWithStory = 0.2f;
		public float volumeWithoutStory = 0.8f;

		
		private IAudioscape _currentAudioscape = null;
		private IAudioscape _lastNonNullAudioscape = null;

		private AudioscapeInstance _audioscapeInstance = null;
		


		public IAudioscape currentAudioscape {
			get { return _currentAudioscape; }
			private set { _currentAudioscape = value; }
		}



		void Awake() {

		}


		void Update() {
			// Calculate the required audioscape: could be the same as last
			IAudioscape newAudioscape = CalculateAudioscape();
			// Reference comparison, so an audioscape is only treated as a change when a different
			// object is returned.
			if (newAudioscape != currentAudioscape) {
				// Just eliminate the existing audioscape
				ClearAudioscapeInstance();
				
				currentAudioscape = newAudioscape;
				// the instance will be created when needed below
			}

			// With audioscapes disabled, the current one is still tracked but no instance is
			// created.
			if (currentAudioscape != null && !Constants.kDisableAudioscapes) {
				// Ensure existing
				if (audioscapeInstance == null) {
					CreateAudioscapeInstance();
				}


				// Adjust volume
				audioscapeInstance.volume = gameController.storyVisible ? volumeWithStory : volumeWithoutStory;
			}
		}


		/// <summary>
		/// Returns null, meaning silence, while the game controller is absent, the player is not
		/// focused, or the credits are up.
		/// </summary>
		IAudioscape CalculateAudioscape() {

			// Starts catering for the possibility that these items might not be instantiated yet during Awake

			IAudioscape audioscape = null;

			// To silence audio when the credits are up:
			if (gameController != null && gameController.focussedOnPlayer && !gameController.creditsVisible) {
				// first perform the override lookup

				audioscape = player.audioscapeOverride;
				// An override on the player takes precedence over city and transport.
				if (audioscape == null) {

					// then handle where the player is
					if (player.currentCity != null) {

						audioscape = player.currentCity.audioscape;

					}
					else if (player.activeJourney != null) {

						// and do this in transit
						string transportType = player.currentTransportType;
						audioscape = assetData.AudioscapeForTransport(transportType); // may be null
					}
				}
			}

			return audioscape;
		}



		AudioscapeInstance audioscapeInstance { get { return _audioscapeInstance; } }


		void ClearAudioscapeInstance() {

			// So the existing ones get smoothly fade/stopped:
			if (_audioscapeInstance != null) {
				// The old instance destroys itself only after its elements have faded to silence.
				_audioscapeInstance.destroyOnStop = true;
				_audioscapeInstance.isPlaying = false;

				_audioscapeInstance = null; // just so we recreate it when the time comes
			}
			
		}
		
		void CreateAudioscapeInstance() {

			// load in the new audioscape
			_audioscapeInstance = Instantiate(audioscapeInstancePrefab);
			_audioscapeInstance.transform.SetParentKeepingLocalTransform(transform);
			_audioscapeInstance.name = "Audioscape (" + currentAudioscape.name + ")";
			_audioscapeInstance.audioscape = currentAudioscape;
			_audioscapeInstance.clock = GameData.Static.clock;
			// The fade-in flag is off when returning to the same audioscape as last time, for
			// example after passing through a null one.
			_audioscapeInstance.isBrandNew = currentAudioscape != _lastNonNullAudioscape;

			_lastNonNullAudioscape = currentAudioscape;
		}

		
		
		#region Efficient Service Location

		static IGame game { get { return Static.game; } }
		static GameController gameController { get { return Static.gameController; } }
		static IPlayer player { get { return Static.player; } }

		static IAssetData assetData { get { return GameResources.Static.assetData; } }

		#endregion

	}

}
