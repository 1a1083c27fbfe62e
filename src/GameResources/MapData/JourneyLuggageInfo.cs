/*
 * Reads a journey's luggage rules: its base slots, how many times extra luggage may be bought, and
 * the option bought each time.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace GameResources.MapData 
{
    class JourneyLuggageInfo : IJourneyLuggageInfo
    {
        public const int kLimitedLuggageSlotsValue = 3;

        int _luggageSlots;
        int _maxIncreases;
        IJourneyExtraLuggageInfo _extraLuggage;

        public int luggageSlots { get { return _luggageSlots; } }
        public int maxIncreases { get { return _maxIncreases; } }
        public IJourneyExtraLuggageInfo extraLuggage { get { return _extraLuggage; } }

        /// <summary>
        /// Counts the most slots reachable by buying every increase; 1 slot plus 1 increase of 2
        /// gives 3, which is limited, while 2 plus 1 increase of 2 gives 4, which is not.
        /// </summary>
        public bool hasLimitedLuggage
        {
            get
            {
                return (luggageSlots + maxIncreases*extraLuggage.extraCapacity) <= kLimitedLuggageSlotsValue;
            }
        }
        
		
		public JourneyLuggageInfo(JourneyExtraInfo owner, JToken luggageInfoToken)
		{
            _luggageSlots = luggageInfoToken["luggageSlots"].ToObject<int>();
            _maxIncreases = luggageInfoToken["maxIncreases"].ToObject<int>();
            _extraLuggage = new JourneyExtraLuggageInfo(this, luggageInfoToken["extraLuggage"]);
        }
    }
}
