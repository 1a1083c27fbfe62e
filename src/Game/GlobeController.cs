/*
 * Turns mouse input on a globe into city selection and hover state, and pushes player state onto
 * city dots, journey lines and region gradients every frame. Input arrives as dynamic events that
 * are registered in Awake and removed in OnDestroy. Each screen position is raycast against the
 * globe collider, and the nearest city object inside a screen-relative radius is picked. Setting
 * selectedCity or hoverCity flips flags on the cities, asks the player for a route finder, moves
 * the cursor ring and marks journey appearance dirty. Update runs the intro timer, city dots,
 * journeys and gradients in that order. Journeys are fully recomputed only when the dirty flag is
 * set, and ghost selection lives on the globe view's multiplayer manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using GameResources;
using GameResources.MapData;
using GameResources.MapData.RouteFinder;
using GameData;
using GameData.Journeys;
using GameData.Multiplayer;
using GameViews;
using GameViews.Globe;
using GameViews.Globe.Impl;
using GameViews.Story;
using Game.Player;

namespace Game
{
    /// <summary>
    /// Needs globe assigned with a Collider on it, and a JourneyRevealController on the same
    /// GameObject, because Awake fetches both.
    /// </summary>
    public class GlobeController : MonoBehaviour
	{
		#region Globe view and core gameplay entities
		
		// Globe view, which will trigger a rebuild of world geometry whenever it gets updated.
		public IGlobeViewContainer _globeView;

		/// <summary>
		/// Every member that reaches cities, journeys or the multiplayer manager goes through this
		/// property, so _globeView must be assigned before Awake-time input or Update uses it.
		/// </summary>
		public IGlobeView globeView
		{
			get
			{
				return _globeView.Result;
			}
			set
			{
				_globeView.Result = value;
			}
		}

		private static IGameData gameData
		{
			get { return GameData.Static.gameData; }
		}
		
		private static IGame game
		{
			get { return Static.game; }
		}
		
		private static IPlayer player
		{
			get { return Static.player; }
		}

		/// <summary>
		/// Yields null before a game exists, so any caller that can run before then must check the
		/// result.
		/// </summary>
		private static GlobeControls globeControls
		{
			get { return game == null ? null : game.globeControls; }
		}
		
		private static GlobeCameraControls globeCameraControls
		{
			get { return game == null ? null : game.globeCameraControls; }
		}
		
		private static IAssetData assetData
		{
			get { return GameResources.Static.assetData; }
		}

		/// <summary>
		/// Read from the static globe view rather than from globeView. UpdateGradients writes its
		/// region layers here, while ShowGradientNamed writes to globeView.gradientMap.
		/// </summary>
		private static IGradientMap gradientMap
		{
			get { return GameViews.Static.globeView == null ? null : GameViews.Static.globeView.gradientMap; }
		}

		public bool highlightAvailableDestinationCities { get; set; }

		#endregion
		
		#region Story stuff
		
		/// <summary>
		/// Delay handed to the Timer that sets showClickLondonText when it completes.
		/// </summary>
		private float gameIntroShowClickLondonTime = 6.0f;
		private Timer gameIntroShowClickLondonTimer;			// Timer that gets starts after a short delay at beginning of game

		#endregion
		
		#region Editor field & UI

		// Editor-supplied things
		public CursorRing cursorPrefab;				// To show currently selected city
		
		// Sub-elements driven by this class (but which are components of prefab)
		public GameObject globe;

		/// <summary>
		/// Set to true only by the timer's completion here. Once it is true,
		/// UpdateIntroClickLondonTextTimer creates no further timer.
		/// </summary>
		public bool showClickLondonText = false;

		#endregion

		#region Other fields

		// Raycasting stuff
		private const float kMinClickAccuracyForSelection = 0.075f;
		private Collider globeCollider;

		// Private
        private bool _globeInteractionEnabled = true;
        /// <summary>
        /// Gates the move, click and double-click handlers. While false, hoverCity keeps whatever
        /// value it had, because no move event reaches the setter to clear it.
        /// </summary>
        public bool globeInteractionEnabled
		{
			get
			{
				return _globeInteractionEnabled;
			}
			set
			{
				_globeInteractionEnabled = value;
			}
		}

		#endregion

		#region Selected city

		private CursorRing _cursor;
		private IMutableCity _selectedCity;
		private IMutableCity _hoverCity;
		public IMutableCity selectedCity
		{
			get { return _selectedCity; }
			// Order matters here. The old city is unflagged and its route finder dropped before
			// the new city is flagged and gets CreateRouteTo. Picking any city also clears the
			// ghost group, so ghost highlights give way to the new selection.
			private set
			{
				// Reassigning the same city does nothing, so no new route finder is built and
				// journeys are not re-marked.
				if(value != _selectedCity)
				{
					if(_selectedCity != null)
					{
						_selectedCity.isSelected = false;
						// remove the route when the city is deselected
						if(player != null)
						{
							player.routeFinder = null;
						}
					}
					_selectedCity = value;
					if(value != null)
					{
					    value.isSelected = true;
						// create a routefinder for this destination
					    if(player != null)
					        player.CreateRouteTo(value.cityInfo);
						// don't render ghosts when something else is selected
						selectedGhostGroup = null;
					}
					// there seems to be an issue with the current location city and the selected city
					// getting confused. so we'll check the current location city here to make sure it
					// is showing/hiding the way it should.
					if (player != null && player.currentCity != null)
					{
					    // When another city is chosen, the current-location dot is marked selected
					    // too. When the selection is cleared, that dot is unmarked. When the new
					    // value is the current city itself, the flag set above already covers it.
					    if (value == null || player.currentCity != value.cityInfo)
					        cityManager.GetCityWithName(player.currentCity.name).isSelected = (value != null);
					}
					RefreshCursor();
					// need to refresh journeys too as this is driven by selection
					MarkJourneyAppearanceDirty();
				}
			}
		}

		public IMutableCity hoverCity
		{
			get { return _hoverCity; }
			// Mirrors selectedCity, but drives player.hoverRouteFinder and isHovered. Unlike the
			// selected setter, it does not mark journey appearance dirty.
			private set
			{
				if (value != _hoverCity)
				{
					if (_hoverCity != null)
					{
						_hoverCity.isHovered = false;
						// remove the route when the city is deselected
                        if(player != null)
                            player.hoverRouteFinder = null;
					}
					// update a projected route from the current city
					if(value != null)
					{
						value.isHovered = true;
                        // create a routefinder for this destination
                        if(player != null)
                            player.CreateHoverRouteTo(value.cityInfo);
					}
					
					_hoverCity = value;
					if (value != null)
						value.isHovered = true;								
					// there seems to be an issue with the current location city and the hover city
					// getting confused. so we'll check the current location city here to make sure it
					// is showing/hiding the way it should.
					if (player != null && player.currentCity != null)
					{
						if (value == null || player.currentCity != value.cityInfo)
						{
							// The current city's hover flag follows whether anything is hovered,
							// but only once game.hasBegunGame is true.
							if(game.hasBegunGame)
								cityManager.GetCityWithName(player.currentCity.name).isHovered = (value != null);
						}
					}					
					RefreshCursor();
				}
			}
		}
		#endregion

		#region MonoBehaviour

		/// <summary>
		/// Listeners registered here capture this instance and are all removed in OnDestroy through
		/// the same helper.
		/// </summary>
		void Awake()
		{
			globeCollider = globe.GetComponent<Collider>();
			Awake_EventResponses();
			Awake_Journeys();
		}

		/// <summary>
		/// Dot visibility is set here from gameData.cities.visibleCities. Update does not recompute
		/// it.
		/// </summary>
		void Start()
		{
			UpdateCityVisibilities();
		}
		
		void OnDestroy()
		{
			OnDestroy_EventResponses();
		}
		
		/// <summary>
		/// Cities are updated before journeys and gradients each frame, so dot flags reflect the
		/// selection before journey lines are redrawn.
		/// </summary>
		void Update()
		{
			UpdateIntroClickLondonTextTimer();
			UpdateCities();
			UpdateJourneys();
			UpdateGradients();
		}

		/// <summary>
		/// A timer starts only when the prologue is inactive, the clock is within the limit, the
		/// camera is not spinning, and either nothing is explored yet or the camera is not zoomed.
		/// Loop advances it each frame while those hold. Nothing here hides the text again.
		/// </summary>
		private void UpdateIntroClickLondonTextTimer()
		{
			if (!game.prologueActive && gameData.clock.currentTime.hours <= 44)	// 44 hours or 9am at start of third day
			{
				if (globeCameraControls.mode != GlobeCameraControls.Mode.PrologueSpin)
				{
					if ((player != null && player.exploredCityNames.Count == 0) ||
					    globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed)
					{
						if (!showClickLondonText && gameIntroShowClickLondonTimer == null)
						{
							gameIntroShowClickLondonTimer = new Timer(gameIntroShowClickLondonTime);
							gameIntroShowClickLondonTimer.Start();

							gameIntroShowClickLondonTimer.OnComplete += HandleOnCompleteShowLondonTimer;
						}

						// timer handling
						if (gameIntroShowClickLondonTimer != null)
						{
							gameIntroShowClickLondonTimer.Loop();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the text, then unsubscribes and drops the timer. The text flag stays true, so no
		/// replacement timer is made.
		/// </summary>
		private void HandleOnCompleteShowLondonTimer()
		{
			showClickLondonText = true;
			DestroyIntroClickTimer();
		}
		
		private void DestroyIntroClickTimer()
		{
			if (gameIntroShowClickLondonTimer != null)
			{
				gameIntroShowClickLondonTimer.OnComplete -= HandleOnCompleteShowLondonTimer;
				gameIntroShowClickLondonTimer = null;
			}
		}

		#endregion

		#region Converting screen positions to globe positions, and selecting the closest things to that
		/// <summary>
		/// A click near a city goes to tap handling. A click on empty globe clears both the city
		/// and the ghost selection.
		/// </summary>
		private void OnPlayerClickedOnGlobe(Vector3 clickWorldPos)
		{
			IMutableCity tapped = ClosestCityToClickPoint(clickWorldPos);
			if (tapped != null)
			{
				TappedCityMapObject(tapped);
			}
			else
			{
				TappedToDeselect();
			}
		}
		
		/// <summary>
		/// Selects and tries to zoom on a nearby city. If there is no city, or the zoom is refused,
		/// the camera looks at the clicked coordinates instead.
		/// </summary>
		private void OnPlayerDoubleClickedOnGlobe(Vector3 clickWorldPos)
		{
			bool doCentre = false;
			IMutableCity tapped = ClosestCityToClickPoint(clickWorldPos);
			if (tapped != null)
			{
				SelectCity(tapped);
				doCentre = globeControls.TryZoomOnCity(tapped);
			}
			
			if (!doCentre)
			{
				// A quarter of the current height, clamped up to GlobeCamera.floor. For example, a
				// distance of 2.0 gives 0.5, unless floor is larger.
				float lookAtDistance = 0.25f * globeCameraControls.distanceFromSurface;
				lookAtDistance = Mathf.Max(lookAtDistance, GlobeCamera.floor);
				globeCameraControls.SetLookAtCoordinates(GlobeMaths.WorldToCoordinates(clickWorldPos), lookAtDistance, true);
			}
		}
		
		/// <summary>
		/// Hover is cleared whenever the pointer is off the globe or no city lies within the pick
		/// radius.
		/// </summary>
		private void OnPlayerMovedMouse(bool isOnGlobe, Vector3 mouseWorldPos)
		{
			if (isOnGlobe)
			{
				IMutableCity tapped = ClosestCityToClickPoint(mouseWorldPos);
				if (tapped != null && isOnGlobe)
				{
					hoverCity = tapped;
				}
				else
				{
					hoverCity = null;
				}
			}
			else
			{
				hoverCity = null;
			}
		}
		
		// May return null if no city should be selected.
		private IMutableCity ClosestCityToClickPoint(Vector3 worldSpaceGlobeSurfacePosition)
		{
			// Returns null when the object under the mouse has a parent with a GhostView. That
			// way, tapping ghost details over a city leaves the city selection alone.
			GameObject closestCity = ClosestObjectToClickPoint(worldSpaceGlobeSurfacePosition, cityObjects);
			// Can't simply check closestCity's parent directly as the multiplayer ghosts are kids of the cities
			GameObject clickedObj = Utils.Input.mouseTargetObject;
			// Check if the player's clicked on the magnifier over a city. This happens when they're tapping multiplayer ghost details.
			// If they have then just return null
			bool tappedOnGhost = clickedObj != null && clickedObj.transform.parent != null && clickedObj.transform.parent.GetComponent<GhostView>();
			if (closestCity != null && !tappedOnGhost)
			{
				IMutableCity map = closestCity.GetComponentWhichImplements<IMutableCity>();
				return map;
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Converts the pixel radius into a world distance by projecting centre plus radius pixels
		/// back into the world at the same depth, then measuring the offset from the click point.
		/// Squared distances are compared throughout to avoid square roots. An empty input yields
		/// null.
		/// </summary>
		private GameObject ClosestObjectToClickPoint(Vector3 worldSpaceGlobeSurfacePosition, IEnumerable<GameObject> fromObjects)
		{
			// Everything is in world space, I think
			Camera cam = Camera.main;
			// Need this in screen space to write calculations to work out how to find objects near a point
			Vector3 centre = cam.WorldToScreenPoint(worldSpaceGlobeSurfacePosition);
			// Make min radius min(width, height) * kMinClickAccuracyForSelection.
			float radius = Mathf.Min (cam.pixelWidth, cam.pixelHeight) * kMinClickAccuracyForSelection;
			// And work out the squared distance, as offset in +even- x, as that's what the method needs to use.
			Vector3 worldSpaceRadiusDistance = cam.ScreenToWorldPoint (centre + new Vector3 (radius, 0f, 0f)) - worldSpaceGlobeSurfacePosition;
			float sqrRadius = worldSpaceRadiusDistance.sqrMagnitude;
		
			GameObject closestTo = null;
			float	   closestDist = float.MaxValue;
			foreach(GameObject possibleClosest in fromObjects)
			{
				float testDist = (possibleClosest.transform.position - worldSpaceGlobeSurfacePosition).sqrMagnitude;
				// The radius test is inclusive, but the strict less-than keeps the first object
				// found when two are equally close.
				if(testDist <= sqrRadius && (closestTo == null || testDist < closestDist))
				{
					closestTo = possibleClosest;
					closestDist = testDist;
				}
			}
			return closestTo;
		}
		private IEnumerable<GameObject> cityObjects{	get { return GetCityObjects(); } }
		/// <summary>
		/// A lazy sequence, rebuilt from cityManager.cities on every pick.
		/// </summary>
		private IEnumerable<GameObject> GetCityObjects()
		{
			foreach (ICity city in cityManager.cities.Values)
			{
				yield return city.GetGameObject();				
			}
		}
		#endregion

		#region Reacting to clicks of globe positions

		/// <summary>
		/// Three cases: tapping the current city selects it and zooms; tapping the already selected
		/// city only zooms, with no click sound; any other city is selected and plays the click
		/// sound. The current city is matched by cityInfo, the selected one by reference.
		/// </summary>
		private void TappedCityMapObject(IMutableCity city)
		{
			if(player.currentCity == city.cityInfo)
			{	// This is where the player currently is
				SelectCity(city);
				game.globeControls.TryZoomOnCity(city);
			}
			else if(selectedCity == city)
			{	// This is where they're already planning to go. Tapping again is the easiest way to go there. :)
				game.globeControls.TryZoomOnCity(city);
			}
			else
			{
				SelectCity(city);
				game.gameAudio.sfxController.PlayClickCitySFX();
			}
		}
		
		private void TappedToDeselect()
		{
			DeselectCity();
			// also deselect any selected ghost either
			selectedGhostGroup = null;
		}
		
		/// <summary>
		/// Deselects any currently selected city, as if you had tapped on
		/// nothing at all, and causes an appropriate event to be raised
		/// signifying this change with no changes at all to the view. This
		/// is used for a host of things, for instance when the player reaches
		/// their destination or when needed to dismiss the selection in
		/// the storyline.
		/// </summary>
		public void DeselectCity()
		{
			// The cast picks the IMutableCity overload, so the null goes through the full
			// selection path.
			SelectCity ((IMutableCity)null);
		}

        /// <summary>
        /// Selects any currently selected city, as if you had tapped on
        /// the city concerned.
        /// </summary>
        public void SelectCity (ICityInfo cityInfo)
		{
			if (cityInfo != null)
			{
				// Resolves the info to its mutable dot through globeView.cityManager.
				IMutableCity mc = globeView.cityManager.GetCity(cityInfo);
				SelectCity(mc);
			}
			else
			{
				DeselectCity();
			}
		}

	    /// <summary>
	    /// Selects any currently selected city, as if you had tapped on
	    /// the city concerned.
	    /// </summary>
		public void SelectCity (IMutableCity city)
		{
		    // The early return means globeControls is not notified and no GlobeSelectedCity event
		    // is raised when nothing changed.
		    if(selectedCity == city)
		        return;
		    // The setter's side effects (flags, route finder, cursor, dirty mark) all run before
		    // the controls are notified and the event fires.
		    selectedCity = city;
			
			globeControls.DidSelectCity(city != null ? city.cityInfo : null);
			DynamicEvent.Raise("GlobeSelectedCity", new Dictionary<string, object> { { "city", city != null ? city.cityInfo : null } } );
			
			// Drops the ghost group when the selected ghost's route history does not contain the
			// newly selected city.
			if (selectedCity != null && selectedGhostGroup != null)
			{
				// deselect ghosts if they don't go through the newly selected city
				if (selectedGhost.routeHistory.ContainsCity(selectedCity.cityInfo) == false)
					selectedGhostGroup = null;
			}
		}
		#endregion
		
		#region Cursor

		/// <summary>
		/// Keeps at most one cursor instance, created lazily from cursorPrefab and reparented under
		/// the selected city. It is destroyed when nothing is selected. Hover changes call this
		/// too, but only the selected city moves it.
		/// </summary>
		private void RefreshCursor()
		{
            if (selectedCity != null)
            {
                if (_cursor == null)
                {
                    _cursor = Instantiate(cursorPrefab);
                }
                _cursor.SetCity(selectedCity);
                _cursor.transform.SetParentKeepingLocalTransform(selectedCity.GetGameObject().transform);
            }
            else
            {
                if (_cursor != null)
                {
                    Destroy(_cursor.gameObject);
                    _cursor = null;
                }
            }
		}

		#endregion

		#region Gradients

		/// <summary>
		/// Works on a separate "CustomExternal" layer from the region layers that UpdateGradients
		/// rewrites each frame. It does nothing if that name is already shown, and a null or empty
		/// name fades the layer out over fadeTime.
		/// </summary>
		public void ShowGradientNamed(string gradientName, float fadeTime)
		{
			const string layerUsage = "CustomExternal";
			IGradientMap map = globeView.gradientMap;	
			if (map.GradientNameForUsage(layerUsage) != gradientName)
			{
				if (!String.IsNullOrEmpty(gradientName))
				{
					GradientLayerInfo layerInfo = new GradientLayerInfo ();
					layerInfo.gradientMapName = gradientName;
					layerInfo.layerUsageName = layerUsage;
					layerInfo.desiredOpacity = 1.0f;
					layerInfo.desiredOpacityBlendTime = fadeTime;
	
					map.AddLayer (layerInfo);
				}
				else
				{
					map.RemoveLayerWithUsage(layerUsage, fadeTime);
				}
			}
		}
		
		/// <summary>
		/// Rewritten every frame. In a city, the base is that city's gradient. While travelling,
		/// the base is the start city and a blend layer of the destination fades in with journey
		/// progress. Otherwise the base is "cool".
		/// </summary>
		private void UpdateGradients()
		{
			if (player == null)
			{
				return;
			}
			
			string baseGradientName = "cool";
			string blendGradientName = null;
			float blendFactor = 0f;
			
			// If in a city then use that for the base gradient
			ICityInfo currentCity = player.currentCity;
			if (currentCity != null)
			{
				baseGradientName = currentCity.gradientName;
			}
			// Otherwise blend start city and destination city together and use the player's journey progress as the blend factor
			else if (player.activeJourney != null)
			{
				IJourneyInfo journey = player.activeJourney.journey;
				
				baseGradientName = journey.startCity.gradientName;
				blendGradientName = player.activeJourney.destinationCity.gradientName;
				// For example, with overallProgress 0.3 the destination layer sits at opacity 0.3
				// over the start city's base.
				blendFactor = (float)player.activeJourney.overallProgress;
			}
			
			GradientLayerInfo baseLayerInfo = new GradientLayerInfo();
			baseLayerInfo.desiredOpacity = 1f;
			baseLayerInfo.desiredOpacityBlendTime = 0f;
			baseLayerInfo.layerUsageName = "RegionBase";
			baseLayerInfo.gradientMapName = baseGradientName;
			gradientMap.AddLayer(baseLayerInfo);

			// The blend layer is removed when there is no journey, or when both ends share a
			// gradient, so a stale blend never lingers.
			if (blendGradientName != null && blendGradientName != baseGradientName)
			{
				GradientLayerInfo blendLayerInfo = new GradientLayerInfo();
				blendLayerInfo.desiredOpacity = blendFactor;
				blendLayerInfo.desiredOpacityBlendTime = 0f;
				blendLayerInfo.layerUsageName = "RegionBlend";
				blendLayerInfo.gradientMapName = blendGradientName;
				gradientMap.AddLayer(blendLayerInfo);
			}
			else
			{
				gradientMap.RemoveLayerWithUsage("RegionBlend", 0);
			}
		}
		#endregion

		#region Refreshing stuff

		private void RefreshRoutes()
		{
		}
		#endregion

		#region Screen transitions

		public void TransitionOut2dLayer()
		{
			globeView.show2DLayer = false;
		}
		
		public void TransitionIn2dLayer()
		{
			globeView.show2DLayer = true;
		}
		#endregion

		#region Cities

		/// <summary>
		/// Null whenever globeView is null. Callers such as UpdateCities rely on that through the
		/// cities property.
		/// </summary>
		private ICityManager cityManager { get { return globeView == null ? null : globeView.cityManager; } }
		/// <summary>
		/// A lazy projection over mutableCities values, re-enumerated on each use. It is null with
		/// no city manager.
		/// </summary>
		private IEnumerable<IMutableCity> cities
		{
			get
			{
				if (cityManager != null)
					return cityManager.mutableCities.Select(pair => pair.Value);
				return null;
			}
		}
		private void UpdateCityVisibilities()
		{
			// Gets the properties of city dots from the player - where they are and what routes they know about - and
			// updates the views accordingly
			UpdateCityVisibility();
		}

		/// <summary>
		/// The destination set is fetched only while highlighting is on. UpdateCityDot reads it
		/// only behind that same flag, so a null set is never queried.
		/// </summary>
		private void UpdateCities()
		{
			if (player == null || cities == null)
				return;
			
			ICollection<ICityInfo> availableDestinations = highlightAvailableDestinationCities ? player.availableDestinationCities : null;
			
			if (cities != null)
			{
				foreach (IMutableCity city in cities)
				{
					UpdateCityDot(city, availableDestinations);
				}
			}
		}

		/// <summary>
		/// Each dot's showCity becomes exactly whether its info is in the visible list.
		/// </summary>
		private void UpdateCityVisibility()
		{
			// Updates the city dot visibility
			ReadOnlyCollection<ICityInfo> citiesVisible = gameData.cities.visibleCities;
			foreach(IMutableCity mutableDot in cities)
			{
				ICityInfo cityInfo = mutableDot.cityInfo;
				bool alreadyLit = citiesVisible.Contains(cityInfo);
				if (alreadyLit)
				{
					mutableDot.showCity = true;
				}
				else
				{
					mutableDot.showCity = false;
				}
			}
		}
		
		/// <summary>
		/// Writes isSelected only for dots that are not the current location, so the current city's
		/// flag keeps the value set by the selection setters. Selection is read through
		/// game.globeController rather than this instance.
		/// </summary>
		private void UpdateCityDot(IMutableCity currCity, ICollection<ICityInfo> availableDestinations)
		{
			bool isCurrLoc = player.currentCity == currCity.cityInfo;
			currCity.isCurrentLocation = isCurrLoc;
			if(!isCurrLoc)
			{
				bool isSelected = game.globeController.selectedCity != null && game.globeController.selectedCity.cityInfo == currCity.cityInfo;
				currCity.isSelected = isSelected;
			}

			currCity.hasClue = player.HaveClueAboutCity(currCity.cityInfo);

			// The short-circuit && keeps Contains from being called on the null set passed when
			// highlighting is off.
			currCity.isAvailableDestination = highlightAvailableDestinationCities && availableDestinations.Contains(currCity.cityInfo);
		}

		#endregion

		#region Event responses

		/// <summary>
		/// Each input event's data must carry an "isUI" bool and a "screenPos" Vector2, since the
		/// casts throw otherwise. Events flagged as over UI are ignored.
		/// </summary>
		internal void Awake_EventResponses()
		{
			_eventHelper.AddListener(global::Game.UserInput.Constants.kEvent_UserMovedMouse, (source, args) =>
			{
				IDictionary<string, object> data = args.data;
				bool isUI = (bool)data["isUI"];
				if (isUI == false)
				{
					Vector2 screenPos = (Vector2)data["screenPos"];
					OnPlayerMovedMouse(screenPos);
				}
			});
			
			_eventHelper.AddListener(global::Game.UserInput.Constants.kEvent_UserClickedMouse, (source, args) =>
			{
				IDictionary<string, object> data = args.data;
				bool isUI = (bool)data["isUI"];
				if (isUI == false)
				{
					Vector2 screenPos = (Vector2)data["screenPos"];
					OnPlayerClicked(screenPos);
				}
			});
			
			_eventHelper.AddListener(global::Game.UserInput.Constants.kEvent_UserDoubleClickedMouse, (source, args) =>
			{
				IDictionary<string, object> data = args.data;
				bool isUI = (bool)data["isUI"];
				if (isUI == false)
				{
					Vector2 screenPos = (Vector2)data["screenPos"];
					OnPlayerDoubleClicked(screenPos);
				}
			});
			
			// Ghost selection and route history changes only mark journeys dirty. The redraw
			// happens on the next Update.
			_eventHelper.AddListeners(
				new string[] { "GlobeMultiplayerGhostSelectionChanged",
				"PlayerRouteHistoryChanged" },
				(source, args) => 
				{
					MarkJourneyAppearanceDirty();
				});

			_eventHelper.AddListener("MultiplayerCollectionPlayersUpdated", (source, data) => 
			{
				OnMultiplayerCollectionUpdated();
			});
		}
		
		/// <summary>
		/// Clears every listener the helper added, so destroyed controllers stop receiving input
		/// events.
		/// </summary>
		internal void OnDestroy_EventResponses()
		{
			_eventHelper.RemoveAllListeners();
		}

		private DynamicEventHelper _eventHelper = new DynamicEventHelper();

		/// <summary>
		/// Raycasts only against the globe collider. The hit point is rebuilt from the hit distance
		/// along the ray. A miss returns false with a zero vector.
		/// </summary>
		private bool ScreenPosToGlobePos(Vector2 screenPos, out Vector3 globePos)
		{
			Ray ray = Camera.main.ScreenPointToRay(screenPos);
			
			RaycastHit hitInfo;
			
			if (globeCollider.Raycast(ray, out hitInfo, float.MaxValue))
			{
				globePos = ray.origin + hitInfo.distance * ray.direction;
				return true;
			}
			
			globePos = Vector3.zero;
			return false;
		}
		
		/// <summary>
		/// A miss still calls through with false, which clears hover.
		/// </summary>
		private void OnPlayerMovedMouse(Vector2 mouseScreenPos)
		{
			if (globeInteractionEnabled)
			{
				Vector3 globePos;
				bool isOnGlobe = ScreenPosToGlobePos(mouseScreenPos, out globePos);
				OnPlayerMovedMouse(isOnGlobe, globePos);
			}
		}		

		/// <summary>
		/// Clicks that miss the globe are ignored entirely, so they do not deselect.
		/// </summary>
		private void OnPlayerClicked(Vector2 clickScreenPos)
		{
			if (globeInteractionEnabled)
			{
				Vector3 worldPos;
				
				if (ScreenPosToGlobePos(clickScreenPos, out worldPos))
				{
					OnPlayerClickedOnGlobe(worldPos);
				}
			}
		}		
		
		private void OnPlayerDoubleClicked(Vector2 clickScreenPos)
		{
			if (globeInteractionEnabled)
			{
				Vector3 worldPos;
				if (ScreenPosToGlobePos(clickScreenPos, out worldPos))
				{
					OnPlayerDoubleClickedOnGlobe(worldPos);
				}
			}
		}
		
		private void OnMultiplayerCollectionUpdated()
		{
			MarkJourneyAppearanceDirty();
		}
		
		#endregion
		
		#region Journeys visibility
		
		/// <summary>
		/// The flag is consumed by the next UpdateJourneyAppearance. Many marks in one frame cost a
		/// single recompute.
		/// </summary>
		public void MarkJourneyAppearanceDirty()
		{
			_journeyAppearanceDirty = true;
		}
		
		private bool _highlightAvailableJourneys = true;
		
		/// <summary>
		/// Marks journeys dirty even when the value does not change.
		/// </summary>
		public bool highlightAvailableJourneys
		{
			get { return _highlightAvailableJourneys; }
			set
			{
				_highlightAvailableJourneys = value;
				MarkJourneyAppearanceDirty();
			}
		}
		
		/// <summary>
		/// Gates whether UpdateJourneyAppearance asks the route finders for their best routes.
		/// </summary>
		public bool highlightPlayerProjectedRoute
		{
			get { return selectedCity != null || hoverCity != null; }
		}
		#endregion
		
		#region Reveal
		
		private JourneyRevealController _journeyRevealController;
		
		public JourneyRevealController journeyRevealController
		{
			get { return _journeyRevealController; }
		}
		
		#endregion
		
		#region Routes and journeys

		/// <summary>
		/// Starts true, so the first Update that finds a player builds the full appearance.
		/// </summary>
		bool _journeyAppearanceDirty = true;
		
		public void RefreshRouteHistory()
		{
			MarkJourneyAppearanceDirty();
		}
		
		private IJourneyManager journeyManager
		{
			get { return globeView == null ? null : globeView.journeyManager; }
		}
		
		/// <summary>
		/// Base and custom journeys from journeyManager, concatenated lazily. Every access walks
		/// both collections again.
		/// </summary>
		private IEnumerable<IJourneyMutable> journeys
		{
			get
			{
				IEnumerable<IJourneyMutable> baseJourneys = journeyManager.mutableJourneys.Select(pair => pair.Value);
				IEnumerable<IJourneyMutable> customJourneys = journeyManager.customJourneyManagerMutable.customJourneysMutable.Select(pair => pair.Value);
				return baseJourneys.Concat(customJourneys);
			}
		}

		#region Route/Journey setup and updates
		
		void Awake_Journeys()
		{
			_journeyRevealController = GetComponent<JourneyRevealController>();
		}
		
		void UpdateJourneys()
		{
			UpdateJourneyAppearance();
		}
		
		/// <summary>
		/// Two paths: when dirty, every journey gets its flags and distances recomputed. Otherwise
		/// only the active journey's travelled part is refreshed each frame.
		/// </summary>
		void UpdateJourneyAppearance()
		{			
			IPlayer player = GlobeController.player;
			if(player != null)
			{
				if (_journeyAppearanceDirty)
				{
					// Cleared before the recompute, so a mark raised during this pass survives for
					// the next frame.
					_journeyAppearanceDirty = false;
					
					IEnumerable<IJourneyInfo> visibleJourneys = player.visibleJourneysWorldwide;
					
					IEnumerable<IJourneyInfo> historyJourneys = player.routeHistory.routeJourneysWithoutTimings;
					
					IActiveJourney activeJourney = player.activeJourney;
					IJourneyInfo activeJourneyInfo = activeJourney == null ? null : activeJourney.journey;
					
					IEnumerable<IJourneyInfo> availableJourneys = player.currentAvailableJourneys;
					IEnumerable<IJourneyInfo> leavableJourneys = player.journeysAvailableToLeaveNow;
					
					IEnumerable<IJourneyInfo> selectedProjectedRouteJourneys = null;
					IEnumerable<IJourneyInfo> hoverProjectedRouteJourneys = null;
					if (highlightPlayerProjectedRoute)
					{
						ComputedRoute selectedPlayerRoute = player.routeFinder == null ? null : player.routeFinder.bestRoute;
						ComputedRoute hoverPlayerRoute = player.hoverRouteFinder == null ? null : player.hoverRouteFinder.bestRoute;

						// Copied into hash sets for fast Contains. Their counts below decide
						// whether a route is a single journey.
						selectedProjectedRouteJourneys = selectedPlayerRoute == null ? null : new HashSet<IJourneyInfo>(selectedPlayerRoute.journeys);
						hoverProjectedRouteJourneys = hoverPlayerRoute == null ? null : new HashSet<IJourneyInfo>(hoverPlayerRoute.journeys);
					}

                    int selectedProjectedJourneysCount = selectedProjectedRouteJourneys != null ? selectedProjectedRouteJourneys.Count() : 0;
                    int hoverProjectedJourneysCount = hoverProjectedRouteJourneys != null ? hoverProjectedRouteJourneys.Count() : 0;

                    // Each ghost property allocates a new set on every access, so they are read
                    // once here rather than once per journey.
                    IEnumerable<IJourneyInfo> previousRouteGhostJourneys_cached = this.previousRouteGhostJourneys;
					IEnumerable<IJourneyInfo> selectedGhostGroupJourneys_cached = this.selectedGhostGroupJourneys;
					IEnumerable<IJourneyInfo> selectedGhostJourneys_cached = this.selectedGhostJourneys;
					
					ICollection<IJourneyInfo> journeysAlreadyRevealed = journeyRevealController.journeysAlreadyRevealed;
					ICollection<IJourneyInfo> journeysBeingRevealed = journeyRevealController.journeysBeingRevealed;
					
					Action<IJourneyMutable> updateJourneyAppearance = (IJourneyMutable currJourney) =>
					{
						IJourneyInfo journeyInfo = currJourney.journeyInfo;
						
						// Journeys in the middle of a reveal are skipped, leaving their animation
						// to the reveal controller.
						if (journeysBeingRevealed == null || !journeysBeingRevealed.Contains(journeyInfo))
						{
							float fullDistance = journeyInfo.surfaceDistance;
							
							bool onRoute = historyJourneys.Contains(journeyInfo);
							bool isAvailableNow = leavableJourneys.Contains(journeyInfo);
							bool isDeparting = activeJourneyInfo == journeyInfo;
							// A journey is known if it is in route history, available, departing,
							// or both visible and already revealed.
							bool isKnownJourney = onRoute != false ||
								availableJourneys.Contains(journeyInfo) != false ||
								isDeparting != false ||
								(visibleJourneys.Contains(journeyInfo) && journeysAlreadyRevealed.Contains(journeyInfo));
							
							bool partOfSelectedProjectedRoute = (selectedProjectedRouteJourneys == null) ? false : selectedProjectedRouteJourneys.Contains(journeyInfo);
							bool partOfHoverProjectedRoute = (hoverProjectedRouteJourneys == null) ? false : hoverProjectedRouteJourneys.Contains(journeyInfo);
							
							bool availableOnNextRoute = availableJourneys.Contains(journeyInfo);
							// Counts as selected only when the projected route is one journey that
							// can be taken next. A two-leg route has a count of 2, so neither leg
							// is marked selected; both are only marked projected.
							bool partOfSelected = availableOnNextRoute && partOfSelectedProjectedRoute && selectedProjectedJourneysCount == 1;
							bool partOfHovered = availableOnNextRoute && partOfHoverProjectedRoute && hoverProjectedJourneysCount == 1;

						    // Hover wins over selection for any journey on the hover route or
						    // hover-selected.
						    if (partOfHovered || partOfHoverProjectedRoute)
						    {
						        currJourney.isSelectedJourney = partOfHovered;
                                currJourney.isPartOfProjectedJourney = partOfHoverProjectedRoute;
						    }
						    else
						    {
                                currJourney.isSelectedJourney = partOfSelected;
                                currJourney.isPartOfProjectedJourney = partOfSelectedProjectedRoute;
						    }
						    
                            currJourney.isAvailable = highlightAvailableJourneys && availableOnNextRoute;
							
							currJourney.isAvailableNow = highlightAvailableJourneys && isAvailableNow;
							
							currJourney.isSelectedGhost = selectedGhostJourneys_cached.Contains(journeyInfo);
							currJourney.isSelectedGhostGroup = selectedGhostGroupJourneys_cached.Contains(journeyInfo);
							// Ghost trails appear only on journeys the player does not already
							// know.
							currJourney.isGhost = !isKnownJourney && previousRouteGhostJourneys_cached.Contains(journeyInfo);
							
							IRouteHistory routeHistory = player.routeHistory;
							// Defaults to full length if known, else 0. The cases below then
							// override it in priority order: selected ghost, departing, on route,
							// ghost. For example, a surfaceDistance of 1000 with partialProgress
							// 0.4 shows 400.
							currJourney.discoveredDistance = isKnownJourney ? fullDistance : 0;
							// Show a fraction of a journey done by a ghost
							if (currJourney.isSelectedGhost)
							{
								IRouteHistoryItem item = selectedGhost.routeHistory.HistoryItemForJourney(journeyInfo);
								currJourney.discoveredDistance = (float)(journeyInfo.surfaceDistance * item.partialProgress);
							}
							else if (isDeparting)
							{
								// The journey being travelled is never drawn as part of a
								// projected route.
								currJourney.travelledDistance = activeJourney.distanceCovered;
								currJourney.isPartOfProjectedJourney = false;
							}
							else if (onRoute)
							{
								IRouteHistoryItem item = routeHistory.HistoryItemForJourney(journeyInfo);
								float partialDistance = journeyInfo.surfaceDistance * (float)item.partialProgress;
								currJourney.discoveredDistance = partialDistance;
								currJourney.travelledDistance = partialDistance;
							}
							// Show a little fading chunklet of a journey when someone else was there before you
							else if (currJourney.isGhost)
							{
								IRouteHistoryItem item = previousRouteGhost.routeHistory.HistoryItemForJourney(journeyInfo);
								float partialDistance = journeyInfo.surfaceDistance * (float)item.partialProgress;
								currJourney.discoveredDistance = partialDistance;
								currJourney.travelledDistance = 0f;
							}
						}
					};
					
					foreach(IJourneyMutable mutableJourney in journeys)
					{
						updateJourneyAppearance(mutableJourney);
					}

					// Custom journeys owned by the game are updated with the same rules.
					if (game != null)
					{
						foreach(IJourneyMutable ghostJourney in game.customJourneys.customJourneysMutable.Values)
						{
							updateJourneyAppearance(ghostJourney);
						}
					}
				}
				else
				{
					// Make sure the currently-travelled part is accurate
					if(player.activeJourney != null)
					{
						// Looks the mutable line up by the active journey's info, keeping
						// travelled distance current between full recomputes.
						IActiveJourneyMutable mutableActiveJourney = player.activeJourney;
						IJourneyMutable mutableJourney = globeView.journeyManager.mutableJourneys[player.activeJourney.journey];
						mutableJourney.travelledDistance = mutableActiveJourney.distanceCovered;
						mutableJourney.discoveredDistance = mutableJourney.journeyInfo.surfaceDistance;	// Shouldn't be needed, but we are where we've been
						mutableJourney.isPartOfProjectedJourney = false;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// The journey flag marks journeys dirty through its setter. The destination flag is read
		/// by UpdateCities every frame.
		/// </summary>
		public void HighlightAvailableJourneysAndDestinations()
		{
			highlightAvailableJourneys = true;
			highlightAvailableDestinationCities = true;
		}
		
		public void UnhighlightAvailableJourneysAndDestinations()
		{
			highlightAvailableJourneys = false;
			highlightAvailableDestinationCities = false;
		}
		
		/// <summary>
		/// Forwards to the controller fetched in Awake_Journeys, so it is unusable before Awake.
		/// </summary>
		public bool isDemonstratingNewJourneys
		{
			get { return _journeyRevealController.routeDemonstrationIsActive; }
		}
		
		public void DemonstrateAnyNewJourneysThen(Action thenDo)
		{
			_journeyRevealController.DemonstrateAnyNewJourneysThen(thenDo);
		}

		public void IfDemonstrateAnyNewJourneysThen(Action thenDo)
		{
			_journeyRevealController.IfDemonstrateAnyNewJourneysThen(thenDo);
		}
		
		#endregion

		#region Multiplayer ghosts

		/// <summary>
		/// A new set on every access, and an empty one when there is no ghost. Callers can
		/// therefore call Contains without null checks.
		/// </summary>
		private ICollection<IJourneyInfo> previousRouteGhostJourneys
		{
			get
			{
				return previousRouteGhost == null ? new HashSet<IJourneyInfo>() : new HashSet<IJourneyInfo>(previousRouteGhost.routeHistory.journeysOnRoute);
			}
		}

		private ICollection<IJourneyInfo> selectedGhostGroupJourneys
		{
			get
			{
				return selectedGhostGroup == null ? new HashSet<IJourneyInfo>() : new HashSet<IJourneyInfo>(selectedGhostGroup.journeysOnRoutes);
			}
		}

		private ICollection<IJourneyInfo> selectedGhostJourneys
		{
			get
			{
				return selectedGhost == null ? new HashSet<IJourneyInfo>() : new HashSet<IJourneyInfo>(selectedGhost.journeysOnRoute);
			}
		}

		private static IStoryView storyView { get { return GameViews.Static.storyView; } }
		
		/// <summary>
		/// Stored on the multiplayer manager, not here, so other holders of that manager see the
		/// same ghost.
		/// </summary>
		public Ghost selectedGhost
		{
			get { return globeView.multiplayerManager.selectedGhost; }
			set { globeView.multiplayerManager.selectedGhost = value; }
		}
		
		public IGhostGroup selectedGhostGroup
		{
			get { return globeView.multiplayerManager.selectedGhostGroup; }
			set { globeView.multiplayerManager.selectedGhostGroup = value; }
		}

		public Ghost previousRouteGhost
		{
			get { return globeView.multiplayerManager.previousRouteGhost; }
			set { globeView.multiplayerManager.previousRouteGhost = value; }
		}

		/// <summary>
		/// Clears only the group. selectedGhost itself is left as it was.
		/// </summary>
		public void DeselectGhost()
		{
			selectedGhostGroup = null;
		}
		#endregion
	}
}
