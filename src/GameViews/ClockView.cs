/*
 * Clock panel view that animates in and out through the Animator on the Clock child of the Clock
 * Canvas. It can show itself on start and keeps its skip button enabled only while the player may
 * skip an hour.
 */
using UnityEngine;
using UnityEngine.UI;
using GameData;


namespace GameViews {
	public class ClockView : ShowHideViewUsingAnimatorBase {
		public bool autoShowOnStartup;
		public Button button;


		// Access

		public IMoney money {
			get {
				return GameData.Static.money;
			}
		}

		public IClock clock {
			get {
				return mutableClock;
			}
		}

		public IMutableClock mutableClock {
			get {
				return GameData.Static.clock;
			}
		}
				
		
		// MonoBehaviour

		private void Awake() {
			
			var clockCanvas = this.gameObject.FindChildWithName("Clock Canvas");
			var clockObject = clockCanvas.FindChildWithName("Clock");

			// set up animator		
			showHideAnimator = clockObject.GetComponent<Animator>();
		}


		void Start() {
			// Awake has already assigned the animator, so this isShown change can set its Show
			// parameter.
			if (autoShowOnStartup && !isShown) {
				isShown = true;
			}
		}

		// Accessors

		static Game.Player.IPlayer player {
			get {
				return Game.Static.player;
			}
		}

		// Overrides

		override protected void OnViewUpdate() {

			if (player != null) {
				// This runs only while the view is not fully hidden, so the button state refreshes
				// just then. With no player, the button is left as it is.
				button.interactable = player.canSkipHour;
			}

			base.OnViewUpdate();

		}

	}
}
