/*
 * A speech-bubble button that offers one bribe. SetBribe shows the bribe's price and its
 * departure-day text, and stores the day count that the caller passes in.
 */
using TMPro;
using UnityEngine;

namespace GameViews.BottomNav {
    public class FoggSpeechBubbleBribeButtonView : FoggSpeechBubbleButtonView {
        public TMP_Text departureText;

        protected Game.BribeChoice bribe;
        public int days;

        public void SetBribe(Game.BribeChoice bribe, int numDays) {
            this.bribe = bribe;

            // A zero price shows "No charge!". Otherwise only the pounds part is shown, so a price
            // with 15 pounds reads "£15".
            if (this.bribe.price.Equals(GameData.MoneyValue.zero)) {
                SetText("No charge!");
            } else {
                SetText("£" + this.bribe.price.pounds);
            }

            SetDepartureText(this.bribe.departureDayString);

            // FoggSpeechBubbleView passes the button's 1-based position in its button list here.
            this.days = numDays;
        }

        public void SetDepartureText(string departureText) {
            this.departureText.text = departureText;
        }
    }
}
