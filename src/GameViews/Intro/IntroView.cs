/*
 * Plays a timed intro of canvas groups that fade in, hold and fade out one after another. Each
 * update advances a clock by the frame time, clamped to the sum of all element durations, and
 * hands each element its local time by subtracting the durations of the elements before it. When
 * the clock reaches the end, the IntroSequenceFinished event is raised once. Hiding the view
 * resets the clock and the finished flag so the sequence can play again.
 */
using System;
using UnityEngine;
using Utils;
using Time = UnityEngine.Time;

namespace GameViews.Intro
{
	public class IntroView : ShowHideViewUsingAnimatorBase, IIntroView
	{
		#region Properties
		public ElementData[] introElements;

		public float sequenceLength
		{
			get { return CalculateSequenceLength(); }
		}

		public float timeThroughSequence
		{
			get { return _currentTime; }
		}

		public float proportionThroughSequence
		{
			// With no elements the length is zero, and the sequence reports itself fully through
			// instead of dividing by zero.
			get { return sequenceLength > 0f ? timeThroughSequence / sequenceLength : 1f; }
		}

		public bool finished
		{
			get { return _finished; }
		}
		#endregion

		#region Variables
		private float _currentTime;

		private bool _finished = false;
		#endregion

		#region Data classes
		[Serializable]
		public class ElementData
		{
			[Tooltip("The delay (after the previous element has finished) before the element shows, measured in seconds")]
			public float delayBeforeShow = 1f;
			[Tooltip("The length of the transition in, measured in seconds.")]
			public float transitionInDuration = 0.9f;
			[Tooltip("The duration for which the element is fully shown, measured in seconds.")]
			public float pauseDuration = 1.2f;
			[Tooltip("The length of the transition out, measured in seconds.")]
			public float transitionOutDuration = 0.9f;

			public CanvasGroup elementGroup;

			public float duration
			{
				// With the defaults this is 1 + 0.9 + 1.2 + 0.9 = 4.0 seconds.
				get { return delayBeforeShow + transitionInDuration + pauseDuration + transitionOutDuration; }
			}

			public void UpdateForTime(float elementTime)
			{
				if (elementGroup != null)
				{
					elementGroup.alpha = CalculateAlphaForTime(elementTime);
				}
			}

			private float CalculateAlphaForTime(float time)
			{
				float showStart = delayBeforeShow;
				float showEnd = showStart + transitionInDuration;

				float fadeOutStart = showEnd + pauseDuration;
				float fadeOutEnd = fadeOutStart + transitionOutDuration;

				// With the defaults the boundaries are 1, 1.9, 3.1 and 4.0 seconds; negative
				// times, for elements not yet reached, fall in the first branch and give 0.
				if (time <= showStart)
					return 0f;
				else if (time <= showEnd)
					return Maths.ConvertBetweenRanges(time, showStart, showEnd, 0f, 1f);
				else if (time <= fadeOutStart)
					return 1f;
				else if (time <= fadeOutEnd)
					return Maths.ConvertBetweenRanges(time, fadeOutStart, fadeOutEnd, 1f, 0f);
				else // time > fadeOutEnd
					return 0f;
			}
		}
		#endregion

		#region Messages
#pragma warning disable 191

		void Awake()
		{
			var introViewCanvas = gameObject.FindChildWithName("IntroViewCanvas");
			// The animator comes from the IntroViewCanvas child rather than this object.
			showHideAnimator = introViewCanvas.GetComponent<Animator>();
		}

		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();

			if (!isShown)
			{
				// Only hiding resets, so showing again starts the sequence from zero.
				_currentTime = 0f;
				_finished = false;
			}
		}

		protected override void OnViewUpdate()
		{
			float elementStart = 0f;

			_currentTime += Time.deltaTime;
			// Clamping keeps the clock from passing the end, so later elements stay fully faded
			// out and the end check below can match.
			_currentTime = Mathf.Clamp(_currentTime, 0f, sequenceLength);

			foreach (ElementData introElement in introElements)
			{
				// Example: durations 4 and 4 with the clock at 5 give the first element 5 (past
				// its end, alpha 0) and the second 1 (still in its delay, alpha 0).
				float elementTime = _currentTime - elementStart;
				introElement.UpdateForTime(elementTime);
				elementStart += introElement.duration;
			}

			// The finished flag makes the event fire only once per showing.
			if (!finished && _currentTime >= sequenceLength)
				OnFinished();
		}
#pragma warning restore 191
		#endregion

		#region Methods
		private float CalculateSequenceLength()
		{
			float sequenceLength = 0f;

			foreach (ElementData introElement in introElements)
				sequenceLength += introElement.duration;

			return sequenceLength;
		}

		private void OnFinished()
		{
			_finished = true;

			DynamicEvent.Raise("IntroSequenceFinished");
		}
		#endregion
	}
}
