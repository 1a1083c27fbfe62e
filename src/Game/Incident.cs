/*
 * Builds short diary-style lines describing player events and turns them into rows of a Parse
 * "Incident" class. A static table maps event names to lambdas that turn DynamicEvent.Args data
 * into a sentence. IncidentWithGameEvent looks up that text, and when there is some, it snapshots
 * the player's clock time, coordinates, transport, money, health and date-line-adjusted day into a
 * new Incident. The parseObject getter later copies those fields onto a fresh ParseObject,
 * returning null if any step throws. Events whose name has no handler produce no incident.
 */
using System.Collections.Generic;
using System.Globalization;
using Game.Player;
using GameResources.Items;
using GameResources.MapData;
using Newtonsoft.Json;
using UnityEngine;
using Utils;
using Parse;
using GameData.Multiplayer;
using GameData.Multiplayer.Parse;
using Time = Utils.Time;
using Random = Utils.Random;


namespace Game
{
    /// <summary>
    /// Under opt-in, Json.NET serializes only the [JsonProperty] backing fields below; the
    /// overriding properties are not written separately.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Incident : IncidentBase
    {
        [JsonProperty] private string _text;
        [JsonProperty] private Vector2 _coordinates;
        [JsonProperty] private Time _clockTime;
        [JsonProperty] private string _transportType;
        [JsonProperty] private string _gameEvent;
        [JsonProperty] private GameData.MoneyValue _money;
        [JsonProperty] private int _health;
        /// <summary>
        /// Copied from player.dayNumberAdjustedForDateLine when the incident is built from a game
        /// event.
        /// </summary>
        [JsonProperty] private int _dayAdjustedForDateLine;

        public override string text { get { return _text; } set { _text = value; } }
        public override Vector2 coordinates { get { return _coordinates; } set { _coordinates = value; } }
        public override Time clockTime { get { return _clockTime; } set { _clockTime = value; } }
        public override string transportType { get { return _transportType; } set { _transportType = value; } }
        public override string gameEvent { get { return _gameEvent; } set { _gameEvent = value; } }
        public override GameData.MoneyValue money { get { return _money; } set { _money = value; } }
        public override int health { get { return _health; } set { _health = value; } }
        public override int dayAdjustedForDateLine { get { return _dayAdjustedForDateLine; } set { _dayAdjustedForDateLine = value; } }

        /// <summary>
        /// Builds a new ParseObject on every get rather than caching one, so changes made to the
        /// fields between reads are reflected.
        /// </summary>
        public override ParseObject parseObject
        {
            get
            {
                ParseObject incidentObject = null;
                
                try
                {
                    incidentObject = new ParseObject("Incident");
                    incidentObject.ACL = ParseHelpers.defaultACL;
                    
                    incidentObject["text"] = text;
                
                    // A null transport type or event leaves that column unset on the row instead
                    // of writing null.
                    if (transportType != null)
                    {
                        incidentObject["transportType"] = transportType;
                    }
                
                    // Stored as text in the form "{x, y}", with '.' as the decimal separator
                    // whatever the device's locale.
                    incidentObject["coordinates"] = string.Concat("{", coordinates.x.ToString(CultureInfo.InvariantCulture), ", ", coordinates.y.ToString(CultureInfo.InvariantCulture), "}");
                    // Only the minutes value of the clock time is stored.
                    incidentObject["clockTime"] = clockTime.minutes;
                    
                    if (gameEvent != null)
                    {
                        // The event name is stored with a "k" prefix, e.g. "PlayerSleptRough"
                        // becomes "kPlayerSleptRough".
                        incidentObject["gameEvent"] = ConvertEventNameToParseName(gameEvent);
                    }
                    
                    // Money goes to Parse as an integer count of pence.
                    incidentObject["moneyInPence"] = money.pence;
                    incidentObject["health"] = health;
                    
                    incidentObject["dayAdjustedForDateLine"] = dayAdjustedForDateLine;
                }
                catch (System.Exception)
                {
                    // Any exception discards the partly filled object, so callers of parseObject
                    // must handle null.
                    incidentObject = null;
                }

                return incidentObject;
            }
        }

        private static string ConvertEventNameToParseName(string gameEvent)
        {
            return "k" + gameEvent;
        }

        // @NOTE - This can probably only be used as an initial default, and not as an observed key set.
        // Parse requires table schema changes to allow table to accept new event types (minor changes in the Parse regard, but superseding)
        public static ICollection<string> supportedGameEventNames { get { return _gameEventTextHandlers.Keys.AsReadOnly(); } }

        /// <summary>
        /// Yields null when no handler is registered for the event name, because GetOrDefault
        /// returns null and the ?. call then skips the invoke.
        /// </summary>
        private static string IncidentTextForGameEvent(DynamicEvent.Args eventArgs)
        {
            var handler = _gameEventTextHandlers.GetOrDefault(eventArgs.name);
            return handler?.Invoke(eventArgs);
        }

        /// <summary>
        /// Returns null for events without text. The snapshot reads the global clock and the
        /// current player state at call time, not values carried in the event args.
        /// </summary>
        public static Incident IncidentWithGameEvent(DynamicEvent.Args eventArgs)
        {
            var incidentText = IncidentTextForGameEvent(eventArgs);
            if (incidentText != null)
            {
                var incident = IncidentWithText(incidentText, GameData.Static.clock.currentTime, player.coordinates);
                incident.transportType = player.mostRecentTransportType;
                incident.gameEvent = eventArgs.name;
                incident.money = player.money;
                incident.health = player.health;

                incident.dayAdjustedForDateLine = player.dayNumberAdjustedForDateLine;
        
                return incident;
            }

            return null;
        }

        public static Incident IncidentWithText(string incidentText, Time clockTime, Vector2 coordinates)
        {
            // The object initializer sets the private fields directly. Money, health, event and
            // day keep their defaults until the caller fills them.
            return new Incident{ _text = incidentText, _clockTime = clockTime, _coordinates = coordinates};
        }

        public Incident() : base() { }

        /// <summary>
        /// Each handler reads values from eventArgs.data under fixed keys and formats one sentence.
        /// Several handlers pick their wording at random, so repeated events read differently.
        /// </summary>
        private static Dictionary<string, System.Func<DynamicEvent.Args, string>> CreateGameEventTextHandlers()
        {
            var gameEventTextHandlers = new Dictionary<string, System.Func<DynamicEvent.Args, string>>();
            
            gameEventTextHandlers.Add("PlayerArrivedAtCity", eventArgs => 
            {
                var data = eventArgs.data;
                var city = (ICityInfo)data["city"];
                var time = (Time)data["time"];
                // Only the hours part is turned into words, with 0 minutes passed, so the time
                // reads as a whole hour.
                var naturalTimeString = TextGen.Calendar.TimeInWordsForHours((int)time.hoursPart.hours, 0);
                // A value below 0.5 gives the short form. For example, 0.3 yields "Arrived in "
                // plus the city name, while 0.7 also appends " at " and the hour in words.
                float random = Random.RandomFloat();
                if (random < 0.5f)
                {
                    return "Arrived in " + city.displayName;
                }
                else
                {
                    return "Arrived in " + city.displayName + " at " + naturalTimeString;
                }
            });

            gameEventTextHandlers.Add("PlayerBeganTravellingTo", eventArgs => 
            {
                var data = eventArgs.data;
                var city = data["city"] as ICityInfo;
                return "Departed for " + city.displayName;
            });

            gameEventTextHandlers.Add("PlayerDidBribe", eventArgs => 
            {
                var data = eventArgs.data;
                var journey = data["journey"] as IJourneyInfo;
                // One of the two verbs is picked at random, followed by " early on the " and the
                // route name.
                return (new List<string>{"Departed", "Left"}.GetRandomItem()) + " early on the " + journey.routeName;
            });

            gameEventTextHandlers.Add("PlayerBoughtPreciousItem", eventArgs => 
            {
                var data = eventArgs.data;
                var item = data["item"] as IItem;
                var price = (GameData.MoneyValue)data["price"];
                return string.Format("{0}, bought for {1}!", item.displayName, price.ToString());
            });

            gameEventTextHandlers.Add("PlayerDidSellForProfit", eventArgs => 
            {
                var data = eventArgs.data;
                var item = data["item"] as IItem;
                var price = (GameData.MoneyValue)data["price"];
                return string.Format("{0}, sold for {1}!", item.displayName, price.ToString());
            });

            gameEventTextHandlers.Add("PlayerChangedCourse", eventArgs => 
            {
                // This handler ignores the event data and reads the destination from the player's
                // active journey.
                var destinationCity = player.activeJourney.destinationCity;
                // Waypoints and destinations without a display name get the generic "Changed
                // course!" text.
                if (destinationCity.displayName != null && !destinationCity.isWaypoint)
                {
                    return (new List<string>{"Changed destination to", "Changed course for", "Altered direction to", "Re-routed to"}.GetRandomItem()) + " " + destinationCity.displayName;
                }
                else
                {
                    return "Changed course!";
                }
            });

            gameEventTextHandlers.Add("PlayerDidLoseSuitcase", eventArgs => 
            {
                return "Lost a suitcase!";
            });

            gameEventTextHandlers.Add("PlayerDidLoseAllSuitcases", eventArgs => 
            {
                return "Lost all my luggage!";
            });

            gameEventTextHandlers.Add("IncidentWorthyFoggPresenceChanged", eventArgs => 
            {
                var data = eventArgs.data;
                
                // A true "withoutFogg" flag gives the separation text, and false gives the reunion
                // text.
                return !(bool)data["withoutFogg"] ? "Reunited with Monsieur Fogg!" : "Separated from Monsieur Fogg!";
            });

            gameEventTextHandlers.Add("PlayerSleptRough", eventArgs => 
            {
                var data = eventArgs.data;
                var city = (ICityInfo)data["city"];
                return "Slept rough in " + city.displayName;
            });

            gameEventTextHandlers.Add("PlayerGotFundsFromBank", eventArgs => 
            {
                var data = eventArgs.data;
                // The amount is unboxed as int and then widened to long, so the boxed value must
                // be exactly an int or the unbox throws InvalidCastException.
                var moneyAmountStr = TextGen.Money.PriceInPounds(GameData.MoneyValue.ForPounds((long)(int)data["amount"]));
                var city = (ICityInfo)data["city"];
                return "Collected " + moneyAmountStr + " from the bank in " + city.displayName;
            });

            gameEventTextHandlers.Add("PlayerWentBegging", eventArgs => 
            {
                var data = eventArgs.data;
                var city = (ICityInfo)data["city"];
                return "Begged for aid on the streets of " + city.displayName;
            });

            gameEventTextHandlers.Add("StoryReportedIncident", eventArgs =>
            {
                // Story-driven incidents supply their text verbatim.
                return (string)eventArgs.data["text"];
            });
            
            return gameEventTextHandlers;
        }

        private static IPlayer player { get { return global::Game.Static.player; } }
        /// <summary>
        /// Built once during static initialization; supportedGameEventNames exposes the keys of
        /// this table.
        /// </summary>
        private static Dictionary<string, System.Func<DynamicEvent.Args, string>> _gameEventTextHandlers = CreateGameEventTextHandlers();
    }
}
