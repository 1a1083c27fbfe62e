/*
 * Loads the cast definition text from Unity resources on Awake, then parses it on a continuation
 * of the map data load task, because each cast member's departure city is looked up in the loaded
 * city table. The continuation fills the tag list and a name-keyed dictionary of CastMember
 * objects, each built from its own JSON block. Tags and cast members are only assigned once that
 * task has run, so readers should wait on hasFinishedLoading or asyncLoadTask. Fogg is built on
 * demand from fixed values rather than read from the data, and character portraits load lazily on
 * first access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;
using Utils.Profiling;
using Resource = Utils.Resource;

using System.Threading.Tasks;

namespace GameResources.Conversation.Impl
{
	public class CastMember: ICastMember
	{
		const string imageFileResourceLocation = "Character Placements";
		
		IConversationData _owner;
		
		string _name;
		string _characterImageFileName;
		ConversationCharacterData _characterImage;
		
		string _address;
		const string _defaultSalute = "Greetings, Passepartout!";
		string _salute;
		
		ICityInfo _departsAtCity;

		string _lockVariable;
		int _fromDay;
		int _untilDay;
		
		ReadOnlyCollection<string> _journeyNames;
		
		ReadOnlyCollection<string> _characterManners;			//list of tags representing manners of character

		ReadOnlyCollection<ReadOnlyCollection<string>> _questionsAndAnswers;	//conversation menus

		public string name	{ get { return _name; } }
		
		public string characterImageFileName { get { return _characterImageFileName; } }

		public ConversationCharacterData characterImage
		{
			get
			{
				LoadCharacterImageIfNecessary();
				return _characterImage;
			}
		}
			
		/// <summary>
		/// Falls back to the character's name when the data gives no address.
		/// </summary>
		public string address	{ get { return _address == null ? name : _address; } }
		public string salute { get { return _salute; } }
			
		public ReadOnlyCollection<String> journeyNames { get { return _journeyNames; } }
		
		public ICityInfo departsAtCity { get { return _departsAtCity; } }	//always null for Fogg
		
		public string lockVariable { get { return _lockVariable; } }      //always null for Fogg
		public int fromDay { get { return _fromDay; } }
		public int untilDay { get { return _untilDay; } }
		
		public bool isFogg { get { return name == "Monsieur Fogg"; } }

		/// <summary>
		/// The global flag makes every character available; otherwise the journey's name must
		/// appear in this character's journey list.
		/// </summary>
		public bool IsOnJourney(IJourneyInfo journey)
		{
			return GlobalDefines.forceConverseAlwaysAvailable || journeyNames.Contains(journey.name);
		}	

        public ReadOnlyCollection<string> characterManner { get { return _characterManners; } }
		
		public ReadOnlyCollection<ReadOnlyCollection<string>> questionsAndAnswers { get { return _questionsAndAnswers; } }		//always null for Fogg
		
		public CastMember(IConversationData owner, string name, JToken data)
		{
			_owner = owner;
			_name = name;
			
			_characterImageFileName = data.ChildAsObject<string>("imageFile");
			
			_address = data.ChildAsObject<string>("address");
			_salute = data.ChildAsObject<string>("salute");
			// Characters with no salute in their data get the shared default greeting.
			if(_salute == null) 
			{ 
				_salute = _defaultSalute;
			}
			
			var departsAt = data.ChildAsObject<string>("departs");
			if (!string.IsNullOrEmpty(departsAt))
			{
				// Resolving the city needs map data already loaded, which is why ConversationData
				// builds cast members only after the map data task.
				_departsAtCity = Static.mapData.cities[departsAt];
			}
			
			_lockVariable = data.ChildAsObject<string>("variable");

			_fromDay = data.ChildAsObject<int>("fromDay");
            _untilDay = data.ChildAsObject<int>("untilDay");

            // The journeys and manner tokens are converted directly, while question and answer
            // data is allowed to be absent.
            ReadJourneysData(data["journeys"]);
			
			ReadMannerData(data["manner"]);
			
			ReadQuestionsAndAnswers(data["questionAndAnswers"]);
		}
		
		void ReadJourneysData(JToken data)
		{
			var journeys = data.ToObject<List<String>>();
			_journeyNames = journeys.AsReadOnly();
		}
		
		void ReadMannerData(JToken data)
		{
			var manners = data.ToObject<List<String>>();
			
			//check the validity of the manner tags
			if(UnityEngine.Debug.isDebugBuild)
			{
				foreach(var manner in manners)
				{
					_owner.tags.Contains(manner);
				}
			}
			
			_characterManners = manners.AsReadOnly();
		}
		
		void ReadQuestionsAndAnswers(JToken data)
		{
			// Absent data yields an empty collection rather than null; each inner list becomes one
			// read-only menu, so [["Q1","A1"],["Q2","A2"]] gives two groups of two strings.
			var questionsAndAnswerGroups = new List<ReadOnlyCollection<string>>();
			
			if(data != null)
			{
				var fullData = data.ToObject<List<List<string>>>();				//untangle the indivual question and answer reply sets
                foreach(var questionsAndAnswersGroup in fullData)
                {
                    questionsAndAnswerGroups.Add(questionsAndAnswersGroup.AsReadOnly());
                }
			}
			
			_questionsAndAnswers = questionsAndAnswerGroups.AsReadOnly();
		}
		
		void LoadCharacterImageIfNecessary()
		{
			// The asset is cached after the first successful load; while the load returns null it
			// is retried on every access.
			if(_characterImage == null)
			{
				_characterImage = Resources.Load<ConversationCharacterData>(characterImagePath);
			}
		}
		
		string characterImagePath { get { return Resource.PathCombine (imageFileResourceLocation, characterImageFileName); } }

		/// <summary>
		/// Returns a new instance on each call, with a fixed image file and fixed manner tags.
		/// </summary>
		public static ICastMember GetFogg()
		{
			return new CastMember("Monsieur Fogg", "fogg", new List<string>{"fogg", "prim", "posh"});
		}
		
		/// <summary>
		/// Sets only name, image file and manners; every other field keeps its default of null or
		/// zero, so Fogg's salute, journeys and day range are unset.
		/// </summary>
		CastMember(string name, string imageFileName, IList<string> manners)
		{
			_name = name;
			_characterImageFileName = imageFileName;
			_characterManners = new ReadOnlyCollection<string>(manners.Clone());
		}
	}
	
	public class ConversationData: MonoBehaviour, IConversationData
	{
		const string conversationDataResourceLocation = "Imported/GameData/cast";
		
		ReadOnlyCollection<string> _tags;
		Dictionary<string, ICastMember> _castMembers;
		
	    Task _asyncLoadTask;

        /// <summary>
        /// IsCompleted is also true when the task faulted or was cancelled, so this reports
        /// completion, not success.
        /// </summary>
        public bool hasFinishedLoading { get { return _asyncLoadTask != null && _asyncLoadTask.IsCompleted; } }
        public Task asyncLoadTask { get { return _asyncLoadTask; } }

        /// <summary>
        /// Each access builds a new object, so two reads never return the same reference.
        /// </summary>
        public ICastMember fogg { get { return CastMember.GetFogg(); } }		//fogg is defined explicitly in this case

        public ReadOnlyCollection<string> tags { get { return _tags; } }
		public Utils.ReadOnlyDictionary<string, ICastMember> castMembers { get { return _castMembers.AsReadOnly(); } }
		
		public ICastMember GetCastMember(string name)
		{
			// Fogg is served by GetFogg instead of the dictionary; any other name is looked up
			// with GetOrDefault.
			return name == "Monsieur Fogg" ?  fogg : castMembers.GetOrDefault (name);
		}
		
		
		void Awake ()
		{
			// The text is read here on the main thread, so the continuation only works with the
			// string and not with the Resources API.
			var conversationData = Resources.Load<TextAsset>(conversationDataResourceLocation);
			string conversationDataText = conversationData.text;
			
			var timer = new Timer();

			_asyncLoadTask = Static.mapData.asyncLoadTask.ContinueWith(task => 
			{
				var rootData = JSON.Deserialise(conversationDataText);

				var tags = rootData.ChildAsObject<List<string>>("tags");
				_tags = tags.AsReadOnly();

				_castMembers = new Dictionary<string, ICastMember>();

				foreach (var kvp in (JObject)rootData["cast"])
				{
					// Each key of the cast object is both the character name and the dictionary
					// key; Add throws if a name is already present.
					var name = kvp.Key;
					var jsonData = kvp.Value;
					
					var castMember = new CastMember(this, name, jsonData);				
                    _castMembers.Add(name, castMember);
				}
			});
                
            _asyncLoadTask.ContinueWithOnMainThread(task => 
            {
            });
		}
	}
}
