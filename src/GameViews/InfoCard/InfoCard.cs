/*
 * Builds the items an info-card can show. A static factory on InfoCard returns one of three
 * subclasses, wrapping a clue, a journey departure or a ghost. Departure cards fix their display
 * text and embark flag once, in the constructor, from the player's state at that moment, while
 * icon, luggage and health are read from static game services on every access. Clue and departure
 * cards define value equality, so cards built from the same data compare equal. SetHasBeenViewed
 * lets a caller mark a card as seen, and only clue cards act on it.
 */
using UnityEngine;
using GameData.Clues;
using GameData.Multiplayer;
using GameResources.MapData;
using Game.Player;
using GameData.Journeys;
using GameResources;
using Utils;

namespace GameViews.InfoCard
{
	/// <summary>
	/// Concept class, representing an element to be displayed in an info-card: a clue, a journey, a ghost, etc.
	/// </summary>
	public class InfoCard
	{
		/// <summary>
		/// Protected, and the subclass constructors are internal, so code in other assemblies must
		/// create cards through the factory methods below.
		/// </summary>
		protected InfoCard()
		{
		}

		#region Info card creation methods
		public static InfoCard CreateInfoCardWithClue(Clue clue)
		{
			return new ClueInfoCard(clue);
		}

		public static InfoCard CreateInfoCardForDepartureOnJourney(IJourneyInfo journey)
		{
			return new DepartureInfoCard(journey);
		}

		public static InfoCard CreateInfoCardForGhost(Ghost ghost)
		{
			return new GhostInfoCard(ghost);
		}
		#endregion

		/// <summary>
		/// The base version does nothing, and GhostInfoCard and DepartureInfoCard inherit it; only
		/// ClueInfoCard overrides it, clearing its clue's new flag.
		/// </summary>
		public virtual void SetHasBeenViewed()
		{
			// do nothing by default! Kind of abstract
		}
	}

	public class ClueInfoCard : InfoCard
	{
		public Clue clue { get; private set; }

		internal ClueInfoCard(Clue clue)
		{
			this.clue = clue;
		}

		public override void SetHasBeenViewed()
		{
			clue.isNew = false;
		}

		/// <summary>
		/// Null or any other card type gives false; otherwise the two wrapped clues are compared
		/// with ==.
		/// </summary>
		public override bool Equals(object other)
		{
			ClueInfoCard otherCard = other as ClueInfoCard;
			if (otherCard == null)
				return false;
			
			return this.clue == otherCard.clue;
		}

		public override int GetHashCode()
		{
			return clue.GetHashCode();
		}
	}

	public class DepartureInfoCard : InfoCard
	{
		public IJourneyInfo journey { get; private set; }

		public bool hasEmbarkButton { get; private set; }

		public string markedUpText { get; private set; }

		public Sprite transportIcon
		{
			get { return assetData.IconForTransport(journey.info.transportType); }
		}

		public string transportTitle
		{
			get { return journey.routeName; }
		}

		/// <summary>
		/// Field initializers run before the constructor body, so markedUpText is built with these
		/// default colours; changing them later does not rebuild the text.
		/// </summary>
		public Color transportInfoTextColor = Color.white;

		public Color timeInfoTextColor = new Color32(202, 80, 80, 255);

		internal DepartureInfoCard(IJourneyInfo journey)
		{
			this.journey = journey;

			// A count of zero days counts as departing today, and the time-of-day suffix is then
			// left out.
			bool isDepartingToday = player.DaysUntilNextSailingOf(journey) == 0;
			this.hasEmbarkButton = player.journeysAvailableToLeaveNow.Contains(journey);

			string daysUntilDepart = player.DescriptionOfDaysUntilNextSailingOf(journey).ToLower();
			// When not departing today, the suffix starts with a space so it follows the days
			// phrase directly inside the same colour tag.
			string timeToDeparture = isDepartingToday
				? ""
				: (" " + TextGen.Calendar.DescribeTimeToDeparture(0, (int)journey.info.departureTime.hours, journey.info.isFlexiblyTimed, false));

			// Rich-text string: route name in bold in the transport colour, then destination
			// display name, then the lower-cased days phrase and optional time in the time colour.
			this.markedUpText = string.Format("The <color=#{0}><b>{1}</b></color> departs for {2} <color=#{3}>{4}{5}</color>",
			                                  transportInfoTextColor.ToHexString(), journey.info.routeNameForUseInClues, journey.destinationCity.displayName,
			                                  timeInfoTextColor.ToHexString(), daysUntilDepart, timeToDeparture);
		}

		public int luggageCount
		{
			// Recomputed on every access as the journey's base luggage slots plus any extra the
			// player has for this journey.
			get { return journey.info.luggage.luggageSlots + player.ExtraLuggageForJourney(journey); }
		}

		public int healthChange
		{
			get
			{
				// The per-day effect is totalled over the journey's number of days in ink units,
				// then converted into the player's health units.
				var healthEffectPerDay = journeysData.HealthEffectPerDayOfJourney(journey);
				var totalHealthChangeInInk = journeysData.HealthChangeOverDays(healthEffectPerDay, journey.info.numberOfDays);
				return player.HealthFromInkHealth(totalHealthChangeInInk);
			}
		}

		/// <summary>
		/// These resolve the static services on each use, so cards can only be built or read once
		/// those statics are set.
		/// </summary>
		private static IPlayer player { get { return Game.Static.player; } }
		private static IJourneyData journeysData { get { return GameData.Static.journeyData; } }
		private static IAssetData assetData { get { return GameResources.Static.assetData; } }

		public override bool Equals(object other)
		{
			DepartureInfoCard otherCard = other as DepartureInfoCard;
			if (otherCard == null)
				return false;

			// Text and embark flag are compared too, so two cards for one journey built under
			// different player state are unequal.
			return this.journey == otherCard.journey
				&& this.markedUpText == otherCard.markedUpText
				&& this.hasEmbarkButton == otherCard.hasEmbarkButton;
		}

		public override int GetHashCode()
		{
			// Combines the same three fields that Equals compares, keeping hash and equality
			// consistent.
			return Hash.Combine(journey.GetHashCode(),
			                    markedUpText.GetHashCode(),
			                    hasEmbarkButton.GetHashCode());
		}
	}

	/// <summary>
	/// No equality override, so ghost cards compare by reference.
	/// </summary>
	public class GhostInfoCard : InfoCard
	{
		public Ghost ghost { get; private set; }

		internal GhostInfoCard(Ghost ghost)
		{
			this.ghost = ghost;
		}
	}
}
