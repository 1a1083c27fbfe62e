/*
 * Fills the price label with the case price from the player's market in the current city, then
 * runs the base show.
 */
using GameViews;
using UnityEngine;
using TMPro;

namespace GameViews.Luggage {
	public class SuitcaseGhostIdleStateView : SuitcaseStateView
	{
		public TMP_Text priceText;
        static GameData.IGameData gameData { get { return GameData.Static.gameData; } }
		static Game.Player.IPlayer player { get { return Game.Static.player; } }

        public override void Show()
        {
			priceText.text = player.marketForCurrentCity.casePrice;
			base.Show();
        }
	}
}
