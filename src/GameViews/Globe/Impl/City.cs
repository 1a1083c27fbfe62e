/*
 * Shows one map location on the globe as a dot plus a floating name and info label, placing itself
 * from its location coordinates and easing every visual toward a target each frame. CityManager
 * instantiates it and assigns cityInfo before Start runs, and Start needs it to place the object,
 * build the CityText child and name the landmark image. The selection, hover, current-location,
 * destination and clue flags all feed UpdateState, which picks one CityState and pushes it to the
 * CityDot. Each Update rebuilds the info line from the player's routes and the globe controller's
 * selected and hovered cities. It then derives target alphas from camera distance and game phase,
 * and moves the text and dot alphas toward them at a fixed rate.
 */
using GameData;
using GameResources.MapData;
using Game.Player;
using Opencoding.CommandHandlerSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Utils;
using static TextGen;
using GameObject = UnityEngine.GameObject;
using Vector3 = UnityEngine.Vector3;
using Time = UnityEngine.Time;

namespace GameViews.Globe.Impl {
	public class City : MonoBehaviour, IMutableCity {
		public CityManager owner = null;
		public CityText cityTextPrefab = null;
		/// <summary>
		/// Scales cityEarthNormal before Start turns it into the local position and rotation, so
		/// changing it moves the city along its normal.
		/// </summary>
		public float cityPosMultiplier = 1.0f;

		[Tooltip("The speed, in alpha change per second, at which the text should fade in/out.")]
		[Range(0.0f, System.Single.MaxValue)]
		public float textFadeSpeed = 1.0f;
		[Range(0.0f, 1.0f)]
		public float nonSelectedOpacityMultiplier = 1.0f;
		/// <summary>
		/// Extra factor on the info alpha while the shown info text contains "miles away".
		/// </summary>
		public float milesAwayOpacityMultiplier = 0.6f;

		/// <summary>
		/// The raw fade distances are multiplied by the averaged world scale and, for selected,
		/// hovered or current cities, by importantTextFadeDistMultiplier; with scale 1 the defaults
		/// 10/20 become 20/40 for an important city.
		/// </summary>
		public float rawMinTextFadeDist = 10.0f;
		public float rawMaxTextFadeDist = 20.0f;
		public float importantTextFadeDistMultiplier = 2f;

		/// <summary>
		/// Duration handed to the Timer that must finish before a miles string is produced.
		/// </summary>
		private float showMilesInfoTime = 0.2f;

		/// <summary>
		/// Cached copies let the colour and enabled setters skip TextMeshPro and canvas writes when
		/// nothing changed.
		/// </summary>
		private Color _nameTextColor;
		private Color _infoTextColor;
		private bool _cityTextEnabled;

		/// <summary>
		/// Null whenever the last UpdateInfoTextContents call did not use miles info, so the delay
		/// restarts each time miles info is needed again.
		/// </summary>
		private Timer showMilesInfoTimer;

		/// <summary>
		/// Turning on activates the object at once, while turning off leaves it active so
		/// UpdateDotOpacity can fade the dot and deactivate it at zero; the text object switches
		/// immediately both ways.
		/// </summary>
		public bool showCity {
			get { return m_showCity; }
			set {
				if (m_showCity != value) {
					if (value) {
						gameObject.SetActive(true);
					}
					if (m_cityText != null) {
						m_cityText.gameObject.SetActive(value);
					}
				}
				m_showCity = value;
			}
		}
		/// <summary>
		/// Only read by CalculateDesiredNameOpacity, so the name fades rather than vanishing.
		/// </summary>
		public bool showName {
			get { return m_showName; }
			set {
				m_showName = value;
			}
		}
		public bool showCityImage {
			get { return m_cityLandmarkImage.showImage; }
			set { m_cityLandmarkImage.showImage = value; }
		}

		public bool isSelectedOrHovered {
			get { return isSelected || isHovered; }
		}

		/// <summary>
		/// No equality check here, so every assignment refreshes the dot's look and recomputes the
		/// state.
		/// </summary>
		public bool isSelected {
			get { return m_isSelected; }
			set {
				m_isSelected = value;
				m_cityDot.isSelected = value;
				UpdateState();
			}
		}

		public bool isHovered {
			get { return m_isHovered; }
			set { 
				m_isHovered = value;
				m_cityDot.isHovered = value;
				UpdateState();
			}
		}

		public bool isCurrentLocation {
			get { return m_currentLocation; }
			set {
				if (m_currentLocation != value) {
					m_currentLocation = value;
					UpdateState();
				}
			}
		}

		public bool isAvailableDestination {
			get { return m_isAvailableDestination; }
			set {
				if (m_isAvailableDestination != value) {
					m_isAvailableDestination = value;
					UpdateState();
				}
			}
		}

		public bool hasClue {
			get { return m_hasClue; }
			set {
				if (m_hasClue != value) {
					m_hasClue = value;
					UpdateState();
				}
			}
		}

		public bool isBeingDemonstrated {
			get { return m_isBeingDemonstrated; }
			set {
				m_isBeingDemonstrated = value;
				UpdateState();
			}
		}

		/// <summary>
		/// Written only by UpdateState; CityDot ignores a value equal to its current one.
		/// </summary>
		public CityState currentState {
			get { return m_currentState; } 
			set {
				m_currentState = value;
				m_cityDot.cityDotState = value;
			}
		}

		public GameObject GetGameObject() {
			return gameObject;
		}

		public ICityInfo cityInfo { get; set; } = null;
		/// <summary>
		/// Example: raw 10, world scale 0.5, hovered with multiplier 2 gives 10.
		/// </summary>
		public float calculatedMinTextFadeDist {
			get { return rawMinTextFadeDist * cityScale * currentCityMultiplier; }
		}
		public float calculatedMaxTextFadeDist {
			get { return rawMaxTextFadeDist * cityScale * currentCityMultiplier; }
		}

		//==================PRIVATE IMPLEMENTATIONS BELOW==================//

		private float currentCityMultiplier {
			get {
				// Compares ICityInfo references, so the player's current city must be the same
				// object as cityInfo.
				bool isCurrentCity = player != null && player.currentCity == cityInfo;
				return (isSelectedOrHovered || isCurrentCity) ? importantTextFadeDistMultiplier : 1.0f;
			}
		}

		private float cityScale {
			get { return transform.lossyScale.Average(); }
		}

		public Vector3 cityEarthNormal {
			// Recomputed from cityInfo on every access, so cityInfo must be set first.
			get { return GlobeMaths.CoordinatesToWorld(cityInfo.location); }
		}

		// The dot that the user sees to see where a city is.
		private CityDot m_cityDot;
		// The image of the city, if being shown.
		private CityLandmarkImage m_cityLandmarkImage;

		// The text prefab that is used to display the name and other info.
		private CityText m_cityText;

		// The current city state
		private CityState m_currentState = CityState.Normal;

		//==================BOOLEANS FOR UPDATING STATE==================//
		private bool m_showCity = true;
		private bool m_showName = true;
		private bool m_isSelected = false;
		private bool m_isHovered = false;
		private bool m_currentLocation = false;
		private bool m_hasClue = false;
		private bool m_isBeingDemonstrated = false;
		private bool m_isAvailableDestination = false;

		/// <summary>
		/// The prefab must have children named "Dot" and "CityImage" carrying CityDot and
		/// CityLandmarkImage; showCityImage, the selection setters and UpdateDotOpacity rely on
		/// these references.
		/// </summary>
		private void Awake() {
			GameObject dotObject = gameObject.FindChildWithName("Dot");
			m_cityDot = dotObject.GetComponent<CityDot>();

			GameObject cityImage = gameObject.FindChildWithName("CityImage");
			m_cityLandmarkImage = cityImage.GetComponent<CityLandmarkImage>();
		}

		private static GameData.IClock clock {
			get { return GameData.Static.clock; }
		}

		private static Game.Player.IPlayer player {
			get { return Game.Static.player; }
		}

		private static Game.GlobeController globeController {
			get { return Game.Static.globeController; }
		}

		// Use this for initialization
		private void Start() {
			Transform3 cityTransform = GlobeMaths.WorldPosToTransform(cityPosMultiplier * cityEarthNormal);
			transform.localPosition = cityTransform.translation;
			transform.localRotation = cityTransform.rotation;

			// Until this runs, nameText and infoText are null and UpdateCityText skips its work.
			CreateCityText();

			// Now set the image data.
			m_cityLandmarkImage.cityName = cityInfo.name;
		}

		// Update is called once per frame
		private void Update() {
			// Text first, then dot; the two are independent, and the dot alone can deactivate the
			// object.
			UpdateCityText();
			UpdateDotOpacity();
		}

		private void OnDestroy() {
			DestroyCityText();
		}

		private static IGlobeView globeView {
			get { return Static.globeView; }
		}

		//==================Canvas Creation, regular updating and deletion==================//

		private void CreateCityText() {
			// Parented to this city, so it moves with it; OnDestroy still destroys it explicitly
			// and clears the reference.
			m_cityText = Instantiate(cityTextPrefab, transform);
			m_cityText.city = this;
			m_cityText.gameObject.name = gameObject.name + " Text";

			nameText.text = cityInfo.displayName.ToUpper();
			// The colour cache is first set to the prefab's own colour, so setting alpha 0 next
			// differs from it and really reaches the text, starting the label invisible.
			_nameTextColor = nameText.color;
			nameTextColor = nameText.color.WithA(0.0f);

			_infoTextColor = infoText.color;
			infoTextColor = infoText.color.WithA(0.0f);

			// Mirrors the canvas's current state so the cityTextEnabled setter only toggles it on
			// a real change.
			_cityTextEnabled = m_cityText.textCanvas.gameObject.activeSelf;
		}

		private void UpdateCityText() {
			// Draw text for city name
			// See if the name text should be drawn, and if so what the new position and text should be and properties.
			if (m_cityText != null) {
				// Must run before the next line, because it may replace infoText.text, which the
				// "miles away" check reads.
				bool infoTextUsed = UpdateInfoTextContents();
				// Text is only replaced with non-null values, so an old miles string stays while
				// it fades out and keeps the small font and dimming during the fade.
				bool usingMilesInfo = this.infoText.text.Contains("miles away");

				float desiredNameAlpha = CalculateDesiredNameOpacity();

				// Info appears only when there is fresh info and then follows the name alpha, so
				// both labels fade together.
				float desiredInfoAlpha = infoTextUsed ? desiredNameAlpha : 0.0f;
				desiredInfoAlpha *= usingMilesInfo ? milesAwayOpacityMultiplier : 1f;

				Color currNameTextColor = nameTextColor;
				// Example: alpha 0.2, target 1, speed 1, deltaTime 0.016 gives 0.216.
				float nameAlpha = Maths.MoveTowards(currNameTextColor.a, desiredNameAlpha, textFadeSpeed * Time.deltaTime);
				nameTextColor = nameText.color.WithA(nameAlpha);

				Color currInfoTextColor = infoTextColor;
				float infoAlpha = Maths.MoveTowards(currInfoTextColor.a, desiredInfoAlpha, textFadeSpeed * Time.deltaTime);
				infoTextColor = infoText.color.WithA(infoAlpha);

				// Once both alphas reach 0 the canvas is switched off, which also stops CityText
				// resizing it.
				cityTextEnabled = nameText.color.a > 0.0f || infoText.color.a > 0.0f;
				// London gets the large name font only while a game exists and has not begun.
				bool useLargeNameText = cityInfo.isLondon && Game.Static.game != null && !Game.Static.game.hasBegunGame;
				m_cityText.useLargeNameText = useLargeNameText;
				m_cityText.useSmallInfoText = usingMilesInfo;
			}
		}

		private Color nameTextColor {
			get { return _nameTextColor; }
			set {
				if (value != nameTextColor) {
					nameText.color = value;
					_nameTextColor = value;
				}
			}
		}

		private Color infoTextColor {
			get { return _infoTextColor; }
			set {
				if (value != infoTextColor) {
					infoText.color = value;
					_infoTextColor = value;
				}
			}
		}

		private bool cityTextEnabled {
			get { return _cityTextEnabled; }
			set {
				if (value != cityTextEnabled) {
					_cityTextEnabled = value;
					m_cityText.textCanvas.gameObject.SetActive(value);
				}
			}
		}

		private void UpdateDotOpacity() {
			// The dot fades at one unit per second regardless of textFadeSpeed; after it reaches 0
			// while hidden, the object deactivates and its Update stops until showCity is set true
			// again.
			float desiredDotOpacity = showCity ? 1f : 0f;
			m_cityDot.drawOpacity = Maths.MoveTowards(m_cityDot.drawOpacity, desiredDotOpacity, Time.deltaTime);
			if (!showCity && m_cityDot.drawOpacity == 0f) {
				gameObject.SetActive(false);
			}
		}

		//==================EVERYTHING TO DO WITH RELATIVE TEXT POSITIONING==================//
		private float CalculateDesiredNameOpacity() {
			bool shouldShowName = showName;
			// Nothing shows while the name is turned off or the 2D layer is hidden, not even
			// London at game start.
			bool shouldNotCalculate = !shouldShowName || !globeView.show2DLayer;
			if (shouldNotCalculate) return 0f;

			bool isSelectedOrHovered = this.isSelectedOrHovered;
			bool cityIsCurrentCity = player != null ? player.currentCity == cityInfo : false;
			bool isImportant = isSelectedOrHovered || cityIsCurrentCity;
			bool isLondonAndAtStartOfGame = false;
			{
				Game.IGame game = Game.Static.game;
				// With no game object, cities are treated as if the game has begun.
				bool getsPreReqShowName = game != null ? game.hasBegunGame : true;
				if (cityInfo.isLondon) {
					if (game != null) {
						// Before the game begins, London shows its name whenever the camera is not
						// in Zoomed mode, even if showName was false; other cities stay hidden
						// until the game begins.
						isLondonAndAtStartOfGame = !getsPreReqShowName && game.globeCameraControls.mode != Game.GlobeCameraControls.Mode.Zoomed;
						shouldShowName |= isLondonAndAtStartOfGame;
					}
				} else {
					shouldShowName &= getsPreReqShowName;
				}
			}

			shouldShowName = shouldShowName && !isCityBehindCamera;

			if (shouldShowName) {
				// Important cities only need to face the viewer; the others go through the globe
				// view's overlay test.
				if (isImportant) {
					shouldShowName = globeView.IsNormalOnThisSideOfWorld(transform.up);
				} else {
					shouldShowName = globeView.ShouldShowOverlayWithEarthNormal(transform.up);
				}
			}

			if (!shouldShowName) return 0f;

			// Stays at float.MaxValue only for London at game start, a case where the distance is
			// not used because the alpha stays 1.
			float sqrDist = float.MaxValue;
			if (shouldShowName && !isLondonAndAtStartOfGame) {
				// Decide if should show the name when a little way from the camera, or should fade in when close.	
				Vector3 dirToCam = transform.position - UnityEngine.Camera.main.transform.position;
				sqrDist = dirToCam.sqrMagnitude;

				bool isSpeechBubbleText = isBeingDemonstrated;

				// Demonstrated, selected and hovered cities skip the far cutoff; other cities
				// beyond the max fade distance get alpha 0.
				if (!isSpeechBubbleText && !isSelectedOrHovered) {
					shouldShowName = dirToCam.sqrMagnitude <= Maths.Square(calculatedMaxTextFadeDist);
				}
			}

			if (shouldShowName) {
				// Returning here skips the distance fade, the non-selected dimming and the route
				// filter below.
				if (isBeingDemonstrated) {
					// You want it to instantly show when opening speech bubble view for the first time, etc.
					return 1f;
				}

				float desiredNameAlpha = 1f;

				if (!isLondonAndAtStartOfGame) {
					float distToCamera = Mathf.Sqrt(sqrDist);
					// Closer cities get a higher alpha; e.g. min 10, max 20 and distance 15 give 1
					// - 0.5 = 0.5.
					desiredNameAlpha = 1f - MathX.Normalize(calculatedMinTextFadeDist, calculatedMaxTextFadeDist, distToCamera);
				}

				if (!isSelectedOrHovered) {
					desiredNameAlpha *= nonSelectedOpacityMultiplier;
				}

				// When a city other than the current one is selected, ordinary cities keep their
				// name only if they lie on the selected best route or the hovered one; with no
				// best route the alpha is left as it is.
				if (desiredNameAlpha > 0f && globeController != null && player != null) {
					ICityInfo selCity = globeController.selectedCity != null ? globeController.selectedCity.cityInfo : null;
					if (desiredNameAlpha > 0f && selCity != null && selCity != player.currentCity && !isSelectedOrHovered && cityInfo != player.currentCity) {
						if (player.routeFinder != null && player.routeFinder.bestRoute != null) {
							bool showBecauseOnPath = false;
							if (player.routeFinder.bestRoute.citiesOnRoute.Contains(cityInfo)) {
								showBecauseOnPath = true;
							}
			
							if (globeController.hoverCity != null && player.hoverRouteFinder != null && player.hoverRouteFinder.bestRoute != null) {
								if (player.hoverRouteFinder.bestRoute.citiesOnRoute.Contains(cityInfo)) {
									showBecauseOnPath = true;
								}
							}

							if (!showBecauseOnPath) {
								desiredNameAlpha = 0f;
							}
						}
					}
				}

				return desiredNameAlpha;
			} else {
				return 0f;
			}
		}

		/// <summary>
		/// The first call creates and starts the timer and returns null; a string comes back only
		/// once the timer has finished, and UpdateInfoTextContents then loops it.
		/// </summary>
		private string UpdateMilesInfo() {
			string newInfo = null;
			if (showMilesInfoTimer == null) {
				showMilesInfoTimer = new Timer(showMilesInfoTime);
				showMilesInfoTimer.Start();
			} else if (showMilesInfoTimer.timerState == Timer.TimerState.Finished) {
				float milesDist = GlobeMaths.SurfaceDistanceInMiles(GlobeMaths.SurfaceDistanceBetweenCoordinates(player.coordinates, cityInfo.location));
				// Example: 1234 miles rounds to two significant figures as 1200 and is formatted
				// as "1,200" in the current culture, giving "1,200 miles away".
				milesDist = MathX.RoundToSig(milesDist, 2);
				newInfo = string.Format("{0:N0}", milesDist);
				newInfo += " miles away";
			}
			return newInfo;
		}

		/// <summary>
		/// Returns whether any info was produced this frame; returns false in Zoomed mode without
		/// touching the miles timer.
		/// </summary>
		private bool UpdateInfoTextContents() {
			bool usedMilesInfo = false;
			string originalInfo = infoText.text;
			string newInfo = null;

			IPlayer player = City.player;
			IGame game = Game.Static.game;

			ICityInfo currCity = player != null ? player.currentCity : null;
			if (game != null && game.globeCameraControls.mode == GlobeCameraControls.Mode.Zoomed) {
				return false;
			}

			GameResources.MapData.RouteFinder.ComputedRoute hoverRoute = player != null ? (player.hoverRouteFinder != null ? player.hoverRouteFinder.bestRoute : null) : null;
			ICityInfo hoverCity = globeController != null && globeController.hoverCity != null ? globeController.hoverCity.cityInfo : null;
			ICityInfo selCity = globeController != null && globeController.selectedCity != null ? globeController.selectedCity.cityInfo : null;
			GameResources.MapData.RouteFinder.ComputedRoute route = player != null ? (player.routeFinder != null ? player.routeFinder.bestRoute : null) : null;

			// With a selection other than the current city, the current city shows when the first
			// leg departs and the selected city shows its arrival.
			if (selCity != null && selCity != currCity) {
				if (player.currentCity == cityInfo) {
					if (route != null && hoverRoute == null) {
						// Skipped while a hover route exists, so the hover branch below can
						// describe that route instead.
						newInfo = "departs " + player.DescriptionOfDaysUntilNextSailingOf(route.journeys.First());
					}
				} else if (selCity == cityInfo) {
					if (route != null) {
						int currDay = (int)clock.currentTime.days;
						// Example: arrival day number 12 on current day 9 gives 12 - 1 - 9 = 2.
						int arrivalDay = route.arrivalDayNumber - 1 - currDay;
						if (route.approximated) {
							newInfo = Calendar.ApproximateNumberOfDaysInWords(arrivalDay);
						} else {
							newInfo = Calendar.ArrivalDay(arrivalDay, player.dayOfWeek);
						}
					} else if (cityInfo == hoverCity) {
						usedMilesInfo = true;
						newInfo = UpdateMilesInfo();
					}
				}
			}

			// note: if you hover over your own city, you don't get presented the info to get there!
			if (newInfo == null && hoverCity != null && hoverCity != currCity) {
				if (player.currentCity == cityInfo) {
					if (hoverRoute != null) {
						newInfo = "departs " + player.DescriptionOfDaysUntilNextSailingOf(hoverRoute.journeys.First());
					}
				} else if (hoverCity == cityInfo && selCity != cityInfo) {
					if (hoverRoute != null) {
						int currDay = (int)clock.currentTime.days;
						int arrivalDay = hoverRoute.arrivalDayNumber - 1 - currDay;
						if (hoverRoute.approximated) {
							newInfo = Calendar.ApproximateNumberOfDaysInWords(arrivalDay);
						} else {
							newInfo = Calendar.ArrivalDay(arrivalDay, player.dayOfWeek);
						}
					} else {
						usedMilesInfo = true;
						newInfo = UpdateMilesInfo();
					}
				}
			}

			// usedMilesInfo is set only after UpdateMilesInfo has created the timer, so it cannot
			// be null here.
			if(usedMilesInfo) {
				showMilesInfoTimer.Loop();
			} else {
				showMilesInfoTimer = null;
			}

			// The London start prompt overrides any other info while the game has not begun and
			// the globe controller asks for it.
			if (cityInfo.isLondon 
				&& Game.Static.game != null
				&& !Game.Static.game.hasBegunGame
				&& Game.Static.globeController.showClickLondonText) {
				newInfo = "Click to begin";
			}

			bool hasInfo = newInfo != null;

			// A null result leaves the old text in place, so it fades out with its last content
			// instead of blanking.
			if (newInfo != null && newInfo != originalInfo) {
				infoText.text = newInfo;
			}

			return hasInfo;
		}

		/// <summary>
		/// Screen-space z is the depth in front of the camera; a value below the near plane means
		/// the city is behind the camera or clipped.
		/// </summary>
		private bool isCityBehindCamera {
			get {
				Camera mainCamera = UnityEngine.Camera.main;
				Vector3 screenPos = mainCamera.WorldToScreenPoint(transform.position);
				return screenPos.z < mainCamera.nearClipPlane;
			}
		}

		private void DestroyCityText() {
			if (m_cityText != null) {
				Destroy(m_cityText.gameObject);
				m_cityText = null;
			}
		}

		public Vector3 CalculateCityTextPosition() {
			return CalculateCityTextPosition(Vector3.zero);
		}

		public Vector3 CalculateCityTextPosition(Vector3 offset) {
			return globeView.WorldPositionToUIPosition(transform.position + offset);
		}

		/// <summary>
		/// Priority order is current location, then available destination, then clue, then normal,
		/// so a current city with a clue still shows as current.
		/// </summary>
		private void UpdateState() {
			if (isCurrentLocation) {
				currentState = CityState.CurrentLocation;
			} else if (isAvailableDestination) {
				currentState = CityState.AvailableDestination;
			} else if(hasClue) {
				currentState = CityState.HasClue;
			} else {
				currentState = CityState.Normal;
			}
		}

		/// <summary>
		/// Null before CreateCityText and after DestroyCityText.
		/// </summary>
		private TMP_Text nameText {
			get { return m_cityText != null ? m_cityText.nameText : null; }
		}

		private TMP_Text infoText {
			get { return m_cityText != null ? m_cityText.infoText : null; }
		}

		private static Game.GlobeCameraControls globeCameraControls {
			get { return Game.Static.globeCameraControls; }
		}
	}

}
