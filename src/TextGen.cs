// ------------------------------------------------------------------
// TextGen
// Generates all the descriptive text used in-game in response to the game state.
// ------------------------------------------------------------------
using System;
using System.Collections;
using System.Linq;
using System.Text;
using UnityEngine;

using GameData;
using GameResources.Items;
using GameResources.MapData;
using System.Collections.Generic;

/// <summary>
/// Static entry point for the game's generated prose. The nested classes format numbers, lists,
/// times and money. The members further down combine those helpers with live player, market and
/// journey data to build finished sentences for the UI.
/// </summary>
public static class TextGen
{
	/// <summary>
	/// Yes makes ListStringsFrom call ToUpper on the whole joined string, so every letter is
	/// upper-cased, not just the first.
	/// </summary>
	public enum Capitalise { No, Yes };

	/// <summary>
	/// Scale for rigour values in RigoursBodyTextFor: a rigour of 3000 or more in either direction
	/// selects the last, strongest adjective.
	/// </summary>
	const int kMaxHealthModifier = 3000;

	#region Numbers

	public static class Numbers
	{
		/// <summary>
		/// Turns an integer into English words, using recursion for the hundreds. For example, 345
		/// becomes "three hundred and forty five" and 1234 is cut to 234, giving "two hundred and
		/// thirty four".
		/// </summary>
		public static string WordFromValue(int value)
		{
			// Zero yields "no", which reads naturally before a noun. kDigits[0] is never returned:
			// 0 exits here, and multiples of ten return through the tens or teens branches first.
			if (value == 0) return "no";

            if (value >= 100)
            {
                // Keeps only the last three digits, so the hundreds word always comes from a
                // single digit.
                value %= 1000;     // truncate to 3 digits, in case it's still too big to handle  
                string hundreds = WordFromValue(value / 100) + " hundred";
                // Exact hundreds such as 300 stop at "three hundred" with no trailing "and".
                if (value % 100 != 0)
                {
                    hundreds += " and " + WordFromValue(value % 100);
                }
                return hundreds;
            }

			// Only computed from 20 upwards. Subtracting 2 maps 20-29 to index 0 ("twenty").
			string tens = (value >= 20) ? kTens[(value / 10) - 2] : null;
			string digits = kDigits[value % 10];

			if (value < 10) return digits;
			// Values 10 to 19 have irregular names and come straight from kTeens.
			if (value >= 10 && value <= 19) return kTeens[value - 10];
			if (value % 10 == 0) return tens;

			// Only a final digit of 1 is hyphenated. 21 gives "twenty-one" but 22 gives "twenty
			// two".
			string linker = (value % 10 == 1) ? "-" : " ";

			return tens + linker + digits;
		}

		static readonly string[] kDigits = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
		static readonly string[] kTeens = { "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
		static readonly string[] kTens = { "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
	};

	#endregion
	#region Lists

	public static class Lists
	{

		/// <summary>
		/// Walks the list from the last element to the first, so output order is reversed. With "
		/// and " as the delimiter, ["a","b","c"] becomes "c, b and a". One element yields just that
		/// element formatted; an empty list yields "".
		/// </summary>
		public static string ListStringsFrom(IList<string> strings, string elementFormatString, string terminatingDelimiter, Capitalise makeCapital = TextGen.Capitalise.No)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int index = strings.Count - 1; index >= 0; --index)
			{
				var element = strings[index];
				stringBuilder.AppendFormat(elementFormatString, element);
				// Index 1 is the second-to-last element written, so the terminating delimiter
				// always sits before the final element.
				if (index == 1)
				{
					stringBuilder.Append(terminatingDelimiter);
				}
				else if (index > 1)
				{
					stringBuilder.Append(", ");
				}
			}

			string myString = stringBuilder.ToString();
			if (makeCapital == Capitalise.Yes) myString = myString.ToUpper();

			return myString;
		}


		/// <summary>
		/// Maps value/maxValue, clamped to 0..1, onto the list and rounds up. With 7 words and a
		/// max of 300, a value of 150 gives 0.5*6=3, so index 3; a value of 160 gives 3.2, rounded
		/// up to index 4. Values at or below zero pick the first word, and values at or above
		/// maxValue pick the last.
		/// </summary>
		public static string PickFromList(string[] wordList, float value, float maxValue)
		{
			int bestWordIndex = Mathf.CeilToInt(Mathf.Clamp(value / maxValue, 0f, 1f) * (wordList.Length - 1));
			return wordList[bestWordIndex];
		}

		/// <summary>
		/// The int value is cast to float; the selection itself happens in the array overload.
		/// </summary>
		public static string PickFromList(string[] wordList, int value, float maxValue)
		{
			return PickFromList(wordList, (float)value, maxValue);
		}

		/// <summary>
		/// Copies the list to an array so the same ceiling-based selection applies.
		/// </summary>
		public static string PickFromList(IList<string> wordList, float value, float maxValue)
		{
			return PickFromList(wordList.ToArray(), value, maxValue);
		}

		public static string PickFromList(IList<string> wordList, int value, float maxValue)
		{
			return PickFromList(wordList.ToArray(), (float)value, maxValue);
		}

        /// <summary>
        /// Each element is cast to the concrete Item class to read displayName. The names are then
        /// joined in reverse order by ListStringsFrom.
        /// </summary>
        public static string ListItemsFrom(IList<IItem> itemList, string formatString, string delimiter, Capitalise capitalise)
		{
			IList<string> labelList = new List<string>();

			foreach (Item item in itemList)
			{
				labelList.Add(item.displayName);
			}

			return ListStringsFrom(labelList, formatString, delimiter, capitalise);
		}

		/// <summary>
		/// Looks up each condition key in the map data's journey types and lists their
		/// journeyAdjective values rather than the raw keys.
		/// </summary>
		public static string ListConditionsFrom(IList<string> conditionsList, string formatString, string delimiter, Capitalise capitalise)
		{
			IMapData map = GameResources.Static.mapData;

			IList<string> adjectives = new List<string>();

			foreach(string condition in conditionsList)
			{
				var type = map.JourneyTypeForCondition(condition);
				adjectives.Add(type.journeyAdjective);
			}

			return ListStringsFrom(adjectives, formatString, delimiter, capitalise);
		}
		
	}
	#endregion

	#region Time

	public static class Calendar
	{
		/// <summary>
		/// Index 0 is Sunday. WeekDay and ArrivalDay both index this table with a day number
		/// reduced modulo Constants.daysPerWeek.
		/// </summary>
		static readonly string[] kDaysOfWeek = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
		/// <summary>
		/// Array index equals the number it names, from 0 ("no") to 23. This bounds the counts that
		/// DescribeTimeToDeparture and NumberOfDaysInWords can spell out.
		/// </summary>
		static readonly string[] kNumbers = {
			"no", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine",
			"ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen",
			"twenty", "twenty-one", "twenty-two", "twenty-three"
		};
		public static string WeekDay(int dayNumber)
		{
			return kDaysOfWeek[dayNumber % Constants.daysPerWeek];
		}

		public static string TimeInWordsForTime(Utils.Time time)
		{
			return TimeInWordsForHours((int)time.hoursPart.hours, (int)time.minutesPart.minutes);
		}

		/// <summary>
		/// Wraps to a 24-hour clock, treats exact noon and midnight specially, then converts to
		/// 12-hour form. For example, 13:05 gives "1:05 PM", 0:30 gives "12:30 AM", and 24:00 wraps
		/// to "Midnight".
		/// </summary>
		public static string TimeInWordsForHours(int hours, int minutes)
		{
			hours = hours % 24;
			minutes = minutes % 60;
			if (hours == 12 && minutes == 0) { return "12 noon"; }
			if (hours == 0 && minutes == 0) { return "Midnight"; }

			string suffix = (hours >= 12) ? "PM" : "AM";
			hours = hours % 12;
			if (hours == 0) { hours = 12; }

			// {1:00} pads minutes to two digits, so 7:05 is not shown as 7:5.
			return String.Format("{0:d}:{1:00} {2}", hours, minutes, suffix);
		}

		public static string DepartureTimeDescription(Utils.Time time)
		{
			return DepartureTimeDescription((int)time.hoursPart.hours);
		}

		/// <summary>
		/// Bands: 0-11 is morning, 12-16 is afternoon, 17-23 is evening, after wrapping modulo 24.
		/// </summary>
		public static string DepartureTimeDescription(int hours)
		{
			hours = hours % 24;
			if (hours < 12) { return "morning"; }
			if (hours < 17) { return "afternoon"; }
			return "evening";
		}

		/// <summary>
		/// Same-day departures show a clock time, prefixed "before" when the time may be earlier in
		/// the day. With asWords set, the count indexes kNumbers, so it must be 23 or less.
		/// </summary>
		public static string DescribeTimeToDeparture(int numberOfDaysUntilDeparture, int atTimeHours, bool canBeEarlierInDay, bool asWords)
		{
			if (numberOfDaysUntilDeparture == 0)
			{
				return (canBeEarlierInDay ? "before " : "at ") + TextGen.Calendar.TimeInWordsForHours(atTimeHours, 0);
			}
			else if (numberOfDaysUntilDeparture == 1)
			{
				return "tomorrow";
			}
			else
			{
				string count = (asWords ? kNumbers[numberOfDaysUntilDeparture] : numberOfDaysUntilDeparture.ToString());

				return "in " + count + " days";
			}
		}

		/// <summary>
		/// Highest count kNumbers can spell (23), used as the upper bound in NumberOfDaysInWords.
		/// </summary>
		static int kNumberOfNumbers { get { return kNumbers.Length - 1; } }

		public static string NumberOfDaysInWords(int number)
		{
			if (number == 0)
			{
				return "no time";
			}
			else if (number == 1)
			{
				string[] options = { "a single day", "one day" };
				// A single day picks randomly between two phrasings, so repeated calls can differ.
				return options[Utils.Random.RandomInt(options.Length)];
			}
			else if (number <= kNumberOfNumbers)
			{
				return kNumbers[number] + " days";
			}
			return "several days";
		}

		/// <summary>
		/// Fixed phrases are used below two weeks. From 14 days up, the count is rounded to whole
		/// weeks: 14 days gives "about two weeks", and 20 days gives 20/7≈2.86, rounded to "about
		/// three weeks".
		/// </summary>
		public static string ApproximateNumberOfDaysInWords(int numberOfDays)
		{
			if (numberOfDays == 0) return "no time";
			if (numberOfDays == 1) return "a day or so";
			if (numberOfDays == 2) return "a couple of days";
			if (numberOfDays < 5) return "three or four days";

			if (numberOfDays < 7) return "just under a week";
			if (numberOfDays < 9) return "about a week";
			if (numberOfDays < 11) return "just over a week";
			if (numberOfDays < 14) return "almost two weeks";

			int weeksCount = Mathf.RoundToInt(numberOfDays / (float)Constants.daysPerWeek);

			return "about " + Numbers.WordFromValue(weeksCount) + " weeks";
		}

		/// <summary>
		/// Under 14 days, names the arrival day by adding the duration to the start day's integer
		/// value and indexing kDaysOfWeek. With a seven-day week, a start value of 1 plus 9 days
		/// gives 10%7=3, "next Wednesday". Longer trips fall back to NumberOfDaysInWords, without
		/// the "arrives" prefix.
		/// </summary>
		public static string ArrivalDay(int durationInDays, Constants.Weekday startDayOfWeek)
		{
			if (durationInDays < 14)
			{
				string dayOfWeek;

				int dayOfWeekNumber = (((int)startDayOfWeek + durationInDays) % Constants.daysPerWeek);

				if (durationInDays == 0)
				{
					dayOfWeek = "today";
				}
				else if (durationInDays == 1)
				{
					dayOfWeek = "tomorrow";
				}
				else if (durationInDays < 7)
				{
					dayOfWeek = kDaysOfWeek[dayOfWeekNumber];
				}
				else
				{
					dayOfWeek = "next " + kDaysOfWeek[dayOfWeekNumber];
				}

				return "arrives " + dayOfWeek;
			}
			return NumberOfDaysInWords(durationInDays);
		}


	};

	#endregion
	#region Money

	public static class Money
	{
		
		public static string PriceInPounds(GameData.MoneyValue money)
		{
			return Money.PriceInPounds((int)money.pence);
		}

		/// <summary>
		/// Negative amounts get a "a debt of " prefix and are then formatted as positive. Whole
		/// pounds use group separators, and leftover pence are shown as a grey rich-text suffix
		/// with a "d" marker. For example, 2*pencePerPound+5 gives "£2" followed by "/05d".
		/// </summary>
		public static string PriceInPounds(int pence)
		{
			// at the moment this only works with Pounds
			string result = "";
			// Remove any negative symbol 
			if (pence < 0)
			{
				pence = Math.Abs(pence);
				result += "a debt of ";
			}

			if (pence == 0)
			{
				// Assigns rather than appends; a zero input can never carry the debt prefix.
				result = "none";
			}
			else
			{

				int pencePerPound = GameData.MoneyValue.pencePerPound;
				int pounds = (pence / pencePerPound);
				int remainingPence = pence % pencePerPound;
				// "#,##0" inserts group separators according to the current culture, for example
				// "1,234".
				result += "£" + pounds.ToString("#,##0");
				if (remainingPence > 0)
				{
					result += "<color=#808080FF>/" + remainingPence.ToString("00") + "d</color>";
				}
			}
			return result;
		}
	};

	#endregion

	/// <summary>
	/// Price at which SpeechDescribingBribeChoice reaches its final, harshest comment.
	/// </summary>
	readonly static MoneyValue kMaxPriceOfBribe = GameData.MoneyValue.ForPounds(1000);

	/// <summary>
	/// Ordered from weakest to strongest praise, because FoggSalesAdviceForItems picks by price
	/// relative to £300. For multiple items a random entry is used instead.
	/// </summary>
	readonly static IList<string> willSellWellTextOptions = new List<string>
		{
			"could be sold",
			"will fetch a few pounds",
			"would trade well",
			"would sell efficiently",
			"could be sold handsomely",
			"should be quite valuable",
			"could earn us well"
		}.AsReadOnly();

	readonly static IList<string> aFewOfTextOptions = new List<string>
		{
			"Some",
			"Several",
			"Many"
		}.AsReadOnly();

	/// <summary>
	/// Describes the player's holdings of a set in three tiers. Holding every item gives the set
	/// description; holding more than one but not all gives "partial" plus the description; holding
	/// one or none lists the held item names followed by "from our X set".
	/// </summary>
	private static string UsingItemsList(IItemSet itemSet, Capitalise capitalise)
	{
		string result = "";
		var heldItems = new List<IItem>(Game.Static.player.HeldItemsInItemSet(itemSet));
		if (heldItems.Count == itemSet.items.Count)
		{
			result = itemSet.descriptionOfSet;
		}
		else if (heldItems.Count > 1)
		{
			result = string.Format("partial {0}", itemSet.descriptionOfSet);
		}
		else
		{
			string phrase = "{0} from our {1} set";

			result = string.Format(phrase, Lists.ListItemsFrom(heldItems, "{0}", " and ", Capitalise.No), itemSet.displayName);
		}
		return result;
	}

	#region IdentifyItem Texts

	/// <summary>
	/// Returns null when nothing is worth selling. One item is judged by its local sale price. For
	/// several items, the count minus two is scaled over 4: 2 items gives "Some", 3 or 4 give
	/// "Several", and 5 or more give "Many".
	/// </summary>
	public static string FoggSalesAdviceForItems(ICollection<IItem> itemsWorthSelling)
	{
		if (itemsWorthSelling.Count == 0)
		{
			return null;
		}

		if (itemsWorthSelling.Count == 1)
		{
			// ICollection has no indexer, so the collection is copied to a list to reach its
			// single element.
			IItem firstItem = (itemsWorthSelling.ToList())[0];
			var markets = GameData.Static.gameData.markets;
			var player = Game.Static.player;
			GameData.MoneyValue sellPrice = markets.SalePriceOfItemInCity(firstItem, player.currentCity);

			GameData.MoneyValue threeHundredPounds = GameData.MoneyValue.ForPounds(300);
			// Price is scaled against £300 across seven phrases. For example, £150 gives 0.5*6=3,
			// "would sell efficiently".
			string text = Lists.PickFromList(willSellWellTextOptions.ToArray(), (int)sellPrice.pence, (float)(int)threeHundredPounds.pence);

			return string.Format("The {0} {1} here.", firstItem.displayName, text);
		}

		string quantityWord = Lists.PickFromList(aFewOfTextOptions.ToArray(), itemsWorthSelling.Count - 2, 4);
		string sellPhrase = willSellWellTextOptions.GetRandomItem();
		return string.Format("{0} of our possessions {1} here.", quantityWord, sellPhrase);// like this: Some of our possessions could be sold here
	}

	/// <summary>
	/// Builds a one-line hint for an item, choosing wording by item type. Types not handled here
	/// get an empty string. currentCity is read null-conditionally, so the Precious/Story branch
	/// also runs when there is no player.
	/// </summary>
	public static string DetailTextForItem(IItem item)
	{
		var markets = GameData.Static.markets;
		var currentCity = Game.Static.player?.currentCity;
		string detailText = "";

		if (item.type == ItemType.Precious || item.type == ItemType.Story)
		{
			// The premium market is searched with a null city argument. If none is found,
			// sellValue stays zero and the detail text stays empty.
			ICityInfo premiumCity = markets.PremiumMarketForItemFromCity(item, null);
			MoneyValue sellValue = MoneyValue.zero;
			if (premiumCity != null)
				sellValue = markets.SalePriceOfItemInCity(item, premiumCity);

			if (sellValue > MoneyValue.zero)
			{
				if (currentCity != null && currentCity == premiumCity)
				{
					detailText = string.Format("Worth {0} here", TextGen.Money.PriceInPounds(sellValue));
				}
				else
				{
					detailText = string.Format("Worth {0} in {1}", TextGen.Money.PriceInPounds(sellValue), premiumCity.displayName);
				}
			}
			else
			{
				detailText = "";
			}
		}
		else if (item.type == ItemType.Trading)
		{
			// For trading goods, scans cities east of the next scheduled stop. At most the first
			// 15 are checked, and at most 8 that sell above £100 are kept.
			ICityInfo destinationCity = Game.Static.player.nextScheduledCity;
			var visibleCities = GameData.Static.gameData.cities.visibleCities;

			var visibleListEast = MapUtils.OrderedCitiesFromListEastOfStartCity(visibleCities, destinationCity);

			var profitableCities = new List<ICityInfo>();

			for (int i = 0; ((i < 15) && (i < visibleListEast.Count) && (profitableCities.Count < 8)); ++i)
			{
				if (markets.SalePriceOfItemInCity(item, visibleListEast[i]) > MoneyValue.ForPence(100 * MoneyValue.pencePerPound))
				{
					profitableCities.Add(visibleListEast[i]);
				}
			}

			if (profitableCities.Count > 0)
			{
				// Sort the cities and select highest value ones
				profitableCities.Sort((lhs, rhs) =>
				{
					return markets.SalePriceOfItemInCity(item, rhs).pence.CompareTo(markets.SalePriceOfItemInCity(item, lhs).pence);
				});

				var cityNames = new List<string>();

				// Because ListStringsFrom reverses its input, top cities A>B>C appear as "C, B and
				// A".
				for (int i = 0; (i < 3 && i < profitableCities.Count); i++)
				{
					cityNames.Add(profitableCities[i].displayName);
				}

				string hereString = "";
				// The current city is prefixed with " here and" only when it passes the same £100
				// threshold and is not London.
				if (currentCity != null && markets.SalePriceOfItemInCity(item, currentCity) > MoneyValue.ForPence(100 * MoneyValue.pencePerPound))
				{
					if (!currentCity.isLondon)
					{
						hereString = " here and";
					}
				}

				detailText = string.Format("Valuable{0} in {1}.", hereString, Lists.ListStringsFrom(cityNames, "{0}", " and ", Capitalise.No));
			}
			else
			{
				detailText = "Will sell for high prices in some markets.";
			}
		}
		else if (item.type == ItemType.Suitcase)
		{
			// Holds only the ownership suffix. The full sentence goes into detailText.
			string detailsText = "";

			if (item.set == null)
			{
				detailText = "This item has a null item set!";
			}
			else
			{
				int itemsInSetOwned = Game.Static.player.HeldItemsInItemSet(item.set).Count;
				if (itemsInSetOwned > 0)
				{
					int itemsInSetTotal = item.set.items.Count;
					if (itemsInSetOwned == itemsInSetTotal)
					{
						detailsText = " (complete)";
					}
					else
					{
						// A partial set shows counts, for example " (2/5 owned)". With none owned,
						// the suffix stays empty.
						detailsText = string.Format(" ({0:d}/{1:d} owned)", itemsInSetOwned, itemsInSetTotal);
					}
				}
				detailText = string.Format("Part of the {0} set{1}.", item.set.displayName, detailsText);
			}

		}
		else if (item.type == ItemType.Social)
		{
			// Social item NPC types are listed in reverse order by ListStringsFrom.
			detailText = string.Format("Of interest to {0} types.", Lists.ListStringsFrom(item.npcTypes, "{0}", " and ", Capitalise.No));
		}
		else if (item.type == ItemType.Timetable)
		{
			string state = "";
			// Wording switches to "are now" once at least one copy of the timetable is carried.
			if (Game.Static.player.CarriedQuantityOfItem(item) > 0) state = "are now";
			else state = "will be";
			detailText = string.Format("Routes for {0} {1} visible on the globe.",item.timetableRegionText , state);
		}
		return detailText;
	}
	#endregion

	#region NegotiateChoice Texts

	public static string NegotiateSuggestion()
	{
		List<string> options = new List<string>() { "am quite sure", "think", "suspect", "expect", "should think", "rather think" };
		List<string> words = new List<string>() { "discussed", "adjusted", "altered" };

		// Chooses one random phrase from each list. The <t> tag wraps the closing words for the
		// text renderer.
		return string.Format("I {0} this departure could be <t>{1}...</t>", options.GetRandomItem(), words.GetRandomItem());
	}

	#endregion

	#region Bribe Texts
	/// <summary>
	/// Free bribes override everything else. Otherwise the best bribing set is described, and its
	/// available power, treated as a 0..1 fraction, picks the verb phrase. If no set exists, the
	/// result is an empty string.
	/// </summary>
	public static string NegotiateItemAidTextForJourneyOnDay(IJourneyInfo journey, int weekDayNumber)
	{
		string result = "";

		if (Game.Static.player.CheckFreeBribesFor(journey))
		{
			result = "We should have no trouble with them.";
		}
		else
		{
			var bribeWordOptions = new List<string>() {"lend us weight", "move things along", "change their minds", "spur them on", "yield results" };

			var itemSet = GameData.Static.journeyData.BestItemSetForBribingOf(journey);

			if (itemSet != null)
			{
				result = string.Format("The {0} should {1} <t>…</t>", UsingItemsList(itemSet, Capitalise.Yes), Lists.PickFromList(bribeWordOptions, GameData.Static.items.AvailablePowerOfItemSet(itemSet), 1.0f));
			}
			
		}

		return result;
	}

	public static string SpeechDescribingBribeChoice(GameData.MoneyValue price)
	{
		// Pounds are scaled against £1000. £0 gives "Most generous!", £500 gives 0.5*5=2.5,
		// rounded up to "It seems they're pretty demanding.", and £1000 or more gives "The price
		// is rather steep."
		return Lists.PickFromList(kCommentOnPriceOptions, (int)price.pounds, kMaxPriceOfBribe.poundsFloat);
	}

	#endregion

	#region Rigour Texts
	/// <summary>
	/// Assembles "conditions: verdict, item-set note". Negative condition adjectives are tagged
	/// with &lt;n&gt;, with "&lt;b&gt;Travel&lt;/b&gt;" used when there are none. The verdict comes
	/// from the journey's daily health effect, and the best rigour item set adds a matching clause
	/// when one exists.
	/// </summary>
	public static string RigoursBodyTextFor(IJourneyInfo journey, bool healthTooLow)
	{
		var journeys = GameData.Static.journeyData;

		var negativeConditions = journeys.HealthAffectingConditionsOfJourney(journey, GameData.Journeys.HealthConditionType.OnlyNegative)
			.Select(typeInfo => typeInfo.condition).ToList();

		string negativeConditionsList;
		if (negativeConditions.Count > 0)
		{
			negativeConditionsList = Lists.ListConditionsFrom(negativeConditions, "<n>{0}</n>", " and ", Capitalise.No);
		}
		else
		{
			negativeConditionsList = "<b>Travel</b>";
		}


		string healthConditionText = "";
		string attenuatingConditionText = "";

		var bestItemSet = journeys.BestItemSetForRigoursOf(journey);
		int overallRigour = journeys.HealthEffectPerDayOfJourney(journey);
		
		// A low-health flag takes precedence over the rigour value, so even a positive journey is
		// described as too much.
		if (healthTooLow)
		{
			healthConditionText = "This journey would be too much for my master";
			if (bestItemSet != null)
			{
				attenuatingConditionText = string.Format(", even with <p>{0}</p>", UsingItemsList(bestItemSet, Capitalise.No));
			}
		}
		else if (overallRigour >= 0)
		{
			healthConditionText = string.Format("This {0} a {1} {2}", kSeems.GetRandomItem(), Lists.PickFromList(kPositiveAdjectives, overallRigour, kMaxHealthModifier), kJourney.GetRandomItem());
			if (bestItemSet != null)
			{
				attenuatingConditionText = string.Format(", especially with <p>{0}</p>", UsingItemsList(bestItemSet, Capitalise.No));
			}
		}
		else
		{
			// Negative rigour is negated before scaling. For example, -1500 gives 0.5*8=4,
			// "somewhat gruelling", and a rigour of 0 falls in the positive branch as "bearable".
			healthConditionText = string.Format("This {0} a {1} {2}", kSeems.GetRandomItem(), Lists.PickFromList(kNegativeAdjective, overallRigour * -1, kMaxHealthModifier), kJourney.GetRandomItem());
			if (bestItemSet != null)
			{
				attenuatingConditionText = string.Format(", but the <p>{0}</p> should {1}", UsingItemsList(bestItemSet, Capitalise.No), kHelpWithThat.GetRandomItem());
			}
		}

		return negativeConditionsList + ": " + healthConditionText + attenuatingConditionText;
	}

	static readonly IList<string> kSeems = new List<string> { "seems", "will be", "promises to be", "looks like" }.AsReadOnly();
	static readonly IList<string> kJourney = new List<string> { "journey", "experience", "option", "route" }.AsReadOnly();


	/// <summary>
	/// Ordered from cheapest to most expensive, so the position matches the bribe price scale.
	/// </summary>
	readonly static IList<string> kCommentOnPriceOptions = Utils.List.Create(
		"Most generous!",
		"A little encouragement is required.",
		"Looks like we can grease the wheels.",
		"It seems they're pretty demanding.",
		"Thoroughly ungentlemanly behaviour!",
		"The price is rather steep."
		);

	/// <summary>
	/// Ordered from mild to strong, since the position is chosen by rigour over kMaxHealthModifier.
	/// </summary>
	static readonly IList<string> kPositiveAdjectives = new List<string>
	{
		"bearable",
		"pleasant",
		"most pleasant",
		"restorative",
		"enjoyable",
		"highly enjoyable",
		"truly luxurious"
	}.AsReadOnly();

	/// <summary>
	/// Ordered from least to most severe for the negated rigour scale.
	/// </summary>
	static readonly IList<string> kNegativeAdjective = new List<string>
		{
			"dull",
			"bothersome",
			"wearisome",
			"tiring",
			"somewhat gruelling",
			"exhausting",
			"hard",
			"tough and punishing",
			"desperate"
		}.AsReadOnly();


	static readonly IList<string> kHelpWithThat = new List<string>
	{
		"help",
		"make things easier",
		"soften things a little",
		"see us to rights",
		"be of some assistance",
		"make my master more comfortable"
	}.AsReadOnly();

	#endregion
	#region Luggage Texts
	public static class Luggage
	{
		/// <summary>
		/// Picks wording from the spare slots as a fraction of the total: 4 slots with 1 suitcase
		/// gives 3/4*4=3, " - more than enough", and a full rack gives ", which will suffice". Zero
		/// suitcases is checked first, so the proportional branch always has at least one slot.
		/// </summary>
		public static string LuggageBodyTextFor(IJourneyInfo journey, int numberOfSuitcases, int availableSlots)
		{
			string body;
			if (numberOfSuitcases == 0)
			{
				body = ", but we have none";
			}
			else if (numberOfSuitcases <= availableSlots)
			{
				body = TextGen.Lists.PickFromList(
					new List<string>
					{
						", which will suffice",
						", which is enough",
						", which is ample",
						" - more than enough",
						" - far more than we need"
					},
					availableSlots - numberOfSuitcases, availableSlots
				);
			}
			else
			{
				body = string.Format(", but we have <n>{0}</n>", Numbers.WordFromValue(numberOfSuitcases));
			}

			// The plural "s" is dropped only for exactly one slot. The rack name comes from
			// journey.SubstituteWord.
			return string.Format("The {0} has space for <b>{1} suitcase{2}</b>{3}.",
				journey.SubstituteWord("luggage rack"),
				Numbers.WordFromValue(availableSlots), availableSlots == 1 ? "" : "s",
				body
			);
		}
		public static string LuggageExtraCapacityFor(IJourneyInfo journey)
		{
			return "Hire " + journey.SubstituteWord("extra space");
		}
	}

	#endregion
	#region ItemSet texts

	/// <summary>
	/// For Bribe, uses the descriptive adjective of the set's primary bribe condition. Any other
	/// purpose uses the noun of its primary health condition.
	/// </summary>
	public static string UseCaseOfItemSetForPurpose(IItemSet itemSet, ItemPurpose itemPurpose)
	{
		var journeyTypes = GameResources.Static.mapData.journeyTypes;

		if (itemPurpose == ItemPurpose.Bribe)
		{
			string bribingCondition = itemSet.conditionWithPrimaryBribeEffect;
			return string.Format("{0} journeys",
				journeyTypes[bribingCondition].descriptiveAdjective);
		}
		else
		{
			string healthCondition = itemSet.conditionWithPrimaryHealthEffect;
			return string.Format("against {0}",
				journeyTypes[healthCondition].descriptiveNoun);
		}
	}

	/// <summary>
	/// Health wording wins whenever the set is valid for health; otherwise bribe wording is used.
	/// item.set is read directly, so it must be non-null.
	/// </summary>
	public static string FoggAdvisesCompletingOfSetByBuying(IItem item)
	{
		var options = new List<string>
		{
			"Looks like",
			"It seems",
			"I think"
		};

		string effectText = "";

		if (item.set.ValidForPurpose(ItemPurpose.Health))
		{
			effectText = string.Format("protection {0}", TextGen.UseCaseOfItemSetForPurpose(item.set, ItemPurpose.Health));
		}
		else
		{
			effectText = string.Format("use on {0}", TextGen.UseCaseOfItemSetForPurpose(item.set, ItemPurpose.Bribe));
		}

		return string.Format("{0} we can complete our <t>{1}</t> here, for {2}.",
			options.GetRandomItem(),
			item.set.descriptionOfSet,
			effectText);
	}

	/// <summary>
	/// Health is mentioned when the set is valid for health and either has no bribe use or a
	/// scaleOfEffect of at least 250. A set valid for both with a scale of 200 mentions only
	/// bribing. A set valid for neither falls back to "help..".
	/// </summary>
	public static string DescribeCompletedWardrobeSet(IItemSet itemSet)
	{
		bool mentionsBribe = itemSet.ValidForPurpose(ItemPurpose.Bribe);
		bool mentionsHealth =	itemSet.ValidForPurpose(ItemPurpose.Health) &&
							(!mentionsBribe || itemSet.scaleOfEffect >= 250);
		string healthEffectText = "";
		string bribeEffectText = "";

		if(mentionsHealth)
		{
			healthEffectText = string.Format("protect {0}", UseCaseOfItemSetForPurpose(itemSet, ItemPurpose.Health));
		}

		// " and " appears only when both clauses are present, keeping the health-then-bribe order
		// in the final string.
		string conjunctionText = ((mentionsBribe && mentionsHealth)) ? " and " : "";

		if(mentionsBribe)
		{ 	
			bribeEffectText = string.Format("help us negotiate times of {0}", UseCaseOfItemSetForPurpose(itemSet, ItemPurpose.Bribe));
		}

		if(!mentionsBribe && !mentionsHealth)
		{
			healthEffectText = "help..";
		}
		

		return string.Format("Our completed <t>{0}</t> should {1}{2}{3}.", itemSet.descriptionOfSet, healthEffectText, conjunctionText, bribeEffectText);
	}
	#endregion
}
