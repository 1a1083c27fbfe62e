using Game.Conversation;
using GameResources.Conversation;
using GameResources.Items;
using GameResources.MapData;
using TMPro;
using UnityEngine;

namespace GameViews.Converse
{
	/// <summary>
	/// The conversation panel: the character's picture and name, what each side last said, and
	/// the player's options. Starting a conversation shows the view; goodbye asks the game to end
	/// it (ConverseViewControllerRequestedExit), which hides the view. Shown and hidden by the
	/// Animator on ConversationViewCanvas/ConversationView.
	/// </summary>
	public class ConversationView : ShowHideViewUsingAnimatorBase, IConversationView
	{
		public ConversationCharacter characterImage;
		public TMP_Text characterNameText;
		public TMP_Text subHeadingText;
		public TMP_Text characterDialogText;
		public TMP_Text playerDialogText;
		public ConverseOptionsView optionsView;

		private ICastMember _character;
		private IConversation _conversation;

		public string characterName {
			get { return _character != null ? _character.name : ""; }
		}

		public void StartConversationWithCharacterOnJourney(ICastMember character, IJourneyInfo journey)
		{
			_character = character;
			_conversation = new CharacterConversation(character, journey);

			characterImage.SetImage(character.characterImage);
			characterNameText.text = character.name;

			Refresh();

			isShown = true;
		}

		public void ChooseTopic(ConversationTopic topic)
		{
			PlayClickSFX();
			_conversation.ContinueWithTopic(topic);
			Refresh();
		}

		public void ChooseLink(ConverseLink link)
		{
			PlayClickSFX();
			_conversation.ContinueWithLink(link);
			Refresh();
		}

		public void ChooseItem(IItem item)
		{
			PlayClickSFX();
			_conversation.UseItemInConversation(item);
			Refresh();
		}

		/// <summary>
		/// Only asks; the game hides the view and ends the conversation.
		/// </summary>
		public void Exit()
		{
			PlayClickSFX();
			optionsView.ClearOptions();
			DynamicEvent.Raise("ConverseViewControllerRequestedExit");
		}

		void Refresh()
		{
			subHeadingText.text = _conversation.subHeading;
			characterDialogText.text = _conversation.characterDialog;
			playerDialogText.text = _conversation.playerDialog;
			optionsView.SetOptions(_conversation);
		}

		void PlayClickSFX()
		{
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
		}

		void Awake()
		{
			showHideAnimator = gameObject.FindChildWithName("ConversationViewCanvas").FindChildWithName("ConversationView").GetComponent<Animator>();

			isShown = false;
		}
	}
}
