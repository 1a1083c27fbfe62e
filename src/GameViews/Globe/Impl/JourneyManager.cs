/*
 * Creates and owns one Journey object per journey in the map data, indexed by journey info, and
 * draws two cost icons on the globe UI. One icon is for the selected city and one for the hovered
 * city. Each frame, for each target city, it asks the player for the journey currently on offer. A
 * journey with a positive ticket price gets its icon at the route's midpoint, coloured by whether
 * it can be left now. The last instance to run Awake is reachable through the static instance.
 */
using System.Collections.Generic;
using Game;
using GameData;
using GameData.Journeys;
using GameResources.MapData;
using Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe.Impl {
public class JourneyManager : MonoBehaviour, IJourneyManager {
	public JourneyCostIcon journeyCostIconPrefab;
	public Transform earthTransform;
	public Transform journeyPrefab;
	public GradientMap gradientMap;
	public Clock gameClock;

	private GlobeView _globeView;

	// The currently selected JourneyIcon in the UI.
	private JourneyCostIcon _selectedJourneyCostIcon;
	// The currently hovered JourneyIcon in the UI
	private JourneyCostIcon _hoveredJourneyCostIcon;

	private ICustomJourneyManagerMutable _customJourneyManager;

	/// <summary>
	/// This returns whatever _instance holds, which Awake sets.
	/// </summary>
	public static JourneyManager instance => _instance.Target;

	public IJourney GetJourneyWithName(string name) {
		var journeyInfo = mapData.journeys.GetOrDefault(name);
		if (journeyInfo != null) {
			return GetJourney(journeyInfo);
		} else {
			return null;
		}
	}

	public IJourney GetJourney(IJourneyInfo journeyInfo) {
		// An unknown journey info gives null.
		if (_journeyMap.TryGetValue(journeyInfo, out var journey)) {
			return journey;
		} else {
			return null;
		}
	}

	public IDictionary<IJourneyInfo, IJourney> journeys {
		get {
			// A new dictionary is built on every read.
			var dict = new Dictionary<IJourneyInfo, IJourney>();
			foreach (var entry in _journeyMap) {
				dict.Add(entry.Key, entry.Value);
			}

			return dict.AsReadOnly();
		}
	}

	public IDictionary<IJourneyInfo, IJourneyMutable> mutableJourneys => _journeyMap.AsReadOnly();

	public ICustomJourneyManager customJourneyManager => _customJourneyManager;
	public ICustomJourneyManagerMutable customJourneyManagerMutable {
		get => _customJourneyManager;
		set {
			// The outgoing manager is reset before the new one takes over, so a current manager
			// must already exist.
			_customJourneyManager.Reset();
			_customJourneyManager = value;
		}
	}

	private void Awake() {
		_instance.Target = this;

		// The GlobeView must be on the grandparent object.
		_globeView = gameObject.GetParent().GetParent().GetComponent<GlobeView>();

		_customJourneyManager =
			gameObject.GetComponentWhichImplements<ICustomJourneyManagerMutable>();
	}

	private void Start() {
		foreach (var entry in mapData.journeys) {
			var journeyInfo = entry.Value;
			CreateJourney(journeyInfo);
		}

		// The icons are created in Start, after Awake has found _globeView, whose uiCanvas they
		// are parented to.
		CreateSelectedJourneyCostIcon();
		CreateHoveredJourneyCostIcon();
	}

	private void Update() {
		UpdateSelectedJourneyCostIcon();
		UpdateHoveredJourneyCostIcon();
	}

	#region Journey Creation / Destruction 

	public Journey CreateJourney(IJourneyInfo journeyInfo) {
		Journey journey =
			Object.Instantiate(journeyPrefab).GetComponent<Journey>();
		journey.transform.SetParentKeepingLocalTransform(transform);
		journey.gameObject.name = journeyInfo.name;

		journey.owner = this;
		journey.journeyInfo = journeyInfo;

		// Creating a journey for the same info again replaces this entry without destroying the
		// earlier object.
		_journeyMap[journeyInfo] = journey;
		return journey;
	}

	public void DestroyJourney(Journey journey) {
		_journeyMap.Remove(journey.journeyInfo);
		Destroy(journey.gameObject);
	}

	#endregion

	#region Selected / Hovered Journey Cost Icons

	private void CreateSelectedJourneyCostIcon() {
		_selectedJourneyCostIcon = Instantiate(journeyCostIconPrefab);
		_selectedJourneyCostIcon.transform.SetParentKeepingLocalTransform(
		                            _globeView.uiCanvas.transform);
		_selectedJourneyCostIcon.gameObject.name = "SelectedJourneyCostIcon";

	}

	private void UpdateSelectedJourneyCostIcon() {
		ICityInfo targetCity =
			(globeController != null && globeController.selectedCity != null ?
			 globeController.selectedCity.cityInfo : null);

		UpdateJourneyCostIcon(_selectedJourneyCostIcon, targetCity);
	}

	private void CreateHoveredJourneyCostIcon() {
		_hoveredJourneyCostIcon = Instantiate(journeyCostIconPrefab);
		_hoveredJourneyCostIcon.transform.SetParentKeepingLocalTransform(
		                            _globeView.uiCanvas.transform);
		_hoveredJourneyCostIcon.gameObject.name = "HoveredJourneyCostIcon";
	}

	private void UpdateHoveredJourneyCostIcon() {
		ICityInfo targetCity =
			(globeController != null && globeController.hoverCity != null ?
			 globeController.hoverCity.cityInfo : null);

		UpdateJourneyCostIcon(_hoveredJourneyCostIcon, targetCity);

	}

	private void UpdateJourneyCostIcon(JourneyCostIcon costIcon,
	                                   ICityInfo targetCity) {

		IJourneyInfo journeyInfo =
			(targetCity != null && player != null ? player.CurrentAvailableJourneyFor(targetCity) : null);

		if (journeyInfo != null) {

			MoneyValue cost = journeys != null ?
				journeyData.CostOfTicketForJourney(journeyInfo) :
				MoneyValue.zero;

			// Free journeys get no icon.
			if (cost > MoneyValue.zero) {

				// The point half the surface distance along the route is used; a route of 1000
				// places the icon at 500.
				Vector3 coordsOnEarth =
					GlobeMaths.CoordinatesToWorld(
					           journeyInfo.GetCoordinatesAtDistance(
					           0.5f * journeyInfo.surfaceDistance));

				// The point goes through this manager's transform into world space, then into UI
				// space.
				Vector3 screenPos =
					globeView.WorldPositionToUIPosition(
					           transform.TransformPoint(coordsOnEarth));

				costIcon.targetJourney = journeyInfo;
				costIcon.screenPos = screenPos;
				// Gold when the journey can be left now; red when it is on offer but cannot be left
				// now.
				costIcon.colourScheme =
					(player == null || player.journeysAvailableToLeaveNow.Contains(
					                              journeyInfo) ?
					 JourneyCostIcon.ColourScheme.Available : // Player can afford
					 JourneyCostIcon.ColourScheme.Unavailable);  // Player can't afford

				costIcon.cost = cost;
				costIcon.isShown = true;
			} else {
				costIcon.isShown = false;
			}

		} else {
			costIcon.isShown = false;
		}
	}

	#endregion

	#region Injected Dependencies 

	private static IGameData gameData => GameData.Static.gameData;
	private static Game.Player.IPlayer player => Game.Static.player;
	private static GlobeController globeController => Game.Static.globeController;
	private static IJourneyData journeyData => GameData.Static.journeyData;
	private static IGlobeView globeView => Static.globeView;
	private static IMapData mapData => GameResources.Static.mapData;

	#endregion

	#region Data 

	/// <summary>
	/// This is keyed by journey info and filled by CreateJourney; DestroyJourney removes entries
	/// from it.
	/// </summary>
	private Dictionary<IJourneyInfo, IJourneyMutable> _journeyMap =
		new Dictionary<IJourneyInfo, IJourneyMutable>();

	private static WeakReference<JourneyManager> _instance = new WeakReference<JourneyManager>();

	#endregion
}
}
