/*
 * Turns a list of chapter titles, loaded from resources in Awake, into a seed index that is kept
 * in user data and a cached tweak seed in the range 0 to 1. The tweak seed is mixed with a hash of
 * any string to pick array indexes, elements and subsets the same way on every run. A
 * Poisson-weighted random pick is also offered for cases that need real randomness.
 * SupportingMaths rounds money to a readable precision. Ghost holds another playthrough read from
 * a Parse object, fetches its incidents lazily and works out clock-dependent values, while
 * IncidentBase checks incidents and ranks their priority.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

using GameData;
using GameData.Journeys;
using GameResources;

using Newtonsoft.Json;
using Parse;
using Utils;

using Random = UnityEngine.Random;
using Time = Utils.Time;

namespace GameData {

	/// <summary>
	/// A scene component, so Awake must have loaded the titles before any seed, tweak or
	/// combination call, since each of those reads the title list.
	/// </summary>
	public class GameRandom: MonoBehaviour, IGameRandom {

		// The "seed" for this game is comprised of several strings without spaces in them, which will be "hashed" into a single value called the tweak seed, which in turn is used to deterministically vary certain aspects of the game appearance, i.e. backgrounds, object colours, font colours, character numbers, URLs, phone numbers.
		// This means it will stay consistent between builds.

		const string gameSeedNumUserDataLocation = "Game/Random/gameSeedNum";
		const int kMaximumNumberOfSeeds = 8;
		/// <summary>
		/// A value of -1 means no debug index is set; the setter below turns any negative value
		/// into -1.
		/// </summary>
		int _debugFixedSeedIndex = -1; 
		const float kJonsMagicNumber = 0.479f;

		int _gameSeedNum;
		List<string> _seedTitlesList;

		public int maximumNumberOfSeeds 
		{
			get 
			{
				return kMaximumNumberOfSeeds;
			}
		}

		public int debugFixedSeedIndex
		{
			get 
			{
				return _debugFixedSeedIndex; 
			}
			set 
			{
				if (value >= 0)
					_debugFixedSeedIndex = value;
				else
					_debugFixedSeedIndex = -1;
			}
		}


		/// <summary>
		/// Zero means "not computed yet", so writing zero here makes the next read of tweakSeed
		/// hash the current seed string again.
		/// </summary>
		float _tweakSeed = 0;
		int _seedIndex = 0;
		public int seedIndex
		{
			get
			{
				return _seedIndex;
			}
			// The change test uses the debug index when one is set and the incoming value
			// otherwise, but the stored index is always the incoming value. Only a detected change
			// writes to user data, clears the cached tweak seed and raises the event.
			set 
			{
				var seedToUse = (debugFixedSeedIndex >= 0) ? debugFixedSeedIndex : value;
				var didChange = (_seedIndex != seedToUse);
				_seedIndex = value;
				if (didChange == true) {
					Utils.UserData.WriteInt(gameSeedNumUserDataLocation, _seedIndex);
					_tweakSeed = 0;	//force recalculation
					DynamicEvent.Raise(Constants.kEvent_GameRandomSeedIndexChanged);	//tell other places in game the theming for this index MAY have changed.
				}
			}
		}


		/// <summary>
		/// Moves to the next seed, wrapping at numberOfSeeds. Example: with ten titles (capped to
		/// 8) and a stored 7, 7 + 1 = 8 and 8 % 8 = 0.
		/// </summary>
		public void StartNewSeed() 
		{
			// Set a new game seed index
			_gameSeedNum = Utils.UserData.ReadInt(gameSeedNumUserDataLocation, 0);
			_gameSeedNum++;
			// An empty title list makes numberOfSeeds zero, and an integer modulo by zero throws.
			_gameSeedNum %= numberOfSeeds;
			Utils.UserData.WriteInt(gameSeedNumUserDataLocation, _gameSeedNum);

			// *Note: In the seedIndexSetter the seed index is stored back to userdata, but might be overridden in the SEED: 0-7 event to lock the app into ignoring the real game seed
			// we explicitly write out the real new game seed here.
			seedIndex = _gameSeedNum;
			_tweakSeed = 0;
		}

		/// <summary>
		/// Static and stateless: sums each character times a multiplier of powers of 13 and a
		/// factor of powers of 3, keeps the total below one million, then maps it through sine into
		/// the range 0 to 1.
		/// </summary>
		public static float Hasher(string str)
		{
			int strLength = str.Length;
			char[] characterArray = str.ToCharArray();
			int runningSum = 0;
			int intMultiplier = 1;
			int intExponent = 1;
			int i;
			for(i=0; i < strLength; i++) 
			{
				// Example for "ab": 97×1×1 = 97, then 98×13×3 = 3822, giving a running sum of
				// 3919.
				runningSum = (runningSum + (characterArray[i] * intMultiplier * intExponent)) % 1000000;
				intMultiplier *= 13;
				if (intMultiplier > 1000) 
				{
					intMultiplier = 1;
				}
				intExponent *= 3;
				if (intMultiplier > 1000) 
				{
					intExponent = 1;
				}
			}
			// Sine lies between -1 and 1, so (sin + 1) / 2 lies between 0 and 1. An empty string
			// gives sum 0, sin 0 and so 0.5.
			return (Mathf.Sin(Mathf.Sqrt(Mathf.Abs(runningSum))) + 1) / 2;
		}

		/// <summary>
		/// Computed lazily and cached. If a seed string ever hashes to exactly 0, it is hashed
		/// again on every read.
		/// </summary>
		public float tweakSeed 
		{
			get 
			{
				if (_tweakSeed == 0) 
				{
					_tweakSeed = TweakSeedForIndex(seedIndex);
				}
				return _tweakSeed;
			}
		}

		public string currentSeedString
		{
			get 
			{
				return SeedStringForIndex(seedIndex);
			}
		}


		/// <summary>
		/// The number of usable seeds: the title count, but never more than 8.
		/// </summary>
		int numberOfSeeds 
		{
			get 
			{
				return Mathf.Min(seedTitlesList.Count, kMaximumNumberOfSeeds);
			}
		}

		float TweakSeedForIndex(int idx) 
		{
			string seedString = SeedStringForIndex(idx);
			return Hasher(seedString);
		}
		
		IList<string> seedTitlesList 
		{
			get 
			{
				return _seedTitlesList.AsReadOnly();
			}
		}

		
		string SeedStringForIndex (int idx) 
		{
			// Indexes at or above the title count wrap around; for example, index 9 with 8 titles
			// gives title 1.
			int idxToTest = idx % seedTitlesList.Count;
			string seedString = seedTitlesList[idxToTest];
			return seedString;
		}

		/// <summary>
		/// Adds the string's hash, the game's tweak seed and the fixed 0.479 offset, then keeps the
		/// fractional part. Example: 0.5 + 0.5 + 0.479 = 1.479, which gives 0.479. The same string
		/// therefore gives the same value for a given seed, and different seeds shift it.
		/// </summary>
		public float TweakValueForString(string sourceString) 
		{
			var hash = Hasher(sourceString);
			var tweakSum = hash + tweakSeed + kJonsMagicNumber;
			return tweakSum % 1f;
		}

		/// <summary>
		/// Scales the tweak value across the array length and floors it. The Min caps the result at
		/// the last index, so a value that reaches numElementsInArray still gives a valid index.
		/// </summary>
		public int TweakIndexForArrayWithSeedString(int numElementsInArray, string seedString) 
		{
			var tweakValue = TweakValueForString(seedString);
			return Mathf.Min((int)Mathf.Floor(Maths.Lerp(0f, numElementsInArray, tweakValue)), numElementsInArray - 1);
		}

		/// <summary>
		/// An empty list returns default(T) instead of throwing, so callers get null for reference
		/// types.
		/// </summary>
		public T TweakElementFromArrayWithSeedString<T>(IList<T> array, string seedString) 
		{
			if (array.Count > 0) 
			{
				var indexForString = TweakIndexForArrayWithSeedString(array.Count, seedString);
				return array[indexForString];
			}
			return default(T);
		}

		/// <summary>
		/// Returns the source list itself when it has no more elements than requested, and null
		/// when zero or fewer are requested. Otherwise it maps the tweak value to a combination
		/// number and decodes it into a subset, choosing elements from the end of the list.
		/// </summary>
		public IList<T> CreateBooleanCombinationFromArrayWithSeed<T>(IList<T> sourceArray, int numElementsToChoose, string seedString) 
		{
			var numElementsInSourceArray = sourceArray.Count;
			if (numElementsInSourceArray <= numElementsToChoose) {
				return sourceArray;
			}
			else if (numElementsToChoose <= 0) {
				return null;
			}
			
			var returnArray = new List<T>();
			returnArray.Capacity = numElementsToChoose;
			
			var combinationValue = (int)(TweakValueForString(seedString) * Maths.Combinations(numElementsInSourceArray+1, numElementsToChoose));
			var remainingChoosableElements = numElementsToChoose;
			
			// Elements are added in falling index order. An element is taken when every remaining
			// element is needed or when its combination count does not exceed what is left of the
			// combination number, which is then reduced by that count.
			for (var k = numElementsInSourceArray; k >= 1; --k) {
				var thisCombinations = Maths.Combinations(k, remainingChoosableElements);
				
				if ((remainingChoosableElements >= k) || thisCombinations <= combinationValue) {
					returnArray.Add(sourceArray[k-1]);
					combinationValue -= thisCombinations;
					--remainingChoosableElements;
				}
			}
			
			return returnArray;
		}

		public T PickViableElementFromArray<T>(ICollection<T> inputElements, float expectedNumberOfRejections) 
		{
			return PickViableElementFromArray(inputElements, (T element) => true, expectedNumberOfRejections);
		}
		
		public T PickViableElementFromArray<T>(ICollection<T> inputElements, Func<T, bool> includeRule, float expectedNumberOfRejections) 
		{
			return PickViableElementFromArray<T, T>(inputElements, (T element) => { return (includeRule(element) == true) ? element : default(T); }, expectedNumberOfRejections);
		}
		
		/// <summary>
		/// Walks the elements in enumeration order and keeps the latest one the rule accepted. Each
		/// acceptance adds the Poisson probability of k rejections to a running total, and the walk
		/// stops once the random value falls below that total. If it never stops, the last accepted
		/// element is returned, or default(U) if none was accepted.
		/// </summary>
		public U PickViableElementFromArray<T, U>(ICollection<T> inputElements, Func<T, U> rule, float expectedNumberOfRejections) 
		{
			float lambda = expectedNumberOfRejections;	// [mean number of rejections]
			
			U element;
			element = default(U);
			
			// Pick the locations
			float cumulativeProbability = 0;
			var randomValue = Utils.Random.RandomFloat();
			if (inputElements.Count > 0) 
			{
				int k = 0;
				foreach (var elementToTest in inputElements) {
					var ruleResult = rule(elementToTest);
					// The rule signals a rejection with a null result, so the filter only works
					// for reference types; for value types every element counts as accepted.
					if (ruleResult != null) {
						element = ruleResult;
						cumulativeProbability += Maths.PoissonProbabilityForOutcome(k, lambda);
						
						// Example with a Poisson mean of 1: the first two accepted elements each
						// add about 0.368, so a random value of 0.5 stops on the second one.
						if (randomValue < cumulativeProbability) {
							break;
						}
						k++;
					}
				}
			}
			return element;
		}
		
		/// <summary>
		/// The titles must load first, because the seedIndex setter and everything derived from it
		/// read them. Setting the stored index 0 on a fresh component detects no change, so nothing
		/// is written and no event is raised.
		/// </summary>
		void Awake () 
		{
			_seedTitlesList = ReadChapterTitles();
			_gameSeedNum = Utils.UserData.ReadInt(gameSeedNumUserDataLocation, 0);
			seedIndex = _gameSeedNum;
		}
		
		/// <summary>
		/// Reads the "titles" array from the JSON in the "chaptertitles" text resource.
		/// </summary>
		List<string> ReadChapterTitles() 
		{
			var text = Resources.Load<TextAsset>("chaptertitles").text;
			var returnObj = Utils.JSON.Deserialise(text);
			return returnObj.ChildAsObject<List<string>>("titles");
		}
	}

	public static class SupportingMaths {
		/// <summary>
		/// Zero is returned unchanged. Pounds are truncated and rounded to two significant figures,
		/// and the pence kept depend on the pounds: two figures below £1, one figure below £10,
		/// none from £10 up. Example: £3.47 keeps 3 pounds and rounds 47 pence to one figure, and
		/// £1234.56 becomes £1200.00.
		/// </summary>
		public static MoneyValue RoundToMeaningfulPrice(MoneyValue price) 
		{
			if (price == MoneyValue.zero) 
			{
				return price;
			}
			var alterPounds = (int)price.pounds;
			var alterPence = price.pencePart;
			
			alterPounds = Maths.RoundToSignificantFigures(alterPounds, 2);
			if (alterPounds == 0) 
			{
				alterPence = Maths.RoundToSignificantFigures(alterPence, 2);
			} 
			else if (alterPounds < 10) 
			{
				alterPence = Maths.RoundToSignificantFigures(alterPence, 1);
			} 
			else 
			{
				alterPence = 0;
			}
			return MoneyValue.ForPoundsAndPence(alterPounds, (short)alterPence);
		}

	}
}

namespace GameData.Multiplayer {
	/// <summary>
	/// Only the fields marked [JsonProperty] are serialized. The censored name, the Parse object,
	/// the caches, the fetch flag and the unique id are rebuilt in memory after loading.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Ghost {
		#region Properties
		public IRouteHistory routeHistory 
		{ 
			get 
			{
				return _routeHistory;
			}
			set 
			{
				_routeHistory = value;
			}
		}
		
		[JsonProperty]
		IRouteHistory _routeHistory;
		
		/// <summary>
		/// Returns a read-only view once incidents are loaded. Before that it starts a single
		/// background fetch, guarded by the flag, and returns null, so callers must handle null
		/// until the fetch completes.
		/// </summary>
		public IList<IIncident> incidents 
		{ 
			get 
			{
				if (_incidents != null) 
				{
					return _incidents.AsReadOnly();
				}
				if (_hasFetchedIncidents == false) 
				{
					_hasFetchedIncidents = true;
					FetchIncidentsAsync((IList<IIncident> fetchedIncidents) => { return; });
				}
				return null;
			}
			set 
			{
				_incidents = value;
			}
		}

		[JsonProperty]
		IList<IIncident> _incidents;

		bool _hasFetchedIncidents = false;

		public string realWorldLocationName
		{
			get
			{
				return _realWorldLocationName;
			}
			set
			{
				_realWorldLocationName = value;
			}
		}

		[JsonProperty]
		string _realWorldLocationName;

		public DateTime lastUpdated 
		{ 
			get 
			{
				return _lastUpdated;
			}
			set 
			{
				_lastUpdated = value;
			}
		}
		
		[JsonProperty]
		DateTime _lastUpdated = kInvalidUpdateTime;
		
		public string parsePlaythroughId 
		{ 
			get 
			{
				if (parsePlaythrough == null)
					return null;
				return parsePlaythrough.ObjectId ;
			}
		}

		public ParseObject parsePlaythrough { get; set; }
		
		public bool completedTrip 
		{
			get 
			{
				return _completedTrip;
			}
			set 
			{
				_completedTrip = value;
			}
		}
		
		[JsonProperty]
		bool _completedTrip;

		public bool haveDied {
			get {
				return _haveDied;
			}
			set {
				_haveDied = value;
			}
		}
		
		[JsonProperty]
		bool _haveDied;

		public Vector2 coordinates 
		{
			get 
			{
				return _coordinates;
			}
			set 
			{
				_coordinates = value;
			}
		}
		
		[JsonProperty]
		Vector2 _coordinates;
		
		public Time time 
		{
			get 
			{
				return _time;
			}
			set 
			{
				_time = value;
			}
		}
		
		[JsonProperty]
		Time _time;

		/// <summary>
		/// Counts up to the later of the route's end time and the last incident's clock time,
		/// truncated to whole days, then takes one off when the route crosses the date line.
		/// </summary>
		public int numberOfDays
		{
			get
			{
				Time maxTime = routeHistory.endTime;
				var lastEvent = (incidents != null) ? incidents.LastOrDefault() : null;
				if (lastEvent != null && lastEvent.clockTime > maxTime) 
				{
					maxTime = lastEvent.clockTime;
				}
				int retVal = (int)(maxTime.days);
				if (routeHistory.crossesDateLine == true) 
				{
					retVal--;
				}
				return retVal;
			}
		}
		
		Time _cachedCoordinatesTime = kInvalidCachedCoordinatesTime;

		/// <summary>
		/// After deserialization the cached censored name is null, so the name is censored on read.
		/// A name that contains a banned word reads as null, while uncensoredName still gives the
		/// raw text.
		/// </summary>
		public string playerName 
		{
			get 
			{
				return _censoredPlayerName ?? CensorPlayerName(_playerName);
			}
			set 
			{
				_playerName = value;
				_censoredPlayerName = CensorPlayerName(value);
			}
		}

		public string uncensoredName {
			get {
				return _playerName;
			}
		}
		
		string _censoredPlayerName;

		[JsonProperty]
		string _playerName;

		public bool savedOffline {
			get {
				return _savedOffline;
			}
			set {
				_savedOffline = value;
			}
		}
		
		[JsonProperty]
		bool _savedOffline;
		
		public bool isLocalPlayer {
			get {
				return _isLocalPlayer;
			}
			set {
				_isLocalPlayer = value;
			}
		}
		
		[JsonProperty]
		bool _isLocalPlayer;
		
		public int completionIndex 
		{
			get 
			{
				return _completionIndex;
			}
			set 
			{
				_completionIndex = value;
			}
		}
		
		[JsonProperty]
		int _completionIndex;
		
		/// <summary>
		/// Scans from the newest incident backwards and returns the first one not later than the
		/// clock, so it depends on incidents being in time order. It returns null while incidents
		/// are not loaded or when all of them lie in the future.
		/// </summary>
		public IIncident latestIncident 
		{
			get 
			{
				var currentTime = clock.currentTime;
				for (var i = (incidents?.Count ?? 0) - 1; i >= 0; i--) 
				{
					var incident = incidents[i];
					if (incident.clockTime <= currentTime) 
					{
						return incident;
					}
				}
				return null;
			}
		}

		public MoneyValue latestMoney 
		{
			get 
			{
				var incident = latestIncident;
				if (incident != null) 
				{
					return incident.money;
				}
				// With no incident to read, money falls back to £4000, and latestHealth below
				// falls back to 100.
				return MoneyValue.ForPounds(4000);
			}
		}

		public int latestHealth 
		{
			get 
			{
				var incident = latestIncident;
				if (incident != null) 
				{
					return incident.health;
				}
				return 100;
			}
		}

		/// <summary>
		/// Asks the route history only when the clock time differs from the cached time;
		/// Time.minValue marks an empty cache.
		/// </summary>
		public Vector2 coordinatesAtCurrentTime 
		{
			get 
			{
				var currentTime = clock.currentTime;
				if ((_cachedCoordinatesTime == kInvalidCachedCoordinatesTime) || (currentTime != _cachedCoordinatesTime)) 
				{
					_cachedCoordinatesTime = currentTime;
					_cachedCoordinatesForTime = routeHistory.CoordinatesAtClockTime(currentTime);
				}
				return _cachedCoordinatesForTime;
			}
		}
		
		Vector2 _cachedCoordinatesForTime;

		public string transportTypeAtCurrentTime 
		{
			get 
			{
				var historyItem = routeHistory.HistoryItemAtTime(clock.currentTime);
				if ((historyItem != null) && (historyItem.journey.info != null)) 
				{
					return historyItem.journey.info.transportType;
				}
				return null;
			}
		}
		
		public IList<GameResources.MapData.IJourneyInfo> journeysOnRoute 
		{
			get 
			{
				return routeHistory.journeysOnRoute;
			}
		}

		/// <summary>
		/// Lower values sort first when sorting ascending. The local player's ghost is moved 500
		/// places ahead and a ghost saved offline 200 places ahead. Example: a local ghost with id
		/// 600 sorts as 100, ahead of a remote ghost with id 150.
		/// </summary>
		public int valueForSorting
		{
			get
			{
				int val = internalUniqueId;
				if ((isLocalPlayer == true))
				{
					val -= 500;
				}
				else if ((savedOffline == true))
				{
					val -= 200;
				}
				return val;
			}
		}

		public int internalUniqueId 
		{
			get 
			{
				return _internalUniqueId;
			}
			private set 
			{
				_internalUniqueId = value;
			}
		}
		
		int _internalUniqueId;
		/// <summary>
		/// Shared by every constructor, so ids increase in the order ghosts are created during a
		/// session.
		/// </summary>
		static int uniqueIdCounter = 0;
		#endregion
		
		#region Constants
		public const string kEvent_GhostDidRefresh = "GhostDidRefresh";
		static readonly Time kInvalidCachedCoordinatesTime = Time.minValue;	// Invalid timeKey for _cachedCoordinatesTime
		static readonly IList<string> _bannedWords = new List<string> { "anal", "anus", "arse", "ass", "balls", "bastard", "bitch", "b1tch", "biatch", "bloody", "blowjob", "blow job", "bl0w", "bollock", "b0llock", "boll0ck", "b0ll0ck", "bollok", "b0llok", "boll0k", "b0ll0k", "boner", "b0ner", "boob", "b0ob", "bo0b", "b00b", "bugger", "bum", "butt", "clitoris", "cl1toris", "clitor1s", "cl1tor1s", "clit0ris", "cl1t0ris", "clit0r1s", "cl1t0r1s", "cock", "c0ck", "coon", "crap", "cunt", "damn", "dick", "d1ck", "dildo", "d1ldo", "dyke", "fag", "feck", "fellate", "fellatio", "fellat1o", "felching", "fuck", "f u c k", "f_u_c_k", "fudgepacker", "fudge packer", "fudge_packer", "flange", "f1ange", "Goddamn", "God damn", "hell", "homo", "h0mo", "hom0", "h0m0", "jerk", "jizz", "j1zz", "knob", "kn0b", "labia", "lab1a", "lmao", "lma0", "lmfao", "lmfa0", "muff", "nigger", "n1gger", "nigga", "n1gga", "nob", "penis", "pen1s", "piss", "p1ss", "poop", "p0op", "po0p", "p00p", "prick", "pr1ck", "pube", "pussy", "queer", "scrotum", "scr0tum", "sex", "shit", "s hit", "s h1t", "s_hit", "s_h1t", "sh1t", "slut", "s1ut", "smegma", "spunk", "tit", "t1t", "tosser", "t0sser", "turd", "twat", "vagina", "vag1na", "wank", "whore", "wh0re", "wtf"};
		static readonly DateTime kInvalidUpdateTime = new DateTime(0);
		#endregion
		
		#region Public Methods
		public Ghost() 
		{
			internalUniqueId = uniqueIdCounter++;
		}
		
		public Ghost(IRouteHistory history) 
		{
			routeHistory = history;
			internalUniqueId = uniqueIdCounter++;
		}
		
		/// <summary>
		/// Returns null when valid and an error message otherwise, which is why the factory checks
		/// for null.
		/// </summary>
		public string Validate() 
		{
			if ((routeHistory == null) || (routeHistory.isEmpty == true)) 
			{
				return "Route history is empty";
			}
			return routeHistory.Validate();
		}

		/// <summary>
		/// Calls back at once when incidents are already loaded. Otherwise it asks the multiplayer
		/// data for them, stores the result and then passes it to the completion block.
		/// </summary>
		public void FetchIncidentsAsync(Action<IList<IIncident>> completionBlock) {
			if (incidents != null) {
				completionBlock(incidents);
				return;
			}
			multiplayerData.AsyncFetchIncidentsForGhost(this, (IList<IIncident> newIncidents) => { 
				incidents = newIncidents.AsReadOnly();
				completionBlock(incidents);
			});
		}
		
		/// <summary>
		/// After the Parse object refreshes, every field is read again from it and the refresh
		/// event is raised. Ghosts saved offline are also written back through the multiplayer data
		/// so the stored copy matches.
		/// </summary>
		public void RefreshFromCloud() 
		{
			parsePlaythrough.FetchAsync().ContinueWith((parseResult) => 
			{
				UpdateFromParseObject(parsePlaythrough);
				DynamicEvent.Raise(kEvent_GhostDidRefresh);
				if (savedOffline == true) {
					multiplayerData.UpdateGhost(this);
				}
			});
		}

		/// <summary>
		/// Switches the thread culture to en-GB for the duration of the ToString call and then
		/// restores it, so the text has the same day and month order whatever the device locale.
		/// The parser below reads the same culture back.
		/// </summary>
		string DateTimeToConsistentFormattedString(DateTime dateTime) {
			//See here why this is a good idea: http://stackoverflow.com/a/9014442
			var preservedCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			var currentCultureInfo = new System.Globalization.CultureInfo("en-GB");
            System.Threading.Thread.CurrentThread.CurrentCulture = currentCultureInfo;
			var consistentFormattedString = dateTime.ToString();
			System.Threading.Thread.CurrentThread.CurrentCulture = preservedCulture;
			return consistentFormattedString;
		}

		DateTime ConsistentFormattedStringToDateTime (string formattedDateTime) {
			var styles = System.Globalization.DateTimeStyles.AdjustToUniversal;
			System.IFormatProvider provider = new System.Globalization.CultureInfo("en-GB", false);
			var parsedDateTime = System.DateTime.Parse(formattedDateTime, provider, styles);
			return parsedDateTime;
		}

		string LastUpdatedString() {
			if (lastUpdated != kInvalidUpdateTime) {
				return DateTimeToConsistentFormattedString(lastUpdated);
			}
			return null;
		}
		
		void SetLastUpdatedString(string lastUpdatedStr) {
			if (lastUpdatedStr != null) {
				lastUpdated = ConsistentFormattedStringToDateTime(lastUpdatedStr);
			} else {
				lastUpdated = kInvalidUpdateTime;
			}
		}
		
		/// <summary>
		/// Two ghosts that both have a playthrough id are equal when the ids match, and two local
		/// ghosts are equal when their completion indexes match. Any other pair falls back to
		/// reference equality.
		/// </summary>
		public override bool Equals(object theObject) 
		{
			if (theObject is Ghost) 
			{
				var ghost = theObject as Ghost;
				if ((ghost.parsePlaythroughId != null) && (ghost.parsePlaythroughId.Length > 0) && (parsePlaythroughId != null) && (parsePlaythroughId.Length > 0)) 
				{
					return ghost.parsePlaythroughId == parsePlaythroughId;
				}
				else if ((ghost.isLocalPlayer == true) && (isLocalPlayer == true)) 
				{
					return (ghost.completionIndex == completionIndex);
				} 
				else 
				{
					return base.Equals (theObject);
				}
			}
			return false;
		}
		
		/// <summary>
		/// The local-player case is checked first, so a local ghost hashes by its completion index
		/// even when it has a playthrough id.
		/// </summary>
		public override int GetHashCode() 
		{
			if (isLocalPlayer == true) 
			{
				return completionIndex.GetHashCode();
			}
			else if ((parsePlaythroughId != null) && (parsePlaythroughId.Length > 0)) 
			{
				return parsePlaythroughId.GetHashCode();
			} 
			else 
			{
				return base.GetHashCode();
			}
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Returns null, instead of throwing, when reading the Parse fields fails or when Validate
		/// reports a problem.
		/// </summary>
		public static Ghost GhostWithPlaythroughParseObject (ParseObject parseObject) 
		{
			Ghost ghost = null;
			try 
			{
				ghost = new Ghost(parseObject);
			} catch (Exception) {
				ghost = null;
			}
			if ((ghost != null) && (ghost.Validate() == null)) 
			{
				return ghost;
			}
			return null;
		}

		Ghost (ParseObject parsePlaythroughObj) 
		{
			internalUniqueId = uniqueIdCounter++;
			UpdateFromParseObject(parsePlaythroughObj);
		}

		/// <summary>
		/// Expects the keys routeHistory, completedTrip, user, coordinates (holding at least two
		/// floats) and clockTime; playerName is optional. Incidents are cleared so the next read
		/// fetches them again.
		/// </summary>
		void UpdateFromParseObject(ParseObject playthrough) 
		{
			var dictionary = playthrough.Get<IDictionary<string, object>>("routeHistory");
			routeHistory = RouteHistory.CreateFromParseData(dictionary);
			parsePlaythrough = playthrough;

			lastUpdated = playthrough.UpdatedAt.HasValue ? playthrough.UpdatedAt.Value : kInvalidUpdateTime;

			completedTrip = playthrough.Get<bool>("completedTrip");
			playerName = playthrough.ContainsKey("playerName") ? playthrough.Get<string>("playerName") : null;

			var user = playthrough.Get<ParseUser>("user");
			// Only ever sets isLocalPlayer to true; a refresh that finds another user leaves an
			// earlier true in place.
			if (user.ObjectId != null && user.ObjectId == ParseUser.CurrentUser.ObjectId) {
				isLocalPlayer = true;
			}

			var coordinatesList = playthrough.Get<IList<float>>("coordinates");
			coordinates = new Vector2(coordinatesList[0], coordinatesList[1]);

			time = Time.ForMinutes(playthrough.Get<float>("clockTime"));

			_incidents = null;
			_hasFetchedIncidents = false;
		}

		/// <summary>
		/// Matches the lowercased name by substring, so a banned word inside a longer name also
		/// hides the name. A null name passes through unchanged.
		/// </summary>
		static string CensorPlayerName(string playerName) {
			if (playerName != null) {
				var playerNameLower = playerName.ToLower();
				foreach (var bannedWord in _bannedWords) {
					if (playerNameLower.Contains(bannedWord)) {
						return null;
					}
				}
			}
			return playerName;
		}
		#endregion
		
		#region Debugging
		string Description() 
		{
			var desc = string.Format("<Ghost: id={0}>", internalUniqueId);
			return desc;
		}
		#endregion
		
		static IMultiplayerData multiplayerData { get { return Static.multiplayerData; } }
		static IClock clock { get { return Static.clock; } }
	}

	/// <summary>
	/// isValid requires non-empty text, numeric coordinates, a clock time, money and day that are
	/// not negative, and health between 0 and 100.
	/// </summary>
	public abstract class IncidentBase: IIncident 
	{
		public bool isValid 
		{
			get 
			{
				return (
					(string.IsNullOrEmpty(text) == false) && 
					(!float.IsNaN(coordinates.x)) && 
					(!float.IsNaN(coordinates.y)) &&
					(clockTime >= Time.zero) &&
					(money >= MoneyValue.zero) &&
					(health >= 0 && health <= 100) &&
					(dayAdjustedForDateLine >= 0));
			}
		}

		/// <summary>
		/// High only when gameEvent exactly matches one of the listed event names (case-sensitive);
		/// any other event, including null, is Low.
		/// </summary>
		public IncidentPriority incidentPriority 
		{
			get 
			{
				if (highPriorityEvents.Contains(gameEvent)) 
				{
					return IncidentPriority.High;
				}
				return IncidentPriority.Low;
			}
		}
		
		
		static readonly ICollection<string> highPriorityEvents = new HashSet<string> {"StoryReportedIncident", "PlayerDidLoseAllSuitcases", "PlayerDidLoseSuitcase", "IncidentWorthyFoggPresenceChanged", "PlayerWentBegging"}.AsReadOnly();

		public abstract string text { get; set;}
		public abstract UnityEngine.Vector2 coordinates { get; set;}
		public abstract Utils.Time clockTime { get; set;}
		public abstract string transportType { get; set; }
		public abstract string gameEvent { get; set; }
		public abstract MoneyValue money { get; set;}
		public abstract int health { get; set;}
		public abstract int dayAdjustedForDateLine { get; set; }
		public abstract ParseObject parseObject { get; }
	}
}
