/*
 * Displays a ghost info card and keeps it current over time. Awake caches the background image and
 * the day, last-update, money and health texts. Start fills them at once instead of waiting for
 * the base Update. Update counts down a one-second timer and marks the card dirty each time the
 * timer expires, so the base Update reruns UpdateFromCurrentInfoCard about once a second. This
 * keeps relative wording such as "minutes ago" and the selection highlight fresh. Each refresh
 * reads the shared game clock and the globe view's multiplayer manager, so both must exist before
 * the first refresh. A click raises "InfoCardTappedGhost" and then notifies OnClick subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;
using GameData;
using GameData.Multiplayer;
using TMPro;
using GameData.Clues;
using GameViews.Globe;

namespace GameViews.InfoCard {
	public class GhostCardView : InfoCardView {
			
		public new GhostInfoCard infoCard {
			get => 	(GhostInfoCard)base.infoCard;
			set => base.infoCard = value;
		}

		/// <summary>
		/// Background tints set in the inspector; selectedColor applies while this card's ghost is
		/// the multiplayer manager's selected ghost.
		/// </summary>
		public Color selectedColor;
		public Color defaultColor;
		private Image _backgroundImage;

		private TMP_Text _dayNumbersText;
		private TMP_Text _whenUpdatedText;
		private TMP_Text _moneyText;
		private TMP_Text _healthText;

		private static IClock clock => GameData.Static.clock;
		private static IGlobeView globeView => Static.globeView;

		/// <summary>
		/// Starts full, so the first timed refresh comes one second after updates begin.
		/// </summary>
		private float _refreshTimer = kRefreshDuration;
		private const float kRefreshDuration = 1f;
		
		// ---------------------------------------------------------------------
		// INIT
		// ---------------------------------------------------------------------

		protected override void Awake() {
			
			GameObject backgroundGO = gameObject.FindChildWithName("Background");
			_backgroundImage = backgroundGO.GetComponent<Image>();
			
			GameObject numDaysGO = gameObject.FindChildWithName("DayNumbersText");
			_dayNumbersText = numDaysGO.GetComponent<TMP_Text>();
			
			GameObject whenUpdatedGO = gameObject.FindChildWithName("WhenUpdatedText");
			_whenUpdatedText = whenUpdatedGO.GetComponent<TMP_Text>();
			
			GameObject moneyLayoutContainerGO = gameObject.FindChildWithName("MoneyText");
			_moneyText = moneyLayoutContainerGO.GetComponent<TMP_Text>();
			
			GameObject healthLayout = gameObject.FindChildWithName("HealthLayout");
			// HealthText is searched for under HealthLayout rather than under the card root.
			GameObject healthLayoutContainerGO = healthLayout.FindChildWithName("HealthText");
			_healthText = healthLayoutContainerGO.GetComponent<TMP_Text>();
			
		}
		
		/// <summary>
		/// Start fills the card immediately. Because dirty also starts true, the base Update draws
		/// it again on the first frame if a card is set.
		/// </summary>
		protected override void Start() {
			UpdateFromCurrentInfoCard();
		}


		// ---------------------------------------------------------------------
		// REFRESH
		// ---------------------------------------------------------------------

		protected override void Update() {
			_refreshTimer -= Time.deltaTime;
			// Resetting to the full duration rather than adding it discards any overshoot, so
			// refreshes land slightly later than exactly once per second.
			if (_refreshTimer <= 0f) {
				_refreshTimer = kRefreshDuration;
				dirty = true;
			}
			base.Update();
		}
		
		
		// ---------------------------------------------------------------------
		// INPUT
		// ---------------------------------------------------------------------

		public override void OnClicked() {
			
			// The event is raised before base.OnClicked, the reverse of ClueCardView, so event
			// listeners run before OnClick subscribers.
			DynamicEvent.Raise("InfoCardTappedGhost", new Dictionary<string, object>() {
				{ "ghost", infoCard.ghost }
			});
			
			base.OnClicked();
		}
		
		// ---------------------------------------------------------------------
		// REFRESH
		// ---------------------------------------------------------------------
		
		protected override void UpdateFromCurrentInfoCard() {
			Ghost ghost = infoCard.ghost;

			//Background
			if (globeView.multiplayerManager.selectedGhost == ghost) {
				_backgroundImage.color = selectedColor;
			} else {
				_backgroundImage.color = defaultColor;
			}
			
			//Day
			int currentDay = (int)(clock.currentTime.days);
			// Example: the clock at day 3.7 truncates to 3; a ghost at day 5 then shows "DAY
			// 3/<b>5</b>", while a ghost at day 3 or lower shows only "DAY <b>3</b>".
			int ghostCurrentDay = infoCard.ghost.numberOfDays;
			String dayText = "";
			if(ghostCurrentDay > currentDay) {
				dayText = "DAY " + currentDay + "/" + "<b>" + ghostCurrentDay + "</b>";
			} else {
				dayText = "DAY " + "<b>" + ghostCurrentDay + "</b>";
			}
			_dayNumbersText.text = TextMarkup.Parse(dayText);

			//Date
			String updateText;
			DateTime cardTime = ghost.lastUpdated;
			// The age is measured against UtcNow, so lastUpdated is treated as UTC. Ages under
			// seven days get a wording bucket; older ones get a fixed phrase.
			var timeDiff = DateTime.UtcNow - cardTime;
			if(timeDiff.TotalDays < 7) {
				String descriptiveInterval = DescriptionOfTimeIntervalSinceUpdate(timeDiff);
				updateText = "Updated " + "<b>" + descriptiveInterval + "</b>";
			} else {
				updateText = "Updated " + "a while ago";
			}
			_whenUpdatedText.text = TextMarkup.Parse(updateText);

			//Money & health
			_moneyText.text = "£" + ghost.latestMoney.pounds;
			_healthText.text = "" + ghost.latestHealth;
		}

		/// <summary>
		/// The checks run in order, so each branch only sees ages at or above the previous
		/// threshold. For example, 90 minutes gives "a few hours ago", 36 hours gives "yesterday",
		/// 50 hours gives "two days ago", and 3 to under 7 days gives "a few days ago". A negative
		/// span falls into "seconds ago".
		/// </summary>
		private String DescriptionOfTimeIntervalSinceUpdate(TimeSpan timeDiff) {
			if (timeDiff.TotalMinutes < 1) {
				return "seconds ago";
			} else if (timeDiff.TotalHours < 1) {
				return "minutes ago";
			} else if (timeDiff.TotalDays < 1) {
				return "a few hours ago";
			} else if (timeDiff.TotalDays < 2) {
				return "yesterday";
			} else if (timeDiff.TotalDays < 3) {
				return "two days ago";
			}
			return "a few days ago";
		}
	}
}
