/*
 * Reads one journey's extra-luggage option from JSON: a cost given in whole pounds, converted with
 * MoneyValue.ForPounds, and the number of luggage slots the option adds.
 */
using Newtonsoft.Json.Linq;

namespace GameResources.MapData
{
    class JourneyExtraLuggageInfo : IJourneyExtraLuggageInfo
    {
        GameData.MoneyValue  _cost;
        int _extraCapacity;


        public GameData.MoneyValue cost { get { return _cost; } }
        public int extraCapacity { get { return _extraCapacity; } }
		
		public JourneyExtraLuggageInfo ( JourneyLuggageInfo owner, JToken extraLuggageData)
		{
            _cost = GameData.MoneyValue.ForPounds(extraLuggageData["cost"].ToObject<int>());
            _extraCapacity = extraLuggageData["extraCapacity"].ToObject<int>();
        }
    }
}
