using System.Collections.Generic;
using Teltedor;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Story {
	/// <summary>
	/// Runs the story from a knot and shows it through the StoryViewContents on the same object:
	/// each chunk's text (custom content turned into headings and clue text), then its options
	/// as choices. A picked choice continues the story from the option's link. A chunk without
	/// options ends the section: the continue button appears and StoryViewDidFinishStorySection is
	/// raised (the continue button itself raises StoryViewDidComplete).
	/// Shown and hidden by the Animator on StoryViewCanvas/StoryView.
	/// </summary>
	public class StoryView : ShowHideViewUsingAnimatorBase, IStoryView {
		private static readonly int kAnimatorUseRotationTransitionInParameterNameHash = Animator.StringToHash("UseRotationTransitionIn");

		/// <summary>
		/// Option userInfo key whose true value marks an option that continues the sentence.
		/// </summary>
		const string kOptionInlineKey = "inline";

		[SerializeField]
		private Teltedor.Story _story;

		public int fontSize = 24;

		public Image panelBackground;

		public Color defaultTextColor = new Color(0.2f, 0.16f, 0.12f, 1f);
		public Color defaultPanelColor = new Color(0.96f, 0.93f, 0.85f, 1f);
		public Color prologueTextColor = Color.white;
		public Color prologuePanelColor = new Color(0f, 0f, 0f, 0f);
		public Color whiteTextColor = Color.black;
		public Color whitePanelColor = Color.white;

		private StoryViewContents _contents;
		private StoryChunk _currentChunk;
		private bool _hasStory;
		private bool _useRotationTransitionIn;

		/// <summary>
		/// The story set in the scene, or else the game's story.
		/// </summary>
		public Teltedor.Story story {
			get { return _story != null ? _story : Game.Static.story; }
		}

		public bool hasStory {
			get { return _hasStory; }
		}

		public string currentText {
			get { return _contents.currentText; }
		}

		public bool useRotationTransitionIn {
			get { return _useRotationTransitionIn; }
			set {
				_useRotationTransitionIn = value;
				showHideAnimator.SetBool(kAnimatorUseRotationTransitionInParameterNameHash, value);
			}
		}

		/// <summary>
		/// A null knot shows the story's latest chunk again (a story left in progress).
		/// </summary>
		public void SetupStory(string knot, StorySkin skin) {
			ApplySkin(skin);
			_hasStory = true;

			if (knot != null) {
				ShowChunk(story.ContinueFrom(knot), false, true);
			}
			else {
				ShowChunk(story.state.LatestChunk, false, false);
			}
		}

		public void ClearStory() {
			_contents.Clear();
			_currentChunk = null;
			_hasStory = false;
		}

		public void EnableDebugFastMode() {
			_contents.debugFastMode = true;
		}

		/// <summary>
		/// Called by the contents when a choice is picked.
		/// </summary>
		public void OnChoiceSelected(int choiceIndex) {
			StoryOption option = _currentChunk.Options[choiceIndex];
			ShowChunk(story.ContinueFrom(option.linkPath), OptionIsInline(option), true);
		}

		void ApplySkin(StorySkin skin) {
			Color textColor = defaultTextColor;
			Color panelColor = defaultPanelColor;
			if (skin == StorySkin.Prologue) {
				textColor = prologueTextColor;
				panelColor = prologuePanelColor;
			}
			else if (skin == StorySkin.White) {
				textColor = whiteTextColor;
				panelColor = whitePanelColor;
			}

			_contents.color = textColor;
			_contents.fontSize = fontSize;
			if (panelBackground != null) {
				panelBackground.color = panelColor;
			}
		}

		/// <summary>
		/// A chunk that is null (its knot was not found) is shown as the end of the section.
		/// </summary>
		void ShowChunk(StoryChunk chunk, bool startingInline, bool newlyRun) {
			_currentChunk = chunk;

			IList<object> contentObjects = chunk != null ? ContentObjectsForChunk(chunk, newlyRun) : new List<object>();
			_contents.ConfirmContentObjects(contentObjects, startingInline);

			List<StoryOption> options = chunk != null ? chunk.Options : null;
			if (options != null && options.Count > 0) {
				var titles = new List<string>(options.Count);
				var inline = new bool[options.Count];
				for (int i = 0; i < options.Count; i++) {
					titles.Add(options[i].title);
					inline[i] = OptionIsInline(options[i]);
				}
				_contents.SetChoices(titles, inline);
			}
			else {
				// The picked choice, if any, was kept for the morph; the rest go now.
				_contents.RemoveChoices();
				_contents.AddContinueButton();
				DynamicEvent.Raise("StoryViewDidFinishStorySection");
			}

			_contents.AnimateLayout(false);
		}

		static bool OptionIsInline(StoryOption option) {
			object inline;
			return option.userInfo != null && option.userInfo.TryGetValue(kOptionInlineKey, out inline) && inline is bool && (bool)inline;
		}

		/// <summary>
		/// Turns the chunk's content into what the contents show: each line of text becomes a
		/// sentence; a NextHeadingStyle makes the text after it a heading in that style; a clue
		/// insert becomes its text, and its clue is given to the player when the chunk has just
		/// been run (not when an old chunk is shown again).
		/// </summary>
		IList<object> ContentObjectsForChunk(StoryChunk chunk, bool newlyRun) {
			var contentObjects = new List<object>();
			string headingStyle = null;

			foreach (object content in chunk.Content) {
				var nextHeadingStyle = content as NextHeadingStyle;
				if (nextHeadingStyle != null) {
					headingStyle = nextHeadingStyle.styleName;
					continue;
				}

				string text = content as string;

				var clueInsert = content as InsertClueFromGenericLocal;
				if (clueInsert != null) {
					text = clueInsert.generatedText;
					if (newlyRun && clueInsert.generatedClue != null && Game.Static.player != null) {
						Game.Static.player.AddClue(clueInsert.generatedClue);
					}
				}

				if (text == null) {
					continue;
				}

				if (headingStyle != null) {
					contentObjects.Add(new StoryHeading(text.Trim(), headingStyle));
					headingStyle = null;
					continue;
				}

				foreach (string line in text.Split('\n')) {
					string sentence = line.Trim();
					if (sentence.Length > 0) {
						contentObjects.Add(sentence);
					}
				}
			}

			return contentObjects;
		}

		void Awake() {
			_contents = GetComponent<StoryViewContents>();
			showHideAnimator = gameObject.FindChildWithName("StoryViewCanvas").FindChildWithName("StoryView").GetComponent<Animator>();

			isShown = false;
		}
	}
}
