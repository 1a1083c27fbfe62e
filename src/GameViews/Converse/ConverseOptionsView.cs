using System.Collections.Generic;
using Game.Conversation;
using GameResources.Items;
using TMPro;
using UnityEngine;

namespace GameViews.Converse
{
	/// <summary>
	/// The player's options in a conversation: a button per topic and per route (link buttons;
	/// a topic is shown as a link from the topic to itself), a button per item, and the goodbye
	/// button. Hovering a button shows its info text. Picks are passed on to the conversation
	/// view.
	/// </summary>
	public class ConverseOptionsView : MonoBehaviour
	{
		public ConversationView conversationView;

		public LinkConversationOptionButton linkButtonPrefab;
		public ItemConversationOptionButton itemButtonPrefab;
		public Transform optionsContainer;

		public TMP_Text infoText;
		public TMP_Text goodbyeText;

		private List<ConversationOptionButton> _buttons = new List<ConversationOptionButton>();
		private Dictionary<ConversationOptionButton, ConversationTopic> _topicsForButtons = new Dictionary<ConversationOptionButton, ConversationTopic>();

		public void SetInfoText(string text)
		{
			infoText.text = text;
		}

		/// <summary>
		/// Replaces the buttons with the conversation's current options. When the conversation
		/// is done, only goodbye is left.
		/// </summary>
		public void SetOptions(IConversation conversation)
		{
			ClearOptions();
			SetInfoText("");

			goodbyeText.text = conversation.goodbyeForUI;

			if (conversation.conversationIsDone) {
				return;
			}

			foreach (var topic in conversation.topicsForUI) {
				var button = AddLinkButton(ConverseLink.CreateLinkBetweenConversationTopics(topic, null, true));
				_topicsForButtons[button] = topic;
			}

			foreach (var link in conversation.linksForUI) {
				AddLinkButton(link);
			}

			foreach (var item in conversation.itemButtonsForUI) {
				var button = Instantiate(itemButtonPrefab);
				button.transform.SetParentKeepingLocalTransform(optionsContainer);
				button.optionsView = this;
				button.item = item;
				AddButton(button);
			}
		}

		public void ClearOptions()
		{
			foreach (var button in _buttons) {
				button.OnClick -= HandleOnClickOption;
				button.transform.SetParent(null);
				Destroy(button.gameObject);
			}
			_buttons.Clear();
			_topicsForButtons.Clear();
		}

		public void OnClickedGoodbye()
		{
			conversationView.Exit();
		}

		LinkConversationOptionButton AddLinkButton(ConverseLink link)
		{
			var button = Instantiate(linkButtonPrefab);
			button.transform.SetParentKeepingLocalTransform(optionsContainer);
			// The link setter reads optionsView for its info text, so it is set first.
			button.optionsView = this;
			button.link = link;
			AddButton(button);
			return button;
		}

		void AddButton(ConversationOptionButton button)
		{
			button.OnClick += HandleOnClickOption;
			_buttons.Add(button);
		}

		void HandleOnClickOption(ConversationOptionButton option)
		{
			ConversationTopic topic;
			if (_topicsForButtons.TryGetValue(option, out topic)) {
				conversationView.ChooseTopic(topic);
				return;
			}

			var linkButton = option as LinkConversationOptionButton;
			if (linkButton != null) {
				conversationView.ChooseLink(linkButton.link);
				return;
			}

			var itemButton = option as ItemConversationOptionButton;
			if (itemButton != null) {
				conversationView.ChooseItem(itemButton.item);
			}
		}
	}
}
