/*
 * Displays a departure card that offers an embark action. Awake caches the transport name text
 * from the card root. It then finds the EmbarkButton child and caches the transport image, luggage
 * and heart texts from inside it, so those three must sit under that button in the prefab.
 * UpdateFromCurrentInfoCard fills them from the same DepartureInfoCard fields that
 * DepartureCardView uses, upper-casing the transport title. OnClickedEmbark plays a UI click sound
 * when game audio exists and raises "InfoCardChoseEmbarkOnJourney" with the card's journey.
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

namespace GameViews.InfoCard {
	public class EmbarkCardView : InfoCardView {
		
		public new DepartureInfoCard infoCard {
			get => (DepartureInfoCard)base.infoCard;
			set => base.infoCard = value;
		}
		
		private TMP_Text _transportName;
		private Image _transportIcon;
		private TMP_Text _luggageText;
		private TMP_Text _healthText;

		// ---------------------------------------------------------------------
		// INIT
		// ---------------------------------------------------------------------

		protected override void Awake() {
			GameObject transportNameContainer = gameObject.FindChildWithName("TransportNameText");
			_transportName = transportNameContainer.GetComponent<TMP_Text>();
			
			// The button is looked up once and used only as the search root for the three children
			// below.
			GameObject embarkButton = gameObject.FindChildWithName("EmbarkButton");
			
			GameObject transportContainer = embarkButton.FindChildWithName("TransportImage");
			_transportIcon = transportContainer.GetComponent<Image>();
			
			GameObject luggageContainer = embarkButton.FindChildWithName("LuggageText");
			_luggageText = luggageContainer.GetComponent<TMP_Text>();
			
			GameObject healthContainer = embarkButton.FindChildWithName("HeartText");
			_healthText = healthContainer.GetComponent<TMP_Text>();
		}


		// ---------------------------------------------------------------------
		// REFRESH
		// ---------------------------------------------------------------------
		
		protected override void UpdateFromCurrentInfoCard() {
			_transportName.text = infoCard.transportTitle.ToUpper();
			_transportIcon.sprite = infoCard.transportIcon;
			_luggageText.text = "x" + infoCard.luggageCount;
			_healthText.text = infoCard.healthChange.ToString();
		}



		// ---------------------------------------------------------------------
		// INPUT
		// ---------------------------------------------------------------------

		public void OnClickedEmbark() {
			// Audio is optional here; the event below is raised whether or not an audio object
			// exists.
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			// This does not call base.OnClicked, so OnClick subscribers, such as the strip's
			// scroll-to-card handler, are not told about an embark press.
			DynamicEvent.Raise("InfoCardChoseEmbarkOnJourney", new Dictionary<string, object>() {
				{ "journey", infoCard.journey }
			});
		}


	}
}
