using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using GameResources.Items;
using GameResources.MapData;
using Utils;

namespace Game.Conversation {

	/// <summary>
	/// Internal history of which conversation topics have already been used during
	/// a single conversation session between the player and a single NPC.
	/// 
	/// Historical topics will be discarded when no longer needed, at which point
	/// a new ConversationHistory object will be created.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ConversationHistory {

		/// <summary>
		/// Only [JsonProperty] members persist; the item set is saved indirectly through
		/// usedItemNames.
		/// </summary>
		[JsonProperty] private HashSet<ConversationTopic> _usedTopics = new HashSet<ConversationTopic>();
		[JsonProperty] private HashSet<string> _usedFacts = new HashSet<string>();
        
		// Items are serialised by name through usedItemNames
        private HashSet<IItem> _usedItems = new HashSet<IItem>();



		/// <summary>
		/// Items are saved by name and looked up again in itemData on load, so every saved name
		/// must still exist there.
		/// </summary>
		[JsonProperty]
        private HashSet<string> usedItemNames { 

            // custom setter as IItems not serialisable..
            get {
                HashSet<string> names = new HashSet<string>();
                foreach( var item in _usedItems ) {
                    names.Add( item.name );
                }
                return names;
            }

            set {
                // The setter replaces the whole set rather than merging with items already held.
                _usedItems.Clear();
                foreach( var itemName in value ) {
                    IItem item = itemData.items[itemName];

                    _usedItems.Add( item );
                }
            }
        }


        public ICollection<ConversationTopic> usedTopics {get { return _usedTopics.AsReadOnly(); } }
		public bool hasSpokenTo { get; set; } = false;

		public ICollection<string> usedFacts {get { return _usedFacts.AsReadOnly(); } }
		public ICollection<IItem> usedItems {get { return _usedItems.AsReadOnly(); } }

		/// <summary>
		/// Use topic, preventing it from coming up multiple times in conversation
		/// </summary>
		public void AddUsedTopic(ConversationTopic topic) {
			_usedTopics.Add(topic);
		}

		/// <summary>
		/// Remove an already-used topic, eg. when approaching a follow-up conversation
		/// which allows previously-seen topics to be seen again 
		/// </summary>
		public void RemoveUsedTopic(ConversationTopic topic) {
			_usedTopics.Remove(topic);
		}

		public void AddUsedFact(string fact) {
			_usedFacts.Add(fact);
		}

		public void RemoveUsedFact(string fact) {
			_usedFacts.Remove(fact);
		}

		public void AddUsedItem(IItem item) {
			_usedItems.Add(item);
			
		}
		
		public void RemoveUsedItem(IItem item) {
			_usedItems.Remove(item);
			
		}


        // static public stuff -->
        static IItemData itemData { get { return GameResources.Static.itemData; } }
        // <-- static public stuff
    }

	/// <summary>
	/// A request: "I want to talk about ___". When alerted of this request, the conversation manager must reply with a ConverseLink.
	/// These can form a tree graph of possible conversation Categories, allowing the player to discover more subjects to talk about.
	/// 
	/// The ConverseLinks are returned by the conversation manager (which can calculate what conversation links are available),
	/// have their prompts displayed in the view, have callbacks registered, and are invoked when they're available to interact with.
	/// 
	/// Their callbacks invoke perform<...> methods in the conversation manager, which then create Conversation Categories (reply from the manager -> new prompt to be displayed), 
	/// grafted onto their parent (the user's prompt they selected), which could be the end of the line. 
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    public class ConversationTopic : IEquatable<ConversationTopic> {

		[JsonProperty] private string _subject;
		[JsonProperty] private string _PPline;
		[JsonProperty] private string _NPCreply;
		[JsonProperty] private CategoryType _categoryType;
		[JsonProperty] private bool _statBoost;
        [JsonProperty] private IList<ConversationTopic> _responses;

		static public ConversationTopic MakeCityTopicAboutCity(ICityInfo city) {
			return new ConversationTopic(city.name, CategoryType.City);
		}

		static public ConversationTopic GoodbyeTopicWithText(string goodbyeText) {
			return new ConversationTopic(goodbyeText, CategoryType.Goodbye);
		}

		static public ConversationTopic FoggTopicWithSubject(string subject) {
			return new ConversationTopic(subject, CategoryType.FoggConversation);
		}

		static public ConversationTopic ConversationCategoryNPCRemark(string remarkText, IList<ConversationTopic> responses) {
			// Every NPC remark has the subject "...", so remarks differ in equality only by their
			// reply text.
			return new ConversationTopic("...", CategoryType.NPCRemark) {NPCreply = remarkText, responses = responses};
		}

		static public ConversationTopic ResponseToNPC(string reply, string PPline, string NPCreply, bool winStatBoost) {
			return new ConversationTopic(reply, CategoryType.NPCResponse) {PPline = PPline, NPCreply = NPCreply, statBoost = winStatBoost};
		}


		public string subject { get { return _subject; } }
		
		public enum CategoryType {
			City,
			Goodbye,
			FoggConversation,
			NPCRemark,
			NPCResponse,
		}

		public string displayName {
			get {
				if (city != null) {
					return city.displayName;
				}
				return subject;
			}
		}
		public CategoryType categoryType {get { return _categoryType; }}
		/// <summary>
		/// Only City topics resolve a city, and the subject must be a key in mapData.cities.
		/// </summary>
		public ICityInfo city { get { return categoryType == CategoryType.City ? GameResources.Static.mapData.cities[subject] : null; } }

		public bool statBoost {get { return _statBoost; } private set { _statBoost = value; } }

		public string PPline {get { return _PPline; } private set { _PPline = value; } }
		public string NPCreply {get { return _NPCreply; } private set { _NPCreply = value; } }

		public IList<ConversationTopic> responses {get { return _responses; } private set { _responses = value; }}

		private bool isNPCRemark {get { return categoryType == CategoryType.NPCRemark || categoryType == CategoryType.NPCResponse;}}



		/// <summary>
		/// Parameterless constructor for JSON deserialisation.
		/// </summary>
		public ConversationTopic() {}
		
		private ConversationTopic(string subject, CategoryType categoryType) {
			_subject = subject;
			_categoryType = categoryType;
		}

		
        
        #region EqualityHelpers

		/// <summary>
		/// Equality ignores PPline, statBoost and responses. Two responses with the same subject,
		/// type and reply count as one topic inside a HashSet.
		/// </summary>
		public override bool Equals(object obj) { return obj is ConversationTopic && Equals((ConversationTopic) obj); }
		public bool Equals(ConversationTopic other) { 
			// A null argument throws here because its method is called directly.
			return other.GenerateNameForComparison() == GenerateNameForComparison(); 
		}
		public override int GetHashCode() {
			return GenerateNameForComparison().GetHashCode();
		}
		string GenerateNameForComparison() {
			// Subject, numeric category and reply are joined with no separator, so different parts
			// can in some cases produce the same key.
			return _subject + ((int) _categoryType) + (_NPCreply != null ? _NPCreply : "");
		}

        #endregion

    }


	/// <summary>
	/// A link from a source topic to an optional target. When there is no target, the list holds
	/// only the source.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ConverseLink : IEquatable<ConverseLink> {

		[JsonProperty] private List<ConversationTopic> _conversationTopics;
		[JsonProperty] private bool _knownJourney;

		static public ConverseLink CreateLinkBetweenConversationTopics(ConversationTopic sourceTopic, ConversationTopic targetTopic, bool journeyKnown) {
			var link = new ConverseLink();
			link._knownJourney = journeyKnown;
			
			if (targetTopic != null) {
				link._conversationTopics = new List<ConversationTopic> {sourceTopic, targetTopic};
			}
			else {
				link._conversationTopics = new List<ConversationTopic> {sourceTopic};
			}
			return link;
		}

		public IList<ConversationTopic> conversationTopics { get { return _conversationTopics.AsReadOnly(); } }
		public bool knownJourney { get { return _knownJourney; } }

		public ConversationTopic sourceConversationTopic { get { return conversationTopics[0]; } }
		/// <summary>
		/// Example: with one topic the index is Min(1, 0) = 0, so the target falls back to the
		/// source.
		/// </summary>
		public ConversationTopic targetConversationTopic { get { return conversationTopics[UnityEngine.Mathf.Min(1, conversationTopics.Count - 1)]; } }

		#region EqualityHelpers

		public override bool Equals(object obj) { return obj is ConverseLink && Equals((ConverseLink) obj); }
		public bool Equals(ConverseLink other) { 
			return other.GenerateNameForComparison() == GenerateNameForComparison(); 
		}
		public override int GetHashCode() {
			return GenerateNameForComparison().GetHashCode();
		}
		/// <summary>
		/// Only subjects are compared; category, reply and knownJourney play no part in link
		/// equality.
		/// </summary>
		string GenerateNameForComparison() {
			if (conversationTopics.Count == 1) {
				return $" -> {conversationTopics[0].subject}";
			}
			return $"{conversationTopics[0].subject} -> {conversationTopics[1].subject}";
		}


		#endregion


		public ConverseLink() {}
	}

}
