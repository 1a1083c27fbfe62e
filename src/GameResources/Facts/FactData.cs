/*
 * Keeps per-city facts loaded from a JSON resource and turns them into clues. Awake parses the
 * text at once, but builds the city-to-Fact dictionary only on a continuation of the map data
 * task, since each top-level key is a city name resolved through the map's city table. Each stored
 * fact is either a plain string, used as both id and text, or a list of strings whose first item
 * is the id and last item the text. When clues are requested, facts whose id is already covered by
 * existing clues are skipped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GameData.Clues;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;
using Utils.Profiling;

namespace GameResources.Facts
{
    public class Fact : IFact
    {
        ICityInfo _city;
        IList<object> _facts;

        public Fact(ICityInfo city, IList<object> facts)
        {
            _city = city;
            _facts = facts;
        }

        public ICityInfo city { get { return _city; } }

        /// <summary>
        /// Builds a fresh list each call; an empty result means every fact was already covered by
        /// the existing clues.
        /// </summary>
        public IList<Clue> CluesBasedOnFact(IList<Clue> existingClues)
        {
            IList<Clue> answer = new List<Clue>();

            foreach (object fact in _facts)
            {
                string factId, factString;

                if (fact is IList<string>)
                {
                    var factAsList = (IList<string>)fact;
                    // For a one-item list the id and the text are the same string.
                    factId = factAsList[0];
                    factString = factAsList.Last();
                }
                else
                {
                    var factAsString = (string)fact;
                    factId = factAsString;

                    string cityDisplayName = city.displayName;
                    // The city name test comes first, so a fact starting with a city name that
                    // begins with "I" still gets the prefix instead of being kept as is.
                    if (factAsString.StartsWith(cityDisplayName))
                    {
                        factString = "I'm told " + fact;
                    }
                    else if (factAsString.StartsWith("I"))
                    {
                        factString = factAsString;
                    }
                    else
                    {
                        factString = "I'm told " + factAsString.ToLowerFirstCharacter();
                    }
                }

                // check if any of the existing clues apply to this fact
                if (!GameData.Static.clueGeneration.DoExistingCluesIncludeFact(existingClues, factId))
                {
                    answer.Add(Clue.CreateFactClueAboutCity(city, factId, factString));
                }
            }

            return answer;
        }

        /// <summary>
        /// True only when the city is set and every entry is a non-null string or string list; a
        /// city with no facts counts as valid.
        /// </summary>
        bool GetIsValid()
        {
            bool isValid = _city != null;

            foreach (object fact in _facts)
            {
                isValid = isValid && fact != null && (fact is string || fact is IList<string>);
            }

            return isValid;
        }
    }

	public class FactData: MonoBehaviour, IFactData
	{
		IDictionary<ICityInfo, IFact> _facts = new Dictionary<ICityInfo, IFact>();

        const string kFactDataResourceLocation = "Imported/GameData/facts";

        Task _asyncLoadTask;

        static IMapData mapData { get { return Static.mapData; } }

        public bool hasFinishedLoading { get { return _asyncLoadTask != null && _asyncLoadTask.IsCompleted; } }
        public Task asyncLoadTask { get { return _asyncLoadTask; } }
        
        public IFact FactForCity(ICityInfo city)
        {
            return _facts.GetOrDefault(city);
        }

        public IList<Clue> CluesBasedOnFactForCity(ICityInfo city, IList<Clue> existingClues)
        {
            IFact fact = FactForCity(city);
            // Cities without a Fact give null rather than an empty list.
            if(fact != null)
            {
                return fact.CluesBasedOnFact(existingClues);
            }
            return null;
        }

        void Awake ()
        {
            var factsDataText = Resources.Load<TextAsset>(kFactDataResourceLocation);
            var factsData = JSON.Deserialise(factsDataText.text);

            var timer = new Timer();

            _asyncLoadTask = mapData.asyncLoadTask.ContinueWith(task => 
            {
                // Until this runs, lookups see the empty dictionary assigned at the field.
                _facts = ReadFacts(factsData);
			});
                
            _asyncLoadTask.ContinueWithOnMainThread(task => 
            {
            });
        }

        static IDictionary<ICityInfo, IFact> ReadFacts(JToken factsData)
        {
            var answer = new Dictionary<ICityInfo, IFact>();

            foreach (KeyValuePair<string, JToken> kvp in (JObject)factsData)
            {
                IList<object> cityFacts = new List<object>();

                string cityName = kvp.Key;
                ICityInfo city = mapData.cities[cityName];

                foreach (JToken cityFact in kvp.Value)
                {
                    // A string is tried first; anything else is taken as a list holding an id and
                    // a text.
                    string factString = cityFact.TryToObject<string>();
                    if(factString != null)
                    {
                        cityFacts.Add(factString);
                    }
                    else
                    {
                        IList<string> factIDAndString = cityFact.TryToObject<IList<string>>();
                        cityFacts.Add(factIDAndString.AsReadOnly());
                    }
                }

                answer[city] = new Fact(city, cityFacts);
            }
            return answer;
        }
    }
}
