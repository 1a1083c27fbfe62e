using System.Collections.Generic;
using Game.Conversation;
using GameData.Clues;
using GameResources.Conversation;
using GameResources.Items;
using GameResources.MapData;

namespace GameViews.Converse
{
	/// <summary>
	/// A conversation with one cast member on a journey. The player can ask about cities (the
	/// journey's destination and the places reached from it), follow links between cities to ask
	/// about routes, let the character speak (their remarks from the cast data, with the
	/// player's responses) and show items from the luggage. What the character tells becomes a
	/// clue for the player; the player remembers what was said with each character, so topics,
	/// facts, items and routes already covered are not offered again. After kMaxExchanges
	/// exchanges, or when nothing is left to say, only goodbye remains.
	///
	/// Remarks come from the cast member's questionsAndAnswers: each group is the remark, then
	/// any number of (response, player's line, character's reply) triples.
	/// </summary>
	public class CharacterConversation : IConversation
	{
		const int kMaxExchanges = 4;
		const int kMaxTopics = 3;
		const int kMaxLinks = 2;
		const int kMaxItems = 2;

		readonly ICastMember _character;
		readonly IJourneyInfo _journey;

		int _exchanges;
		ICityInfo _cityForLinks;
		IList<ConversationTopic> _responsesOffered;

		List<ConversationTopic> _topics = new List<ConversationTopic>();
		List<ConverseLink> _links = new List<ConverseLink>();
		List<IItem> _items = new List<IItem>();
		HashSet<ConverseLink> _linksUsed = new HashSet<ConverseLink>();

		public string playerDialog { get; private set; }
		public string characterDialog { get; private set; }
		public string subHeading { get; private set; }
		public bool talkingToFogg { get { return _character.isFogg; } }

		public IList<IItem> itemButtonsForUI { get { return _items.AsReadOnly(); } }
		public IList<ConversationTopic> topicsForUI { get { return _topics.AsReadOnly(); } }
		public IList<ConverseLink> linksForUI { get { return _links.AsReadOnly(); } }

		public string goodbyeForUI {
			get { return talkingToFogg ? "Thank you, Monsieur." : "Good day to you."; }
		}

		public bool conversationIsDone {
			get { return _exchanges >= kMaxExchanges || (_topics.Count == 0 && _links.Count == 0 && _items.Count == 0); }
		}

		public CharacterConversation(ICastMember character, IJourneyInfo journey)
		{
			_character = character;
			_journey = journey;

			player.RecordHaveSpokenToCharacter(character);

			playerDialog = "";
			characterDialog = character.salute;
			subHeading = character.address;

			RefreshOptions();
		}

		public void ContinueWithTopic(ConversationTopic topic)
		{
			player.ConversationPlayedTopicWithCharacter(topic, _character);
			_responsesOffered = null;

			switch (topic.categoryType) {
				case ConversationTopic.CategoryType.City:
					playerDialog = "What can you tell me of " + topic.city.displayName + "?";
					characterDialog = SpeechAboutCity(topic.city);
					_cityForLinks = topic.city;
					break;
				case ConversationTopic.CategoryType.NPCRemark:
					playerDialog = "";
					characterDialog = topic.NPCreply;
					_responsesOffered = topic.responses;
					break;
				default:
					playerDialog = topic.PPline != null ? topic.PPline : topic.subject;
					characterDialog = topic.NPCreply != null ? topic.NPCreply : "";
					break;
			}

			_exchanges++;
			RefreshOptions();
		}

		/// <summary>
		/// A route the player already knows just moves the talk on to the target city. Otherwise
		/// the character is asked about the route: they tell of the journey if there is one, or
		/// say there is none, which the player remembers.
		/// </summary>
		public void ContinueWithLink(ConverseLink link)
		{
			_linksUsed.Add(link);

			if (link.knownJourney) {
				ContinueWithTopic(link.targetConversationTopic);
				return;
			}

			ICityInfo from = link.sourceConversationTopic.city;
			ICityInfo to = link.targetConversationTopic.city;
			playerDialog = "Is there a way from " + from.displayName + " to " + to.displayName + "?";

			IJourneyInfo journey = from.GetOutboundJourneyTo(to);
			Clue clue = journey != null ? gameData.clueGeneration.ClueAboutJourney(journey, player.CluesForCity(from), _character.name) : null;
			if (clue != null) {
				player.AddClue(clue);
				characterDialog = clue.StatementInContext(Clue.ClueContextType.SpeechAboutTransport);
			}
			else {
				player.RecordConversationLinkDoesNotHaveJourney(link);
				characterDialog = "Not that I know of.";
			}

			_responsesOffered = null;
			_exchanges++;
			RefreshOptions();
		}

		/// <summary>
		/// The character says where the item would sell well, if the player would profit there.
		/// </summary>
		public void UseItemInConversation(IItem item)
		{
			player.ItemUsedByNPC(item, _character);
			playerDialog = "What do you make of this " + item.displayName + "?";

			ICityInfo valuableAt = null;
			foreach (var journey in _journey.destinationCity.outboundJourneys) {
				if (player.ItemsWorthSellingIn(journey.destinationCity, Game.Player.GenerousCriteria.Generous).Contains(item)) {
					valuableAt = journey.destinationCity;
					break;
				}
			}

			if (valuableAt != null) {
				Clue clue = Clue.CreateClueForPreciousItemAvailableItemAtCity(item, valuableAt);
				player.AddClue(clue);
				characterDialog = clue.StatementInContext(Clue.ClueContextType.SpeechAboutCity);
			}
			else {
				characterDialog = "A fine " + item.displayName + ", but I could not say where it would fetch a good price.";
			}

			_responsesOffered = null;
			_exchanges++;
			RefreshOptions();
		}

		string SpeechAboutCity(ICityInfo city)
		{
			Clue clue = gameData.clueGeneration.ClueAboutCity(city, player.CluesForCity(city), _character.name);
			if (clue == null) {
				return "I know little of " + city.displayName + ", I am afraid.";
			}

			if (clue.clueType == Clue.ClueType.CityFact) {
				player.ConversationPlayedFactWithCharacter(clue.text, _character);
			}
			player.AddClue(clue);
			return clue.StatementInContext(Clue.ClueContextType.SpeechAboutCity);
		}

		void RefreshOptions()
		{
			_topics.Clear();
			_links.Clear();
			_items.Clear();

			if (_exchanges >= kMaxExchanges) {
				return;
			}

			// The player's responses to a remark are the only options until one is picked.
			if (_responsesOffered != null && _responsesOffered.Count > 0) {
				_topics.AddRange(_responsesOffered);
				return;
			}

			foreach (var topic in CandidateTopics()) {
				if (_topics.Count >= kMaxTopics) break;
				if (!player.ConversationHasPlayedTopicWithCharacter(topic, _character)) {
					_topics.Add(topic);
				}
			}

			if (_cityForLinks != null) {
				foreach (var link in CandidateLinksFrom(_cityForLinks)) {
					if (_links.Count >= kMaxLinks) break;
					_links.Add(link);
				}
			}

			foreach (var suitcase in player.suitcases) {
				foreach (var inventoryItem in suitcase.contents) {
					var item = inventoryItem.item;
					if (_items.Count < kMaxItems && !_items.Contains(item) && player.ItemIsAvailableForUseByNPC(item, _character)) {
						_items.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// The character's remarks first, then the journey's destination and the places its
		/// journeys go to.
		/// </summary>
		IEnumerable<ConversationTopic> CandidateTopics()
		{
			var remarks = _character.questionsAndAnswers;
			if (remarks != null) {
				foreach (var group in remarks) {
					if (group.Count == 0) continue;

					var responses = new List<ConversationTopic>();
					for (int i = 1; i + 2 < group.Count; i += 3) {
						responses.Add(ConversationTopic.ResponseToNPC(group[i], group[i + 1], group[i + 2], false));
					}
					yield return ConversationTopic.ConversationCategoryNPCRemark(group[0], responses);
				}
			}

			var destination = _journey.destinationCity;
			yield return ConversationTopic.MakeCityTopicAboutCity(destination);
			foreach (var journey in destination.outboundJourneys) {
				yield return ConversationTopic.MakeCityTopicAboutCity(journey.destinationCity);
			}
		}

		/// <summary>
		/// Routes from the city to the nearest other cities, whether a journey is known to exist or
		/// not, leaving out those already asked about and those known to have no journey.
		/// </summary>
		IEnumerable<ConverseLink> CandidateLinksFrom(ICityInfo city)
		{
			var notToUse = player.ConversationLinksNotToUse();
			var knownJourneys = player.visibleJourneysWorldwide;

			var targets = new List<ICityInfo>();
			foreach (var other in mapData.cities.Values) {
				if (other != city && !other.isWaypoint && !other.isFakeCity) {
					targets.Add(other);
				}
			}
			targets.Sort((a, b) => city.DistanceFrom(a).CompareTo(city.DistanceFrom(b)));

			var sourceTopic = ConversationTopic.MakeCityTopicAboutCity(city);
			foreach (var target in targets) {
				var journey = city.GetOutboundJourneyTo(target);
				bool known = journey != null && knownJourneys.Contains(journey);
				var link = ConverseLink.CreateLinkBetweenConversationTopics(sourceTopic, ConversationTopic.MakeCityTopicAboutCity(target), known);
				if (!notToUse.Contains(link) && !_linksUsed.Contains(link)) {
					yield return link;
				}
			}
		}

		static Game.Player.IPlayer player { get { return Game.Static.player; } }
		static GameData.IGameData gameData { get { return GameData.Static.gameData; } }
		static IMapData mapData { get { return GameResources.Static.mapData; } }
	}
}
