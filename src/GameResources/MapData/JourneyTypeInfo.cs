/*
 * Holds the wording and health modifier for one journey type, keyed by its condition string.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameResources.MapData
{
	class JourneyTypeInfo : IJourneyTypeInfo
	{
        string _condition;
        string _journeyAdjective;
        string _descriptiveAdjective;
        public string _descriptiveNoun;
        public bool _singularArticle;
        int _healthMod;

        public string condition { get { return _condition; } }
        public string journeyAdjective { get { return _journeyAdjective; } }
        public string descriptiveAdjective { get { return _descriptiveAdjective; } }
        public string descriptiveNoun { get { return _descriptiveNoun; } }
        public bool singularArticle { get { return _singularArticle; } }
        public int healthMod { get { return _healthMod; } }

        /// <summary>
        /// The "journeyAdjective", "descriptiveAdjective" and "health-mod" keys go through the JSON
        /// indexer, so a missing one leaves null and its ToObject call throws. The noun and the
        /// article flag are read through ChildAsObject.
        /// </summary>
        public JourneyTypeInfo(string condition, JToken journeyTypeData)
        {
            _condition = condition;

            _journeyAdjective = journeyTypeData["journeyAdjective"].ToObject<string>();
            _descriptiveAdjective = journeyTypeData["descriptiveAdjective"].ToObject<string>();
            _descriptiveNoun = journeyTypeData.ChildAsObject<string>("descriptiveNoun");
            _singularArticle = journeyTypeData.ChildAsObject<bool>("singularArticle");

            _healthMod = journeyTypeData["health-mod"].ToObject<int>();
        }
	}
}
