/*
 * Builds and animates the scrolling story text. ConfirmContentObjects turns strings and
 * StoryHeading objects into sentence and heading elements, SetChoices adds choices with dividers,
 * and AddContinueButton adds a continue element. Each new element's fadeStartTime is chained to
 * the previous element's fadeCompleteTime, so text reveals in order, with timings scaled by the
 * player's text speed. A picked choice survives removal and is morphed into the next sentence, so
 * the chosen line stays in the flow. AnimateLayout queues layout steps that Update runs one per
 * frame, and Update also keeps content height, the scroll indicator and keyboard choice input
 * current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GameViews.Story {
	public class StoryViewContents : MonoBehaviour {
		public StorySentenceElement storySentenceElementPrefab;
		public StoryChoiceElement storyChoiceElementPrefab;
		public GameObject storyChoiceDividerElementPrefab;
		public StoryContinueElement storyContinueElementPrefab;
		public StoryHeadingElement headingElementPrefab;
		public StoryHeadingElement newspaperTitlePrefab;
		public StoryHeadingElement newspaperHeadlinePrefab;

		/// <summary>
		/// When set, fades, delays and layout animations use fixed near-instant values instead of
		/// being scaled by textSpeedMultiplier.
		/// </summary>
		public bool debugFastMode;

		private StoryView _storyView;
		public StoryView storyView { get { return _storyView; } }

		private StoryContinueElement _storyContinueElement;
		public float panelGrowthPixelsPerSecond = 300.0f;
		/// <summary>
		/// Seconds between the last sentence finishing its fade and the first choice starting,
		/// divided by textSpeedMultiplier; at 3 with multiplier 2, choices wait 1.5 s.
		/// </summary>
		public float pauseBeforeChoices = 3.0f;

		private GameObject _storyViewPanelObj;
		private StoryViewPanelLayoutSelfController _panelLayoutController;
		private ScrollRect _scrollRect;
		private GameObject _scrollContentsObj;
		private AnimatableRect _animatableContents;
		private ScrollIndicator _scrollIndicator;

		private StoryTextLayoutController _textLayoutController;

		/// <summary>
		/// The choice the player picked. RemoveChoices keeps it alive so ConfirmContentObjects can
		/// morph it into the next sentence.
		/// </summary>
		private StoryChoiceElement _lastPickedChoiceElement = null;
		
		/// <summary>
		/// Sentences and headings in display order; the last one decides paragraph joining and
		/// seeds fade chaining.
		/// </summary>
		private List<StoryViewElement> _contentFlowElements = new List<StoryViewElement>();
		/// <summary>
		/// Indexed by choice number, matching the index passed to OnChoiceSelected and the number
		/// keys handled in Update.
		/// </summary>
		private IList<StoryChoiceElement> _contentChoiceElements = new List<StoryChoiceElement>();
		private IList<GameObject> _contentChoiceDividers = new List<GameObject>();


		/// <summary>
		/// Copied onto each choice's sentence when SetChoices builds it, so a change only affects
		/// choices built afterwards.
		/// </summary>
		public bool pulseChoices {
			get; set;
		}
		/// <summary>
		/// fontSize and color are read when elements are created, so they only affect elements
		/// built after they change.
		/// </summary>
		public int fontSize {
			get; set;
		}
		public Color color {
			get; set;
		}

		/// <summary>
		/// Set by the text speed slider, or 1 when unset. Durations are divided by it and
		/// horizontal fade speeds multiplied by it, so 2 means text runs twice as fast.
		/// </summary>
		public float textSpeedMultiplier { 
			get {
				return PlayerPrefs.HasKey (Settings.Impl.TextSpeedSlider.kTextSpeedPlayerPrefName) ? PlayerPrefs.GetFloat (Settings.Impl.TextSpeedSlider.kTextSpeedPlayerPrefName) : 1.0f;
			}
		}

		/// <summary>
		/// Destroys every flow element, choice, divider, the continue element and the picked
		/// choice, then zeroes the scroll contents' size and position.
		/// </summary>
		public void Clear() {
			
			foreach(var contentElement in _contentFlowElements) {
				Destroy(contentElement.gameObject);
			}
			_contentFlowElements.Clear();
			
			RemoveChoices();

			if (_storyContinueElement != null) {
				Destroy(_storyContinueElement.gameObject);
				_storyContinueElement = null;
			}

			if (_lastPickedChoiceElement != null) {
				Destroy(_lastPickedChoiceElement.gameObject);
			}
			_lastPickedChoiceElement = null;

			var scrollContentsRectTransform = _scrollContentsObj.transform as RectTransform;
			scrollContentsRectTransform.sizeDelta = Vector2.zero;
			scrollContentsRectTransform.anchoredPosition = Vector2.zero;

			// Restarting the timer makes the scroll indicator wait its 3 s again while new content
			// is fading (see Update).
			_timeLastContentAdded = Time.time;
		}
		
		
		/// <summary>
		/// The continue element fades in after the last choice or sentence finishes, plus its own
		/// delay, and is selected so keyboard or controller input can activate it.
		/// </summary>
		public void AddContinueButton() {
			var lastContentElement = lastStoryViewElement;

			_storyContinueElement = Instantiate(storyContinueElementPrefab);
			_storyContinueElement.color = color;
			// A light text color (grayscale above 0.5) selects the dark skin for the button.
			_storyContinueElement.useDarkSkin = color.grayscale > 0.5f;
			_storyContinueElement.storyViewContents = this;
			_storyContinueElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);
			if (debugFastMode) {
				_storyContinueElement.simpleFadeDuration = 0.01f;
				_storyContinueElement.additionalDelay = 0.0f;
			} else {
				// The prefab's fade and delay are the 1x baseline; dividing shortens them for
				// faster text.
				_storyContinueElement.simpleFadeDuration /= textSpeedMultiplier;
				_storyContinueElement.additionalDelay /= textSpeedMultiplier;
			}
			// With no prior element, fadeStartTime keeps the prefab's value.
			if (lastContentElement) {
				_storyContinueElement.fadeStartTime = lastContentElement.fadeCompleteTime + _storyContinueElement.additionalDelay;
			}

			if (EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(_storyContinueElement.gameObject);
			}
		}

		/// <summary>
		/// StoryViewTester listens for this event to hide, reset and replay the story.
		/// </summary>
		public void OnContinueSelected() {
			DynamicEvent.Raise("StoryViewDidComplete");
		}

		public void OnScrollIndicatorClicked() {
			// The indicator forces a scroll to the very bottom rather than to the latest content.
			AnimateLayout(true);
		}

		/// <summary>
		/// Greys existing sentences and dims other elements, then appends the new content.
		/// contentObjects is modified in place when the picked choice absorbs its first string.
		/// With startingInline false, the first new sentence starts a new paragraph.
		/// </summary>
		public void ConfirmContentObjects(IList<object> contentObjects, bool startingInline) {
			Color confirmedColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);

			foreach(var contentElement in _contentFlowElements) {
				var sentenceElement = contentElement as StorySentenceElement;
				if (sentenceElement != null) {
					sentenceElement.color = confirmedColor;
					sentenceElement.GetComponent<SentenceLayoutController>().confirmed = true;
				} else {
					// At alpha 0.8 an element no longer counts as transitioning in
					// isContentTransisioning.
					contentElement.alpha = 0.8f;
				}
			}

			// With nothing new, old content stays greyed and the content timer is not restarted.
			if (contentObjects.Count == 0) {
				return;
			}

			var newContentObject = contentObjects[0];
			var nextFadeStartTime = 0.0f;

			// True when an earlier call already moved the picked choice into the flow, so it must
			// not be morphed or added again.
			var pickAlreadyMorphed = _lastPickedChoiceElement != null && _contentFlowElements.Contains(_lastPickedChoiceElement.GetComponent<StoryViewElement>());
			// If the first new object is a string, the picked choice is morphed in place with that
			// string instead of building a new sentence. Its fade completion seeds the chain, and
			// the string is removed from contentObjects so it isn't built twice. E.g. ["You go.",
			// "Night falls."] morphs the choice with "You go." and builds only "Night falls.".
			if (_lastPickedChoiceElement != null && !pickAlreadyMorphed && newContentObject is string) {
				var inputString = (string) newContentObject;
				var layoutController = _lastPickedChoiceElement.GetComponent<SentenceLayoutController>();

				_lastPickedChoiceElement.MorphToSentence(inputString);
				nextFadeStartTime = _lastPickedChoiceElement.sentenceElement.fadeCompleteTime;
				layoutController.indent = 0.0f;
				layoutController.startsNewParagraph = !startingInline;

				contentObjects.RemoveAt(0);
				_contentFlowElements.Add(_lastPickedChoiceElement.GetComponent<StoryViewElement>());
			} else if (!pickAlreadyMorphed) {
				_lastPickedChoiceElement = null;
			}

			if (contentObjects.Count > 0) {
				// The last existing flow element decides whether the first new sentence continues
				// its paragraph.
				StoryViewElement prevContentObj = null;
				if (_contentFlowElements.Count > 0) {
					prevContentObj = _contentFlowElements.Last();
				}

				var newStoryViewElements = ViewsFromContentObjects(contentObjects, prevContentObj);

				var elementIndex = 0;
				foreach(var newViewElement in newStoryViewElements) {
					if (newViewElement) {
						// For a non-inline continuation, the first new sentence is forced onto a
						// new paragraph even if ViewsFromContentObjects left it joined.
						if (!startingInline && 
						    elementIndex == 0 && (newViewElement as StorySentenceElement) != null) 
						{
							newViewElement.GetComponent<SentenceLayoutController>().startsNewParagraph = true;
						}
						// Each element starts when the one before it finishes; the first starts at
						// 0 or at the morphed choice's completion time.
						newViewElement.fadeStartTime = nextFadeStartTime;
						nextFadeStartTime = newViewElement.fadeCompleteTime;
					}
					_contentFlowElements.Add(newViewElement);
					++elementIndex;
				}
			}

			_timeLastContentAdded = Time.time;
		}

		/// <summary>
		/// Prefixes each inline option with "... ", and marks the whole set inline only if every
		/// option is inline. optionsAreInline needs an entry for each choice. A null or empty list
		/// only removes the existing choices.
		/// </summary>
		public void SetChoices(IList<string> choices, bool[] optionsAreInline) {
			RemoveChoices();

			if (choices == null || choices.Count == 0) return;

			var entireChoicesDisplayInline = true;

			var modifiedChoices = new List<string>(choices.Count);
			for(int i = 0; i < choices.Count; ++i) {
				var choiceString = choices[i];

				if (optionsAreInline[i]) {
					choiceString = "... " + choiceString;
				} else {
					entireChoicesDisplayInline = false;
				}
				modifiedChoices.Add(choiceString);
			}

			SetChoices(modifiedChoices);
			_textLayoutController.choicesAreInline = entireChoicesDisplayInline;
		}

		/// <summary>
		/// Destroys all choices except the picked one, plus all dividers and the continue element.
		/// Unity's Destroy waits until the end of the frame, so unparenting first drops them from
		/// layout at once.
		/// </summary>
		public void RemoveChoices() {
			foreach(var choice in _contentChoiceElements) {
				if (choice != _lastPickedChoiceElement) {
					choice.transform.SetParent(null);
					Destroy(choice.gameObject);
				}
			}
			_contentChoiceElements.Clear();

			foreach(var choiceDivider in _contentChoiceDividers) {
				choiceDivider.transform.SetParent(null);
				Destroy(choiceDivider);
			}
			_contentChoiceDividers.Clear();

			if (_storyContinueElement != null) {
				Destroy (_storyContinueElement.gameObject);
				_storyContinueElement = null;
			}
		}

		public void OnChoiceSelected(int choiceIndex) {
			// Stored before notifying StoryView so the following ConfirmContentObjects can morph
			// this element; choiceIndex must be a valid index into the current choices.
			_lastPickedChoiceElement = _contentChoiceElements [choiceIndex];

			storyView.OnChoiceSelected (choiceIndex);
		}

		public string currentText {
			get {
				var currText = currentFlowText;
				var choiceText = currentChoiceText;
				// The newline is added only when both parts are non-empty.
				var divider = !String.IsNullOrEmpty (currText) && !String.IsNullOrEmpty (choiceText) ? "\n" : "";

				return currText + divider + choiceText;
			}
		}
		public string currentFlowText {
			get {
				var hasPreviousContent = false;

				var sb = new System.Text.StringBuilder ();
				// Only sentence elements with non-empty text are included, one per line; headings
				// are skipped.
				foreach(var contentElement in _contentFlowElements) {
					var sentenceElement = contentElement as StorySentenceElement;
					if (sentenceElement != null && !String.IsNullOrEmpty(sentenceElement.text)) {
						if (hasPreviousContent) {
							sb.Append ("\n");
						}
						hasPreviousContent = true;
						sb.Append (sentenceElement.text);
					}
				}

				return sb.ToString ();
			}
		}
		public string currentChoiceText {
			get {
				var hasPreviousContent = false;

				var sb = new System.Text.StringBuilder ();
				foreach(var choiceElement in _contentChoiceElements) {
					if (choiceElement != null) {
						if (hasPreviousContent) {
							sb.Append ("\n");
						}
						hasPreviousContent = true;
						// Each choice line gets a leading space.
						sb.Append ($" {choiceElement.sentenceElement.text}");
					}
				}

				return sb.ToString ();
			}
		}


		/// <summary>
		/// Builds elements for strings and StoryHeading objects in order, ignoring other types. A
		/// string starts a new paragraph unless it is the very first object and the previous flow
		/// element is a sentence. A heading in first place still clears first, so a string after it
		/// starts a new paragraph.
		/// </summary>
		private IList<StoryViewElement> ViewsFromContentObjects(IList<object> contentObjects, object prevContentObj) {
			var viewElements = new List<StoryViewElement>();

			var first = true;

			foreach(var contentObj in contentObjects) {
				if (contentObj is string) {
					var sentenceElement = ViewFromContentString((string) contentObj);
					if (!first || 
						prevContentObj == null ||
					    !(prevContentObj is StorySentenceElement)) {
						sentenceElement.GetComponent<SentenceLayoutController>().startsNewParagraph = true;
					}
					viewElements.Add(sentenceElement);
				}

				{
					var heading = contentObj as StoryHeading;
					if (heading != null) {
						var headingPrefab = headingElementPrefab;
						// NewspaperTitle and NewspaperHeadline styles get their own prefabs; any
						// other style uses the default heading.
						if (heading.styleName == "NewspaperTitle") {
							headingPrefab = newspaperTitlePrefab;
						} else if (heading.styleName == "NewspaperHeadline") {
							headingPrefab = newspaperHeadlinePrefab;
						}
						var headingElement = Instantiate(headingPrefab);
						if (headingElement.textComponent) {
							headingElement.textComponent.text = heading.text;
						}
						headingElement.color = color;
						headingElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);
						viewElements.Add(headingElement);
					}
				}

				first = false;
			}

			return viewElements;
		}

		/// <summary>
		/// Builds a sentence with the current font size and color under the scroll contents. Its
		/// horizontal fade speed is multiplied by the speed setting, or fixed at 200 in fast mode.
		/// </summary>
		private StorySentenceElement ViewFromContentString(string contentString) {
			var sentenceElement = Instantiate(storySentenceElementPrefab);
			sentenceElement.fontSize = fontSize;
			sentenceElement.color = color;
			sentenceElement.text = contentString;
			sentenceElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);

			if (debugFastMode) {
				sentenceElement.fadeInHorizontalSpeed = 200;
			} else {
				sentenceElement.fadeInHorizontalSpeed *= textSpeedMultiplier;
			}
			return sentenceElement;
		}

		/// <summary>
		/// Chains choice fades. The first choice starts pauseBeforeChoices (speed-scaled) after the
		/// last sentence completes, and each later choice starts when the previous one completes.
		/// Each divider starts with the choice after it. E.g. sentence done at 5, pause 3,
		/// multiplier 1: first choice starts at 8.
		/// </summary>
		private void SetChoices(IList<string> choices) {

			var fadeTime = debugFastMode ? 0.0f : pauseBeforeChoices / textSpeedMultiplier;

			// Headings are skipped; with no sentence, the pause is counted from zero.
			var lastStoryElement = (StorySentenceElement) _contentFlowElements.FindLast(
				c => c is StorySentenceElement);
			if (lastStoryElement != null) {
				fadeTime += lastStoryElement.fadeCompleteTime;
			}

			var numChoices = choices.Count;
			for(var i = 0; i < numChoices; ++i) {
				var choiceString = choices[i];
				var choiceElement = ViewFromChoiceString(choiceString, i);
				choiceElement.sentenceElement.fadeStartTime = fadeTime;
				choiceElement.sentenceElement.pulsing = this.pulseChoices;
				if (debugFastMode) {
					choiceElement.sentenceElement.fadeInHorizontalSpeed = 200;
				} else {
					choiceElement.sentenceElement.fadeInHorizontalSpeed *= textSpeedMultiplier;
				}

				fadeTime = choiceElement.sentenceElement.fadeCompleteTime;

				_contentChoiceElements.Add(choiceElement);

				// Dividers go only between choices, so n choices get n-1 dividers.
				if (i < numChoices-1) {
					var divider = Instantiate(storyChoiceDividerElementPrefab);
					divider.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);
					divider.GetComponent<StoryViewElement>().fadeStartTime = fadeTime;
					_contentChoiceDividers.Add(divider);
				}
			}

			_timeLastContentAdded = Time.time;
		}

		private StoryChoiceElement ViewFromChoiceString(string choiceString, int choiceIndex) {
			// Fade timing and speed are set by the caller after creation.
			var choiceElement = Instantiate(storyChoiceElementPrefab);
			choiceElement.storyViewContents = this;
			choiceElement.sentenceElement.fontSize = fontSize;
			choiceElement.sentenceElement.text = choiceString;
			choiceElement.choiceIndex = choiceIndex;

			choiceElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);

			return choiceElement;
		}

		/// <summary>
		/// Requires StoryViewCanvas/StoryView/StoryViewPanel/ScrollView/ScrollContents to exist
		/// under this object with these names.
		/// </summary>
		private void Awake () {

			_storyView = this.GetComponent<StoryView>();

			var storyViewCanvas = this.gameObject.FindChildWithName("StoryViewCanvas");
			var storyView = storyViewCanvas.FindChildWithName("StoryView");
			_storyViewPanelObj = storyView.FindChildWithName("StoryViewPanel");

			var scrollView = _storyViewPanelObj.FindChildWithName("ScrollView");
			_scrollRect = scrollView.GetComponent<ScrollRect>();
			_scrollContentsObj = scrollView.FindChildWithName("ScrollContents");
			_animatableContents = _scrollContentsObj.GetComponent<AnimatableRect>();
			_scrollIndicator = _storyViewPanelObj.GetComponentInChildren<ScrollIndicator>();

			_panelLayoutController = _storyViewPanelObj.GetComponent<StoryViewPanelLayoutSelfController>();

			_textLayoutController = _scrollContentsObj.GetComponent<StoryTextLayoutController>();

		}


		/// <summary>
		/// Deferred actions, created on first use; Update runs at most one per frame, in the order
		/// they were added.
		/// </summary>
		List<Action> _actionQueue;

		private void Defer(Action action) {
			if (_actionQueue == null) {
				_actionQueue = new List<Action>();
			}
			_actionQueue.Add(action);
		}


		/// <summary>
		/// Text layout animates over 1 s divided by the speed multiplier, or 0.1 s in fast mode.
		/// </summary>
		private void AnimateTextLayout() {
			var textSpeedJuice = debugFastMode ? 0.1f : 1.0f / textSpeedMultiplier;
			var anim1Seconds = 1.0f * textSpeedJuice;
			_textLayoutController.AnimateLayout (anim1Seconds);
		}

		/// <summary>
		/// Refreshes layout, then animates the contents to a scroll target and expands the panel
		/// over the same duration. The target is the bottom when forced, otherwise the latest
		/// content position clamped into the scrollable range. Duration is 0.5 s plus 1 s per 400
		/// px, clamped to 0.5–2 s, then speed-scaled: 300 px gives 1.25 s.
		/// </summary>
		private void AutoScrollAndExpandPanel(bool forceToBottom) {

			var textSpeedJuice = debugFastMode ? 0.1f : 1.0f / textSpeedMultiplier;

			_textLayoutController.ForceRefreshLayout ();
			var contentHeight = UnityEngine.UI.LayoutUtility.GetMinHeight (_textLayoutController.transform as RectTransform);
			var scrollViewHeightTarget = _panelLayoutController.ScrollViewTargetHeight ();
			var scrollableDist = contentHeight - scrollViewHeightTarget;

			float targetScrollY;
			if (forceToBottom) {
				targetScrollY = scrollableDist;
			} else {
				targetScrollY = Mathf.Clamp (-_textLayoutController.latestContentY, 0, scrollableDist);
			}

			var contentsRectTransform = _scrollContentsObj.transform as RectTransform;

			var initialScrollY = contentsRectTransform.anchoredPosition.y;
			var scrollDelta = Mathf.Abs (targetScrollY - initialScrollY);

			var minimumTime = 0.5f;
			var maximumTime = 2.0f;
			var speedAtMaximum = 400.0f;

			var anim2Seconds = Mathf.Clamp (minimumTime + scrollDelta / speedAtMaximum, minimumTime, maximumTime);
			anim2Seconds *= textSpeedJuice;
			// The second callback re-enables the scroll rect that AnimateLayout disabled.
			_animatableContents.Animate (anim2Seconds, () => {
				contentsRectTransform.anchoredPosition = new Vector2 (0, targetScrollY);
				RefreshContentHeight ();
			}, () => {
				_scrollRect.enabled = true;
			});


			_panelLayoutController.AnimateExpansion (anim2Seconds);

		}

		/// <summary>
		/// Disables user scrolling and forces a canvas update. It then queues two text-layout
		/// passes and the scroll-and-expand step, which Update runs in separate consecutive frames.
		/// </summary>
		public void AnimateLayout(bool forceScrollToVeryBottom) {
			_scrollRect.enabled = false;

			Canvas.ForceUpdateCanvases ();

			Defer (AnimateTextLayout);
			Defer (AnimateTextLayout);

			Defer (() => {
				AutoScrollAndExpandPanel(forceScrollToVeryBottom);
			});
		}

		/// <summary>
		/// Sets the scroll contents' height to the text layout's minimum height, keeping the width.
		/// </summary>
		private void RefreshContentHeight() {
			var contentHeight = UnityEngine.UI.LayoutUtility.GetMinHeight (_textLayoutController.transform as RectTransform);
			var scrollContentsRectTransform = _scrollContentsObj.transform as RectTransform;

			var scrollContentsSize = scrollContentsRectTransform.sizeDelta;
			scrollContentsSize.y = contentHeight;
			scrollContentsRectTransform.sizeDelta = scrollContentsSize;
		}

		/// <summary>
		/// Each frame this updates the content height, runs one deferred action, updates the scroll
		/// indicator and handles keyboard choice input.
		/// </summary>
		public void Update() {

			RefreshContentHeight ();

			if (_actionQueue != null && _actionQueue.Count > 0) {
				var action = _actionQueue[0];
				_actionQueue.RemoveAt(0);
				action ();
			}

			var isContentTransient = _animatableContents.animating || this.isContentTransisioning;

			var scrollableDistance = ScrollRectX.GetScrollableDistance (_scrollRect);
			var contentIsScrollable = scrollableDistance.y > 10.0f;
			// Visible when more than 10 px can scroll, the view is over 10 px from the bottom, and
			// either nothing is moving or fading, or 3 s have passed since content was added. E.g.
			// 500 px scrollable needs a normalized position above 0.02.
			_scrollIndicator.visible =
				contentIsScrollable 
				&& _scrollRect.verticalNormalizedPosition > 10.0f/scrollableDistance.y
				&& (!isContentTransient || timeSinceLastContentAdded > 3.0f);

			if (EventSystem.current != null) {
				// When no choice is selected, Down selects the first choice and Up the last.
				if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow)) {
					var selected = EventSystem.current.currentSelectedGameObject;
					if (selected == null || 
						selected.GetComponent<StoryChoiceElement>() == null) 
					{
						if (_contentChoiceElements.Count > 0) {
							var index = Input.GetKeyUp(KeyCode.DownArrow) ? 0 : _contentChoiceElements.Count-1;
							EventSystem.current.SetSelectedGameObject(_contentChoiceElements[index].gameObject);
						}
					}
				}
			}
			// Number key i picks choice index i-1.
			for(int i = 1; i <= _contentChoiceElements.Count; ++i) {
				if (Input.GetKeyUp(i.ToString())) {
					var choice = i - 1;
					OnChoiceSelected (choice);
				}
			}
		}

		/// <summary>
		/// Time.time of the last content change, used for the scroll indicator's 3 s wait.
		/// </summary>
		float _timeLastContentAdded;

		/// <summary>
		/// The last choice's sentence when choices exist, otherwise the last flow element, or null.
		/// </summary>
		StoryViewElement lastStoryViewElement {
			get {
				StoryViewElement lastElement = null;

				if (_contentChoiceElements.Count > 0) {
					lastElement = _contentChoiceElements.Last().sentenceElement;
				} else if (_contentFlowElements.Count > 0) {
					lastElement = _contentFlowElements.Last();
				}

				return lastElement;
			}
		}

		/// <summary>
		/// True while the last element's alpha is below 0.8; false when there are no elements.
		/// </summary>
		bool isContentTransisioning {
			get {
				var lastElement = lastStoryViewElement;
				
				return lastElement ? lastElement.alpha < 0.8f : false;
			}
		}

		RectTransform scrollContentsRect {
			get {
				return _scrollContentsObj.transform as RectTransform;
			}
		}

		float timeSinceLastContentAdded {
			get {
				return Time.time - _timeLastContentAdded;
			}
		}
	}
}
