/*
 * Displays a departure info card as read-only text and an icon. Awake finds four named children
 * (InfoText, TransportImage, LuggageText, HeartText) and caches their components.
 * UpdateFromCurrentInfoCard runs from the base Update whenever the card is dirty, and copies the
 * card's marked-up text, transport sprite, luggage count and health change into them. Unlike
 * EmbarkCardView, it has no button and raises no event of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using GameData;
using GameData.Multiplayer;
using TMPro;
using GameData.Clues;

namespace GameViews.InfoCard {
	public class DepartureCardView : InfoCardView {
			
		/// <summary>
		/// Typed view of the base card; the getter casts, so a non-departure card in the base field
		/// makes reads throw.
		/// </summary>
		public new DepartureInfoCard infoCard {
			get => 	(DepartureInfoCard)base.infoCard;
				set => base.infoCard = value;
		}
		
		private TMP_Text _infoText;
		private Image _transportIcon;
		private TMP_Text _luggageText;
		private TMP_Text _healthText;

		// ---------------------------------------------------------------------
		// INIT
		// ---------------------------------------------------------------------

		protected override void Awake() {
			GameObject infoTextContainer = gameObject.FindChildWithName("InfoText");
			_infoText = infoTextContainer.GetComponent<TMP_Text>();
			
			GameObject transportContainer = gameObject.FindChildWithName("TransportImage");
			_transportIcon = transportContainer.GetComponent<Image>();
			
			GameObject luggageContainer = gameObject.FindChildWithName("LuggageText");
			_luggageText = luggageContainer.GetComponent<TMP_Text>();
			
			GameObject healthContainer = gameObject.FindChildWithName("HeartText");
			_healthText = healthContainer.GetComponent<TMP_Text>();
		}


		// ---------------------------------------------------------------------
		// REFRESH
		// ---------------------------------------------------------------------
		
		protected override void UpdateFromCurrentInfoCard() {
			_infoText.text = infoCard.markedUpText;
			_transportIcon.sprite = infoCard.transportIcon;
			// A luggage count of 3 shows as "x3"; the health change is shown with its default
			// ToString formatting.
			_luggageText.text = "x" + infoCard.luggageCount;
			_healthText.text = infoCard.healthChange.ToString();
		}
	}
}
