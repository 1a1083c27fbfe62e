/*
 * Plays one audioscape by creating an AudioscapeElementInstance child for each element on the
 * first Update that finds an audioscape, a positive volume and a clock, then copying its own
 * isPlaying flag to every child each frame. Volume changes are passed on to existing children as
 * they happen. When isPlaying is cleared and destroyOnStop is set, the object destroys itself once
 * every child reports finished.
 */
using UnityEngine;
using System.Collections.Generic;
using GameResources;
using GameData;
using Utils;

namespace Game.Audio {

	public class AudioscapeInstance : MonoBehaviour {

		bool _isBrandNew = true;
		bool _isPlaying = true;
		
		float _volume = 1.0f;

		bool _destroyOnStop = false;

		IAudioscape _audioscape = null;
		IClock _clock = null;

		IList<AudioscapeElementInstance> _audioscapeElements = null;

		public AudioscapeElementInstance audioscapeElementInstancePrefab;


		public IAudioscape audioscape {
			get { return _audioscape; }
			set { _audioscape = value; }
		}


		public float volume {
			get { return _volume;  }
			set { 
				// Children are updated only on a real change, not on every assignment.
				if (volume != value) {
					_volume = value;
					UpdateElementVolumes();
				}
			}
		}


		public IClock clock {
			get { return _clock; }
			set { _clock = value; }
		}
		public bool isBrandNew {
			get { return _isBrandNew; }
			set { _isBrandNew = value; }
		}
		public bool isPlaying {
			get { return _isPlaying; }
			set { _isPlaying = value; }
		}

		public bool destroyOnStop {
			get { return _destroyOnStop; }
			set { _destroyOnStop = value; }
		}




		void Awake() {
			
		}


		void Update() {

			// While volume is zero nothing runs, so children are neither created nor told about
			// isPlaying changes.
			if (audioscape != null && volume > 0 && clock != null) {

				if (!audioscapeInitialised) {
					InitialiseAudioscape();
				}

				UpdateAudioscape();
			}
		}


		bool audioscapeInitialised { get { return _audioscapeElements != null; } }


		void InitialiseAudioscape() {

			// Create the AudioscapeElement children:
			_audioscapeElements = new List<AudioscapeElementInstance>();
			foreach (var audioscapeElement in audioscape.elements) {

				var elementInstance = Instantiate(audioscapeElementInstancePrefab);

				elementInstance.transform.SetParentKeepingLocalTransform(transform);
				elementInstance.name = "AudioscapeElementInstance(" + audioscapeElement.name + ")";
				elementInstance.audioscapeElement = audioscapeElement;
				// The clock is assigned before the child's first Update so its elapsed-time
				// tracking starts from now.
				elementInstance.clock = clock;
				elementInstance.isBrandNew = isBrandNew;
				elementInstance.volume = volume;

				_audioscapeElements.Add(elementInstance);
			}
		}


		void UpdateAudioscape() {

			bool allFinished = true;
			foreach (var e in _audioscapeElements) {

				e.isPlaying = isPlaying;

				// With no elements, allFinished stays true and a stopped instance with
				// destroyOnStop is destroyed on its next frame.
				allFinished = allFinished && e.isFinished;
			}

			if (allFinished && destroyOnStop) {
				Destroy(gameObject);
			}
		}


		void UpdateElementVolumes() {

			if (_audioscapeElements != null) {
				foreach (var e in _audioscapeElements) {
					e.volume = volume;
				}
			}
		}


	}

}
