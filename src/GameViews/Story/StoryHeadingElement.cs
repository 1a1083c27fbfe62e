using TMPro;
using UnityEngine;

namespace GameViews.Story {
	/// <summary>
	/// A heading in the story text, such as a newspaper's title or headline; the prefab chosen
	/// gives its style.
	/// </summary>
	public class StoryHeadingElement : StoryViewElement {
		public TMP_Text textComponent;

		public Color color {
			set {
				if (textComponent != null) {
					textComponent.color = value;
				}
			}
		}
	}
}
