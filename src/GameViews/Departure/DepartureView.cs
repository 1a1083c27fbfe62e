using GameData;
using GameResources.MapData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure {
	/// <summary>
	/// The departure dialog for one journey: where it goes, by what, when, for how long, with how
	/// much luggage, its effect on health and the price of the ticket. Embarking (only when the
	/// journey leaves now and the ticket is affordable) pays for the ticket and begins the
	/// journey; the luggage and close buttons ask the game to open the luggage or close the
	/// dialog. Shown and hidden by the Animator on DepartureViewCanvas/DepartureView.
	/// </summary>
	public class DepartureView : ShowHideViewUsingAnimatorBase, IDepartureView {
		public TMP_Text titleText;
		public TMP_Text infoText;
		public TMP_Text daysText;
		public TMP_Text costText;
		public TMP_Text luggageText;
		public TMP_Text healthText;
		public Image transportIcon;
		public Button embarkButton;

		private IJourneyInfo _journey;

		public IJourneyInfo journey {
			get { return _journey; }
			set {
				_journey = value;
				Refresh();
			}
		}

		bool canEmbark {
			get {
				return _journey != null
					&& player.journeysAvailableToLeaveNow.Contains(_journey)
					&& gameData.journeyData.CostOfTicketForJourney(_journey) <= player.money;
			}
		}

		public void OnClickedEmbark() {
			if (!canEmbark) {
				return;
			}
			PlayClickSFX();

			var journeyToBegin = _journey;
			player.SpendMoney(gameData.journeyData.CostOfTicketForJourney(journeyToBegin));
			player.BeginJourney(journeyToBegin);

			DynamicEvent.Raise("DepartureViewControllerRequestedClose");
		}

		public void OnClickedLuggage() {
			PlayClickSFX();
			DynamicEvent.Raise("DepartureViewControllerRequestedOpenLuggage");
		}

		public void OnClickedClose() {
			PlayClickSFX();
			DynamicEvent.Raise("DepartureViewControllerRequestedClose");
		}

		public void PressEnterKey() {
			OnClickedEmbark();
		}

		public void PressBackKey() {
			OnClickedClose();
		}

		void Refresh() {
			if (_journey == null) {
				return;
			}

			var info = _journey.info;
			titleText.text = _journey.destinationCity.displayName.ToUpper();
			infoText.text = string.Format("The {0} departs for {1} {2}.", info.routeNameForUseInClues, _journey.destinationCity.displayName, player.DescriptionOfDaysUntilNextSailingOf(_journey).ToLower());
			daysText.text = info.numberOfDays == 1 ? "1 day" : info.numberOfDays + " days";
			costText.text = TextGen.Money.PriceInPounds(gameData.journeyData.CostOfTicketForJourney(_journey));
			luggageText.text = "x" + (info.luggage.luggageSlots + player.ExtraLuggageForJourney(_journey));

			var healthEffectPerDay = gameData.journeyData.HealthEffectPerDayOfJourney(_journey);
			var totalHealthChangeInInk = gameData.journeyData.HealthChangeOverDays(healthEffectPerDay, info.numberOfDays);
			healthText.text = player.HealthFromInkHealth(totalHealthChangeInInk).ToString();

			transportIcon.sprite = GameResources.Static.assetData.IconForTransport(info.transportType);
			embarkButton.interactable = canEmbark;
		}

		protected override void OnShownValueChanged() {
			base.OnShownValueChanged();

			if (isShown) {
				Refresh();
			}
		}

		void PlayClickSFX() {
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
		}

		void Awake() {
			showHideAnimator = gameObject.FindChildWithName("DepartureViewCanvas").FindChildWithName("DepartureView").GetComponent<Animator>();

			isShown = false;
		}

		static Game.Player.IPlayer player { get { return Game.Static.player; } }
		static IGameData gameData { get { return GameData.Static.gameData; } }
	}
}
