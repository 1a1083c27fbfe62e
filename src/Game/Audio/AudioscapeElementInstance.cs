/*
 * Plays one element of an audioscape through a FadingAudioPlayer, timed by a game clock rather
 * than real time. The first Update copies looping, a random clip and a starting target volume from
 * the element; every frame then measures the game time elapsed since the previous frame and hands
 * it, with the clock's hoursPart, to UpdateForGameTime. That method scales the target volume by a
 * time-of-day window, replays one-shot clips after a delay and stops the player when switched off
 * or faded to silence. The parent must assign audioscapeElement and clock before the first Update,
 * which reads both.
 */
using UnityEngine;
using GameResources;
using GameData;
using System;
using Utils;
using Time = Utils.Time;

namespace Game.Audio {

	public class AudioscapeElementInstance : MonoBehaviour {

		bool _firstUpdate = true;

		IAudioscapeElement _audioscapeElement = null;
		IClock _clock = null;

		bool _isPlaying = false;
		bool _isBrandNew = false;

		float _volume = 1.0f;

		AudioSource _audioSource;
		FadingAudioPlayer _fadingAudioPlayer;

		Time _delayToNextPlay = Time.zero;
		Time _lastUpdateTime = Time.zero;
		bool _hasPlayedAtStart = false;




		public IAudioscapeElement audioscapeElement {
			get { return _audioscapeElement; }
			set { _audioscapeElement = value; }
		}
		public IClock clock {
			get { return _clock; }
			set { 
				_clock = value; 
				// Seeding the last-update time here keeps the first frame's delta from covering
				// all clock time up to now.
				if (value != null) _lastUpdateTime = _clock.currentTime;
			}
		}

		public bool isPlaying {
			get { return _isPlaying; }
			set {
				if (_isPlaying != value) {
					_isPlaying = value;
					if (!isPlaying) {
						// Switching off calls Stop straight away instead of only lowering the
						// target volume.
						_fadingAudioPlayer.Stop(); // forcefully terminate a lingering sound
					}
				}
			}
		}

		/// <summary>
		/// AudioscapeInstance combines this across its children to decide when it may destroy
		/// itself.
		/// </summary>
		public bool isFinished { get { return !_fadingAudioPlayer.isPlaying && _fadingAudioPlayer.volume == 0; } }

		public bool isBrandNew {
			get { return _isBrandNew; }
			set { _isBrandNew = value; }
		}


		public float volume {
			get { return _volume; }
			set { _volume = value; }
		}


		void Awake() {
			_fadingAudioPlayer = GetComponent<FadingAudioPlayer>();
			_audioSource = GetComponent<AudioSource>();
			
			// Awake runs during Instantiate, before the parent assigns volume, so this applies the
			// 1.0 default.
			_audioSource.volume = volume;
		}


		void Update() {

			// Setup waits for the first Update because the element is assigned only after
			// Instantiate and Awake have run.
			if (_firstUpdate) {
				_fadingAudioPlayer.loop = audioscapeElement.continuous;
				_fadingAudioPlayer.targetVolume = volume * audioscapeElement.volume;
				_fadingAudioPlayer.clip = audioscapeElement.clips.GetRandomItem();
				_fadingAudioPlayer.sleepWhenInactive = false;
				_fadingAudioPlayer.fadeAtStart = true;

				_firstUpdate = false;
			}

			Time currentTime = _clock.currentTime;
			Time deltaGameTime = _clock.currentTime - _lastUpdateTime;
			_lastUpdateTime = currentTime;
			
			UpdateForGameTime( deltaGameTime, currentTime.hoursPart );
		}


		private void UpdateForGameTime(Time gameDeltaTime, Time currentTimeOfDay) {

			if (isPlaying) {

				float activitySlider = ActivitySliderAtTime(currentTimeOfDay);
				// Example: controller volume 0.8, element volume 0.5, slider 0.25 give a target of
				// 0.1.
				float requestedTargetClipVolume = volume * audioscapeElement.volume * activitySlider;

				if (requestedTargetClipVolume > 0) {

					bool continuous = audioscapeElement.continuous;
					bool onStart = audioscapeElement.onStart;
					bool onStep = audioscapeElement.onStep;
					bool hasRandom = audioscapeElement.hasRandomRange;

					if (continuous) {

						PlayIfNecessary();

					}
					else {


						// The countdown is clamped at zero, so a large time skip cannot drive it
						// negative.
						_delayToNextPlay = Time.Max(_delayToNextPlay - gameDeltaTime, Time.zero);
						if (_delayToNextPlay <= Time.zero) {

							// onStart elements play once and are then skipped; onStep elements are
							// never started from here.
							if (!onStart || !_hasPlayedAtStart) {
								if (!onStep) {

									PlayIfNecessary();

									// With a random range, an onStart element keeps replaying
									// after each random delay, because the played flag stays
									// false.
									if (onStart && !hasRandom) {
										_hasPlayedAtStart = true;
									}
									RandomiseNextPlayTime();
								}
							}

						}

					}
				}

				// The target is written even when zero, so a sound leaving its window fades out
				// instead of cutting off.
				_fadingAudioPlayer.targetVolume = requestedTargetClipVolume;

				// If must stop....
				if (_fadingAudioPlayer.isPlaying && _fadingAudioPlayer.volume == 0 && _fadingAudioPlayer.targetVolume == 0) {
					// Stops the player once the fade has reached silence and nothing asks for it
					// to rise again.
					_fadingAudioPlayer.Stop();
				}

			}
			else {


				if (_fadingAudioPlayer.isPlaying) {
					_fadingAudioPlayer.Stop();
				}

			}
		}





		/// <summary>
		/// Returns 1 inside the start-to-end window, which wraps past midnight when start is later
		/// than end, and otherwise ramps down over fadeTime hours. Example: window 8h to 20h,
		/// fadeTime 1h, time 7.5h: start is 0.5h away, end gives maxValue, so 1 − 0.5/1 = 0.5; at
		/// 21h the result is 0.
		/// </summary>
		private float ActivitySliderAtTime(Time currTimeOfDay) {
			
			Time start = audioscapeElement.timeStart;
			Time end = audioscapeElement.timeEnd;
			
			//assume immediate on if true for full day
			if (start == Time.zero && end == Time.ForDays(1))
                return 1;

            if (start < end) {
				if (start <= currTimeOfDay && currTimeOfDay <= end) {
					return 1;
				}
			}
			else if (start > end) {
				// for when a range goes over midnight
				if (currTimeOfDay > start || currTimeOfDay < end) {
					return 1;
				}
			}

			Time diffFromStartTime = start > currTimeOfDay ? start - currTimeOfDay : Time.maxValue;
			Time diffFromEndTime = currTimeOfDay > end ? currTimeOfDay - end : Time.maxValue;
			
			float minTimeFromStartEnd = Mathf.Min((float)diffFromStartTime.hours, (float)diffFromEndTime.hours);
			
			// The 0.03-hour floor keeps the division finite when fadeTime is zero.
			float fadeTime = Mathf.Max((float)audioscapeElement.fadeTime.hours, 0.03f);

			return 1f - Mathf.Clamp(minTimeFromStartEnd / fadeTime, 0f, 1f);
		}



	

		private void RandomiseNextPlayTime() {
			if (audioscapeElement.hasRandomRange) {
				// Without a range the delay is zero, so the clip may restart as soon as it stops.
				_delayToNextPlay = Time.Random(audioscapeElement.randomRangeMin, audioscapeElement.randomRangeMax);
			} else {
				_delayToNextPlay = Time.zero;
			}
		}

		private void PlayIfNecessary() {

			if (!_fadingAudioPlayer.isPlaying) {

				_fadingAudioPlayer.Play();

			}

		}
		
	}
}
