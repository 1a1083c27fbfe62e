using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Converse
{
	/// <summary>
	/// The picture of the character being talked to, placed as its placement data says: sprite,
	/// scale, offset and pivot. No data hides the picture.
	/// </summary>
	public class ConversationCharacter : MonoBehaviour
	{
		public Image image;

		void Awake()
		{
			if (image == null) {
				image = GetComponent<Image>();
			}
		}

		public void SetImage(ConversationCharacterData characterData)
		{
			if (characterData == null) {
				image.enabled = false;
				return;
			}

			image.enabled = true;
			image.sprite = characterData.sprite;

			var rectTransform = image.rectTransform;
			rectTransform.pivot = characterData.pivot;
			rectTransform.anchoredPosition = characterData.offset;
			rectTransform.localScale = new Vector3(characterData.scaleFactor, characterData.scaleFactor, 1f);
		}
	}
}
