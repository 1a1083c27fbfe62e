using System.Collections.ObjectModel;
using GameResources.MapData;

namespace GameResources.Conversation
{
	/// <summary>
	/// A character the player can meet: how they look and greet, what they say, the journeys and
	/// days they travel on, where they depart, and the variable that locks them.
	/// </summary>
	public interface ICastMember
	{
		string name { get; }
		ConversationCharacterData characterImage { get; }
		string address { get; }
		string salute { get; }
		ICityInfo departsAtCity { get; }
		string lockVariable { get; }
		int fromDay { get; }
		int untilDay { get; }
		bool isFogg { get; }
		bool IsOnJourney(IJourneyInfo journey);
		ReadOnlyCollection<ReadOnlyCollection<string>> questionsAndAnswers { get; }
	}
}
