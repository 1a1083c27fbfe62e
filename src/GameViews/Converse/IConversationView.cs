using GameResources.Conversation;
using GameResources.MapData;

namespace GameViews.Converse {
	/// <summary>
	/// The conversation panel for talking to a character on a journey.
	/// </summary>
	public interface IConversationView : IShowHideView {
		void StartConversationWithCharacterOnJourney(ICastMember character, IJourneyInfo journey);
	}
}
