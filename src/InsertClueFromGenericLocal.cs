/*
 * Inserts generated text into a story, either a newspaper headline about the player's next
 * scheduled city or a clue about a city further along the route, optionally tied to a speaker. The
 * dictionary constructor picks one of these paths and stores its result, and the token constructor
 * restores that result from saved data. generatedText reads whichever result is present and falls
 * back to a random filler line when neither a headline nor a clue exists. tokenOfData saves and
 * restores the stored text and clue under fixed keys.
 */
using System.Collections.Generic;
using GameData.Clues;
using GameResources.MapData;
using Teltedor;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Tag to insert a story clue either from a local city, linked to the NPC, or newspaper clue from the next city on the
// player's day-schedule.
public class InsertClueFromGenericLocal : IStoryCustomContent {

    Clue _generatedClue;
    string _generatedText;

    public Clue generatedClue {
        get {
            return _generatedClue;
        }
    }

    public string generatedText {
        get {
            if (_generatedText != null)
                return _generatedText;

            // Stored text, which holds the headline, takes priority; otherwise the clue is phrased
            // in its in-game context, and with no clue a random filler line is returned.
            return _generatedClue != null ? _generatedClue.StatementInContext(Clue.ClueContextType.InGame) : RandomFailText;
        }
    }

    string RandomFailText {
        get {
            string[] failtexts = {
                "travel can be bad for the soul.",
                "some people find conversations quite tiring.",
                "not everything you hear is always true.",
                "the weather in London had been poor.",
                "the World's Fair in Paris had been a roaring success!",
                "while we had been travelling, a bomb had gone off in Belgrade.",
                "I was quite behind on London fashions!",
                "some people can be most rude.",
                "not all jokes translate well..."
            };

            int randomIndex = Utils.Random.RandomInt(0, failtexts.Length);
            // The leading space lets the filler run on from text that comes before it.
            return " " + failtexts[randomIndex];
        }
    }

    /// <summary>
    /// The getter writes the "_generatedClue" and "generatedText" keys, and the setter reads those
    /// same keys, so saved data restores both fields; a field left null is not written and comes
    /// back as whatever ChildAsObject returns for a missing key.
    /// </summary>
    public JToken tokenOfData {
        // *** DEVELOPER NOTE: ***
        // As you add fields to this class, remember to add them here!
        get {
            JObject myData = new JObject();

            // Main data
            if (_generatedClue != null)
                myData["_generatedClue"] = _generatedClue.tokenOfData;
            if (_generatedText != null)
                myData["generatedText"] = _generatedText;

            return myData;
        }
        set {
            // Main data
            _generatedClue = value.ChildAsObject<Clue>("_generatedClue");
            _generatedText = value.ChildAsObject<string>("generatedText");

        }
    }

    public InsertClueFromGenericLocal() {
    }


    public InsertClueFromGenericLocal(Dictionary<string, object> userDictionary) {

        object isNewspaper = false;
        // A missing "isNewspaper" entry or a false value both take the clue path; only a true
        // value produces a headline, and in that case no clue is generated.
        if (userDictionary.TryGetValue("isNewspaper", out isNewspaper) && (bool)isNewspaper) {
            this._generatedText = GenerateNewsStory();
        } else {
            object speakerName;
            // Without a "speakerName" entry the clue is generated with a null speaker.
            if (userDictionary.TryGetValue("speakerName", out speakerName)) {
                this._generatedClue = GenerateClueWithSpeaker((string)speakerName);
            } else {
                this._generatedClue = GenerateClueWithSpeaker(null);
            }
        }
    }

    public InsertClueFromGenericLocal(JToken data) {
        tokenOfData = data;
    }

    string GenerateNewsStory() {
        ICityInfo nextCity = Game.Static.player.nextScheduledCity;

        string[] firstWords = new[] {"in row over", "beleagured by", "tackling", "free from", "'importing'", "threatened by"};
        string[] secondWords = new[] {"refugees", "telegraph lines", "copper shortage", "cattle influenza", "piracy increase", "gold prices"};

        string firstWord = firstWords.GetRandomItem();
        string secondWord = secondWords.GetRandomItem();

        // Tada, a headline!
        return string.Format("{0} {1} {2}", nextCity.displayName, firstWord, secondWord).ToUpper();
    }

    Clue GenerateClueWithSpeaker(string speakerName) {

        GameData.IGameData gameData = GameData.Static.gameData;
        Game.Player.IPlayer player = Game.Static.player;

        // Get the cities East of locale - that's where the player is heading
        List<ICityInfo> nextCitiesPutForward = MapUtils.OrderedCitiesFromListEastOfStartCity(gameData.cities.visibleCities, player.nextScheduledCity);

        // Pick first city (fewer clues for far away cities) with a viable clue that's NOT city fact
        Clue clue = gameData.random.PickViableElementFromArray(nextCitiesPutForward, city => {
            // Candidate cities are tried through this callback; returning null rejects a city, so
            // city-fact clues and failed generations both count as not viable.
            var cluegenerated = gameData.clueGeneration.ClueAboutCity(city, player.CluesForCity(city), speakerName);

            return cluegenerated != null && cluegenerated.clueType != Clue.ClueType.CityFact ? cluegenerated : null;

        }, 2.5f);

        // A null result is still returned; generatedText then falls back to a random filler line.
        if (clue == null) {
            Debug.Log("No proper clue found by generic clue system!");
        }

        return clue;
    }
}
