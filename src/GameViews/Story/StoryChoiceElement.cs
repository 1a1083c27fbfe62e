using UnityEngine;
using UnityEngine.EventSystems;

namespace GameViews.Story {
	/// <summary>
	/// One choice under the story text. It carries its sentence (a StorySentenceElement on the
	/// same object); clicking it picks the choice. Once picked it can morph into the next
	/// sentence of the story, after which it is laid out and read as ordinary text.
	/// </summary>
	public class StoryChoiceElement : MonoBehaviour, IPointerClickHandler {
		private StorySentenceElement _sentenceElement;

		public StoryViewContents storyViewContents { private get; set; }

		public int choiceIndex { private get; set; }

		public StorySentenceElement sentenceElement {
			get {
				if (_sentenceElement == null) {
					_sentenceElement = GetComponent<StorySentenceElement>();
				}
				return _sentenceElement;
			}
		}

		/// <summary>
		/// Turns the picked choice into a sentence that fades in again from now. Disabling this
		/// component makes the layout treat the object as a sentence, not a choice.
		/// </summary>
		public void MorphToSentence(string sentence) {
			enabled = false;

			sentenceElement.pulsing = false;
			sentenceElement.text = sentence;
			sentenceElement.fadeStartTime = 0;
			sentenceElement.RestartFade();
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (enabled) {
				storyViewContents.OnChoiceSelected(choiceIndex);
			}
		}
	}
}
