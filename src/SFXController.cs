/*
 * Named sound-effect calls built on AudioController's pooled playback, each playing an
 * Inspector-assigned clip, or a random clip from an array, at a fixed volume.
 */
using UnityEngine;

public class SFXController : AudioController {

	public AudioClip[] coinsCheap;
	public AudioClip[] coinsAverage;
	public AudioClip[] coinsExpensive;
	public AudioClip[] newspaper;
	public AudioClip clockAdvanceTime;
	public AudioClip pickUpMarketItem;
	public AudioClip dropMarketItem;
	public AudioClip uiClickSFX;
	public AudioClip uiCommitSFX;
	public AudioClip clickCitySFX;
	public AudioClip openCaseSFX;
	public AudioClip closeCaseSFX;

	public void PlayCoin(GameData.MoneyValue price) {
		// Prices under 200 pence use the cheap set, 200 to 9999 the average set, and 10000 or more
		// the expensive set; 150 pence plays a cheap coin.
		if (price.pence < 200) {
			PlayRandomSound (coinsCheap);
		} else if (price.pence < 10000) {
			PlayRandomSound (coinsAverage);
		} else {
			PlayRandomSound (coinsExpensive);
		}
	}

	public void PlayNewspaper() {
		PlayRandomSound (newspaper);
	}

	public void PlayClockAdvanceTime() {
		// Skips a new tick while the last one still plays. The kept handle is a pooled source, so
		// after it stops another sound may reuse it.
		if (advanceTimeSource != null && advanceTimeSource.isPlaying) {
			return;
		}
		advanceTimeSource = PlaySound (clockAdvanceTime, false, 0.25f);
	}

	private AudioSource advanceTimeSource;

	public void PlayPickUpItem() {
		PlaySound (pickUpMarketItem, false, 0.6f);
	}

	public void PlayDropItem() {
		PlaySound (dropMarketItem, false, 0.8f);
	}

	public void PlayUIClickSFX() {
		PlaySound (uiClickSFX);
	}

	public void PlayUICommitSFX() {
		PlaySound (uiCommitSFX);
	}

	public void PlayClickCitySFX() {
		PlaySound (uiClickSFX);
	}

	public void PlayOpenCaseSFX() {
		PlaySound (openCaseSFX);
	}

	public void PlayCloseCaseSFX() {
		PlaySound (closeCaseSFX);
	}

}
