/*
 * Builds hint clues about cities and journeys, dropping any the player cannot reach from their
 * next scheduled city. Most clue types also skip anything already covered by the passed-in clue
 * list, which may be null. ClueAboutCity gathers candidates for a range of clue types through
 * ClueForCityOfType and picks one with the game data's random helper. ClueAboutJourney pools a
 * direct-journey clue and a connection clue and picks one at random. Reachability is a generous
 * route-finder query for the player's current day, and the chosen clue is stamped with the
 * speaker's name.
 */
using GameData.Clues;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameData.Clues
{
	public class ClueGeneration : MonoBehaviour, IClueGeneration
	{
		/// <summary>
		/// Each access reads the global game state afresh, so game, gameData and player are not
		/// cached in this component.
		/// </summary>
		private static Game.IGame game { get { return Game.Static.game; } }
		private IGameData gameData { get { return Static.gameData; } }
		private Game.Player.IPlayer player { get { return game.player; } }

		public Clue ClueAboutCity(GameResources.MapData.ICityInfo city, IList<Clue> preExistingClues, string speakerName)
		{
			// London skips both the reachability check and the type loop, and gets only a
			// best-route clue, which may be null.
			if (city.isLondon)
			{
				return ClueAboutBestRouteTo(city);
			}

			if (!CanPlayerReach(city))
			{
				return null;
			}

			var cluesInUse = new List<Clue>();

			// Walks Clue.ClueType values in declared order up to DataBestRouteToYIsViaX inclusive.
			// City facts are in range only when this city is the player's next scheduled stop.
			for (Clue.ClueType clueType = (city == player.nextScheduledCity) ? Clue.ClueType.CityFact : Clue.ClueType.DataCityUnavailableFeatures;
				clueType <= Clue.ClueType.DataBestRouteToYIsViaX;
				++clueType)
			{
				var cluesOfType = ClueForCityOfType(city, clueType, preExistingClues);
				if (cluesOfType.Count > 0)
				{
					cluesInUse.AddRange(cluesOfType);
				}
			}

			// A null pick is returned as is, without a speaker name.
			var clue = gameData.random.PickViableElementFromArray(cluesInUse, 0.9f);

			if (clue != null)
			{
                clue.sourcePersonName = speakerName;
			}

			return clue;
		}

		public Clue ClueAboutJourney (GameResources.MapData.IJourneyInfo journey, IList<Clue> preExistingClues, string speakerName)
		{
			if (journey.startCity == null || !CanPlayerReach (journey.startCity))
			{
				return null;
			}

			var cluesInUse = new List<Clue> ();

			var clueAboutJourney = ClueForJourneyWithExistingClues (journey, preExistingClues);
			if (clueAboutJourney != null) {
				cluesInUse.Add (clueAboutJourney);
			}

			var clueAboutConnectionsForJourney = ClueForJourneyConnectionForWithExistingClues(journey, preExistingClues);
			if (clueAboutConnectionsForJourney != null)
			{
				cluesInUse.Add(clueAboutConnectionsForJourney);
			}


			Clue clue = null;

			if (cluesInUse.Count > 0) {
				clue  = cluesInUse.GetRandomItem();
				if (clue != null)
				{
                    clue.sourcePersonName = speakerName;
				}
			}

			return clue;
		}


		public IList<Clue> ClueForCityOfType(GameResources.MapData.ICityInfo city, Clue.ClueType clueType, IList<Clue> existingClues)
		{
			var availableClues = new List<Clue> ();

			if (clueType == Clue.ClueType.CityFact)
			{
				var fact = GameResources.Static.factData.FactForCity(city);
				if (fact != null)
				{
					availableClues.AddRange(fact.CluesBasedOnFact(existingClues));
				}
			}
			else if (clueType == Clue.ClueType.DataCityUnavailableFeatures)
			{
				// Offered only when the city lacks a market, bank or hotel. The duplicate check
				// matches on type alone, so one such clue about any city blocks another.
				if (city.hasMarket && city.hasBank && city.hasHotel)
				{
					// available
				}
				else if (DoExistingCluesIncludeOneOfType(existingClues, clueType))
				{
					// do not repeat this clue
				}
				else
				{
					availableClues.Add(Clue.CreateClueWithType(Clue.ClueType.DataCityUnavailableFeatures, city));
				}
			}
			else if (clueType == Clue.ClueType.DataCityMarketPreciousItemAvailable)
			{
				// Candidates are precious or trading items the player does not carry, whose
				// premium market exists and is reachable from this city, with no existing clue of
				// this type about the same item.
				foreach (var marketItem in new List<MarketItem>(gameData.markets.MarketForCity(city).items))
				{
					var item = marketItem.item;
					if (item.type == GameResources.Items.ItemType.Precious ||
						item.type == GameResources.Items.ItemType.Trading)
					{
						if (player.CarriedQuantityOfItem(item) <= 0) // skip ones they've got!
						{
							if (gameData.markets.PremiumMarketForItemFromCity(item, city) != null)
							{
								if (DoesRouteExistFrom(city, gameData.markets.PremiumMarketForItemFromCity(item, city)))
								{
									if (!DoExistingCluesIncludeOneOfTypeAboutItem(existingClues, clueType, item))
									{
										var clue = Clue.CreateClueForPreciousItemAvailableItemAtCity(item, city);
										availableClues.Add(clue);
									}
								}
							}

						}
					}
				}
			}
			else if (clueType == Clue.ClueType.DataCityMarketCanSellForGoodMoney)
			{
				// Uses Strict criteria and excludes precious and story items. Duplicates are
				// checked against DataCityMarketPreciousItemAvailable clues, and the clue comes
				// from the same factory as the precious-item branch.
				var items = player.ItemsWorthSellingIn(city, Game.Player.GenerousCriteria.Strict);
				foreach (var item in items)
				{
					if (item.type != GameResources.Items.ItemType.Precious &&
					    item.type != GameResources.Items.ItemType.Story)
					{
						if (!DoExistingCluesIncludeOneOfTypeAboutItem(existingClues, Clue.ClueType.DataCityMarketPreciousItemAvailable, item))
						{
							var clue = Clue.CreateClueForPreciousItemAvailableItemAtCity(item, city);
							availableClues.Add(clue);
						}
					}
				}
			}
			else if (clueType == Clue.ClueType.DataBestRouteToYIsViaX)
			{
				// Allows at most one best-route clue per existing list, judged by type alone.
				if (!DoExistingCluesIncludeOneOfType(existingClues, clueType))
				{
					var clue = ClueAboutBestRouteTo(city);

					if (clue != null)
					{
						availableClues.Add(clue);
					}
				}
			}
			else if (clueType == Clue.ClueType.DataJourney || clueType == Clue.ClueType.DataJourneyConnectsWithJourney)
			{
				// Yields one clue per qualifying outbound journey, using the journey or connection
				// helper chosen by clueType.
				foreach (var outboundJourney in city.outboundJourneys)
				{
					Clue clueAboutJourney = null;
					if (clueType == Clue.ClueType.DataJourney)
					{
						clueAboutJourney = ClueForJourneyWithExistingClues(outboundJourney, existingClues);
					}
					else
					{
						clueAboutJourney = ClueForJourneyConnectionForWithExistingClues(outboundJourney, existingClues);
					}

					if (clueAboutJourney != null)
					{
						availableClues.Add(clueAboutJourney);
					}
				}
			}

			return availableClues;
		}

		Clue ClueForJourneyWithExistingClues(GameResources.MapData.IJourneyInfo journey, IList<Clue> existingClues)
		{

			// Offered only when the player check passes with the flag set and no existing clue
			// applies to this journey.
			if (player.JourneySuitableForCluingGivenState(journey, true) &&
				!DoExistingCluesAboutJourney(existingClues, journey))
			{
				return Clue.CreateClueForJourney(journey);
			}

			return null;
		}

		Clue ClueForJourneyConnectionForWithExistingClues(GameResources.MapData.IJourneyInfo outboundJourney, IList<Clue> existingClues)
		{
			// Connection clues are only for journeys the same check rejects with the flag clear,
			// and only when they run fewer than six times a week.
			if (player.JourneySuitableForCluingGivenState(outboundJourney, false))
			{
				return null;
			}

			if (outboundJourney.info.departuresPerWeek >= 6)
			{
				return null;
			}

			foreach (var candidateJourney in player.visibleJourneysWorldwide)
			{
				// A candidate must arrive at the outbound start city before the outbound departs,
				// belong to another journey set and not start from the outbound destination. For
				// outbound A to B departing at 10, a C to A arrival at 8 qualifies, but a B to A
				// one does not. The first such candidate whose start is reachable is returned.
				if (candidateJourney.destinationCity == outboundJourney.startCity &&
					candidateJourney.info.arrivalTime < outboundJourney.info.departureTime &&
					candidateJourney.info.journeySet != outboundJourney.info.journeySet &&
					candidateJourney.startCity != outboundJourney.destinationCity)
				{
					if (!DoExistingCluesAboutJourneyConnectionsFor(existingClues, outboundJourney))
					{
						if (DoesRouteExistFrom(player.nextScheduledCity, candidateJourney.startCity))
						{
							return Clue.CreateClueForJourneyConnectingWellWithPreviousJourney(outboundJourney,
																							  candidateJourney);
						}
					}
				}
			}

			return null;
		}

		bool DoExistingCluesIncludeOneOfType(IList<Clue> existingClues, Clue.ClueType clueType)
		{
			if (existingClues != null)
			{
				foreach (var existingClue in existingClues)
				{
					if (existingClue.clueType == clueType)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool DoExistingCluesIncludeFact(IList<Clue> existingClues, string fact)
		{
			if (existingClues != null)
			{
				foreach (var existingClue in existingClues)
				{
					if (existingClue.clueType == Clue.ClueType.CityFact && fact == existingClue.text)
					{
						return true;
					}
				}
			}
			return false;
		}

		bool DoExistingCluesAboutJourney(IList<Clue> existingClues, GameResources.MapData.IJourneyInfo journey)
		{
			if (existingClues != null)
			{
				foreach (var existingClue in existingClues)
				{
					if (existingClue.AppliesToJourney(journey))
					{
						return true;
					}
				}
			}
			return false;
		}

		bool DoExistingCluesAboutJourneyConnectionsFor(IList<Clue> existingClues,
													   GameResources.MapData.IJourneyInfo journey)
		{
			if (existingClues != null)
			{
				foreach (var existingClue in existingClues)
				{
					if (existingClue.clueType == Clue.ClueType.DataJourneyConnectsWithJourney &&
						existingClue.AppliesToJourney(journey))
					{
						return true;
					}
				}
			}
			return false;
		}


		bool DoExistingCluesIncludeOneOfTypeAboutItem(IList<Clue> existingClues, Clue.ClueType clueType, GameResources.Items.IItem item)
		{
			if (existingClues != null)
			{
				foreach (var existingClue in existingClues)
				{
					if (existingClue.clueType == clueType)
					{
						// Both operands are interface-typed, so == compares references.
						if (existingClue.item == item)
						{
							return true;
						}
					}
				}
			}
			return false;
		}


		Clue ClueAboutBestRouteTo(GameResources.MapData.ICityInfo endCity)
		{
			const float maximumDeltaInMeasuringStickDistanceEastOfLondonBetweenCityAndHub = 0.5f;

			var startCity = player.nextScheduledCity;

			// Only cities at most 0.5 farther east than the start are considered, and westward
			// ones always pass. Start 1.2 and end 1.8 give 0.6, so there is no clue.
			if (((endCity.distanceEastOfLondon - startCity.distanceEastOfLondon) > maximumDeltaInMeasuringStickDistanceEastOfLondonBetweenCityAndHub))
			{
				return null;
			}

			var routeFinder = GameResources.MapData.RouteFinder.RouteFinder.CreateUsingGenerousInformation(startCity, endCity, player.dayNumber);
			var bestRoute = routeFinder.bestRoute;

			if (bestRoute == null)
			{
				return null;
			}

			// Needs a start, at least one intermediate city and an end.
			if (bestRoute.citiesOnRoute.Count < 3)
			{
				return null;
			}

			if (bestRoute.crossesMeridianLine)
			{
				return null;
			}

			// Picks an intermediate stop, never the first or last. With exactly three cities,
			// index 1 is used directly; with five, the range passed is 1 to 3.
			var intermediateCityIndex = bestRoute.citiesOnRoute.Count - 2 == 1 ? 1 : Utils.Random.RandomInt(1, bestRoute.citiesOnRoute.Count - 2);
			var cityAlongTheRoute = bestRoute.citiesOnRoute[intermediateCityIndex];

			return Clue.CreateClueForCityReachableViaCity(endCity, cityAlongTheRoute);
		}

		bool CanPlayerReach(GameResources.MapData.ICityInfo city)
		{
			return DoesRouteExistFrom(player.nextScheduledCity, city);
		}

		public bool DoesRouteExistFrom(GameResources.MapData.ICityInfo startCity, GameResources.MapData.ICityInfo endCity)
		{
			// Builds a full route finder on every call, for the player's current day; any best
			// route counts as reachable.
			var routeFinder = GameResources.MapData.RouteFinder.RouteFinder.CreateUsingGenerousInformation(startCity, endCity, player.dayNumber);
			var bestRoute = routeFinder.bestRoute;

			if (bestRoute == null)
			{
				return false;
			}

			return true;
		}

		private static GameResources.MapData.IMapData mapData { get { return GameResources.Static.mapData; } }

	}
}
