/*
 * Places a sprite dot on the globe at the player's coordinates each frame and drives a
 * TransportIcon instantiated from a prefab onto a given canvas. UpdateVisualState recomputes
 * visibility when focussed or hidden changes, on four player events, at Start and Reset, and every
 * frame while a journey story waits to start. The dot shows only for a non-hidden player with an
 * active journey. The icon also requires the dot to be unfocussed and is highlighted while the
 * story waits. Awake must run before any of this, because UpdateVisualState uses both renderers.
 */
using Game;
using Game.Player;
using UnityEngine;

namespace GameViews.Globe {
	public class PlayerDot : MonoBehaviour {
		public	TransportIcon		transportIconPrefab;
		public Canvas				transportIconCanvas;

		DynamicEventHelper 			_eventHelper	= new DynamicEventHelper();
		bool						_focussed;
		bool						_hidden;
		SpriteRenderer				_playerDot;
		TransportIcon				_transportIcon;

		public IPlayer				player { get; set; }

		/// <summary>
		/// The setter refreshes visuals only when the value actually changes.
		/// </summary>
		public bool					focussed { 	get { return _focussed; } 
												set { if ( _focussed != value ) { _focussed = value;  UpdateVisualState(); } }
											}

		public bool					hidden { 	get { return _hidden; } 
												set { if ( _hidden != value ) { _hidden = value;  UpdateVisualState(); } }
											}

		/// <summary>
		/// Reads and writes straight through to the icon's highlight.
		/// </summary>
		public bool					highlighted {
												get { return _transportIcon.highlight; }
												private set { _transportIcon.highlight = value; }
											}

		/// <summary>
		/// UpdateVisualState is called explicitly because the focussed setter does nothing when the
		/// value is already false.
		/// </summary>
		public void Reset() {
			focussed = false;
			SetTransportIcon(null);
			UpdateVisualState();
		}

		public void 				SetTransportIcon ( Texture icon ) {
		}

		public Vector2 coordinates {	// eg. for angle of projection screen
			get { return player.coordinates; }
		}

		public Vector3 playerEarthNormal {	// .position on earthSphere
			get { 
				return GlobeMaths.CoordinatesToWorld ( coordinates );
			}
		}

		public Transform3 playerLocalTransform {
			get { 
				return GlobeMaths.WorldPosToTransform ( playerEarthNormal );
			}
		}

		// Override

		void Awake () {
			// Requires a child named "Dot" carrying a SpriteRenderer.
			var dot = gameObject.FindChildWithName ("Dot");
			_playerDot = dot.GetComponent<SpriteRenderer> ();

			// Instantiate _transportIcon.
			_transportIcon = Instantiate ( transportIconPrefab );
			// TransportIcon.Update reads this back-reference to follow the dot's transform on
			// screen.
			_transportIcon.playerDot = this;

			// Parent to our transport icon canvas.
			_transportIcon.transform.SetParentKeepingLocalTransform ( transportIconCanvas.transform );
		}

	    void Start () {
			// Registered in Start and removed together in OnDestroy.
			_eventHelper.AddListener ( "PlayerBeganTravellingTo", (source, args) => PlayerBeganTravelling() );
			_eventHelper.AddListener ( "PlayerChangedTransport", (source, args) => PlayerChangedTransport() );
			_eventHelper.AddListener ( "PlayerJourneyStoryPoint", (source, args) => PlayerJourneyStoryPoint() );
			_eventHelper.AddListener ( "PlayerArrivedAtCity", (source, args) => PlayerArrivedAtCity() );

			UpdateVisualState();
		}

		void OnDestroy () {
			_eventHelper.RemoveAllListeners();

			Destroy ( _transportIcon );
			_transportIcon = null;
		}

		void PlayerBeganTravelling () {
			UpdateVisualState();
		}

		void PlayerChangedTransport () {
			UpdateVisualState();
		}

		void PlayerArrivedAtCity () {
			UpdateVisualState();
		}

		void PlayerJourneyStoryPoint () {
			// Story points refresh visuals only while unfocussed.
			if (!focussed) {
				UpdateVisualState ();
			}
		}

		void Update () {
			if ( player != null) {
				var localTransform = playerLocalTransform;
				transform.localPosition = localTransform.translation;
				transform.localRotation = localTransform.rotation;

				// If we're transitioning into a new story - force a visual update
				if ( storySectionWaitingToStart ) {
					UpdateVisualState ();
				}
			}
		}

		void UpdateVisualState() {
			if ( player != null ) {
				var hasActiveJourney = player.activeJourney != null;
				// Hidden or journeyless players hide both the dot and the icon.
				if ( hidden || !hasActiveJourney ) {
					_playerDot.enabled = false;
					_transportIcon.show = false;
				}
				else {
					_playerDot.enabled = true;
					if ( focussed ) {
						_transportIcon.show = false;
					}
					else {
						_transportIcon.show = true;
						string transportName = player.currentTransportType;
						_transportIcon.transportName = transportName;
						// Highlight is refreshed only on the unfocussed path; the other branches
						// leave it as it was.
						highlighted = storySectionWaitingToStart;
					}
				}
			}
			else {	// player doesn't exist
				// Without a player only the dot is disabled; the icon's show flag is left
				// unchanged.
				_playerDot.enabled = false;
			}
		}

		/// <summary>
		/// Dereferences player, so it needs a non-null player, as both callers ensure.
		/// </summary>
		bool storySectionWaitingToStart { 
			get { return player.state == PlayerState.JourneyStory && !gameController.storyIsInProgress; }
		}

		static GameController gameController { get { return Game.Static.gameController; } }
	}
}
