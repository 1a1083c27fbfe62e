/*
 * Displays a clue info card. Awake caches the TMP_Text on the "ClueText" child. The base Update
 * calls UpdateFromCurrentInfoCard once the card is dirty, and that writes the clue text, quoted
 * and attributed when the clue names a source person. A click runs the base click handling first,
 * then raises "InfoCardTappedClue" carrying the clue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;
using GameData;
using GameData.Multiplayer;
using TMPro;
using GameData.Clues;

namespace GameViews.InfoCard {
	public class ClueCardView : InfoCardView {
		
		/// <summary>
		/// Hides the base infoCard with a typed view; the getter casts, so reading it throws if the
		/// base field holds a different InfoCard type.
		/// </summary>
		public new ClueInfoCard infoCard {
			get => (ClueInfoCard)base.infoCard;
			set => base.infoCard = value;
		}
		
		private TMP_Text _clueText;

		private IGame game => Game.Static.game;

		// ---------------------------------------------------------------------
		// INIT
		// ---------------------------------------------------------------------

		protected override void Awake() {
			GameObject clueContainer = gameObject.FindChildWithName("ClueText");
			_clueText = clueContainer.GetComponent<TMP_Text>();
		}


		// ---------------------------------------------------------------------
		// INPUT
		// ---------------------------------------------------------------------
		
		public override void OnClicked() {
			base.OnClicked();
			DynamicEvent.Raise("InfoCardTappedClue", new Dictionary<string, object>() {
				{ "clue", infoCard.clue }
			});
		}
		
		// ---------------------------------------------------------------------
		// REFRESH
		// ---------------------------------------------------------------------
		
		protected override void UpdateFromCurrentInfoCard() {
			Clue clue = infoCard.clue;
			_clueText.text = GetFullClueText(clue);
		}

		/// <summary>
		/// Example: text "Go north" with source "the porter" gives "\"Go north\" - the porter". A
		/// null source gives the bare text, while an empty source string still gets the quotes and
		/// dash.
		/// </summary>
		private string GetFullClueText(Clue clue) {
			string clueText = clue.text;
			string sourcePersonName = clue.sourcePersonName;
			
			return sourcePersonName != null 
				? $"\"{clueText}\" - {sourcePersonName}"
				: clueText;
		}
	}
}
