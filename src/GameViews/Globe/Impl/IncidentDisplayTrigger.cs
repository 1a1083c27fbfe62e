/*
 * Spawns globe incident markers one at a time on a countdown while the player is logged in, the
 * clock is past day one and incidents are enabled. When the countdown expires, incidentToDisplay
 * picks a candidate from a breadcrumb trail or from the shuffled remote incidents, and rejects any
 * that lie too close to points that must stay clear. Each accepted pick becomes a
 * GlobeIncidentView, and finished views are destroyed every frame. Picking and interval choice
 * share the trail cursor, which switches the pace between quick bursts and long pauses.
 */
using System.Collections.Generic;
using GameData.Multiplayer;
using UnityEngine;
using Utils;
using Time = Utils.Time;
using Random = Utils.Random;
using GameObject = UnityEngine.GameObject;

namespace GameViews.Globe.Impl
{
	public class IncidentDisplayTrigger : MonoBehaviour
	{
	    //----------------------------------------------------------------------------------------
	    public GameObject uiCanvas;
	    public Transform earthTransform;
        public GlobeIncidentView incidentViewPrefab;
        public bool showLocalPlayerIncidentBreadcrumbTrail;

	    /// <summary>
	    /// A trail is shown when the local flag is set or any ghost is selected;
	    /// breadcrumbTrailIncidents then decides whose trail is used.
	    /// </summary>
	    private bool showIncidentBreadcrumbTrail => showLocalPlayerIncidentBreadcrumbTrail || selectedGhost != null;
	    
	    public bool showIncidents
	    {
	    	get => _showIncidents;
	    	set => _showIncidents = value;
	    }

	    private bool _showIncidents = true;

		private IList<GlobeIncidentView> _currentIncidentViews = new List<GlobeIncidentView>();
		
		/// <summary>
		/// Cursor into the current breadcrumb trail; each pick moves it ahead by RandomInt(5, 10),
		/// and it wraps once it has passed the end.
		/// </summary>
		private int _currIncidentBreadcrumbTrailShowIndex;
		
	    //------------------------------------------------------------------------------------
		static IMultiplayerData multiplayerData => GameData.Static.multiplayerData;
		static Game.Player.IPlayer player => Game.Static.player;
	    static GameData.IClock clock => GameData.Static.clock;
		static Game.IGame game => Game.Static.game;
		static Game.GlobeController globeController => game == null ? null : game.globeController;
		static Ghost selectedGhost => globeController == null ? null : globeController.selectedGhost;
	    
	    //----------------------------------------------------------
	    private void Awake()
	    {
	    }

	    //------------------------------------------------------------------------------------
		void Update()
		{
			// Incidents stay suppressed until the clock passes day one, and the countdown is
			// dropped so it starts fresh afterwards.
			if (clock == null || clock.currentTime.days <= 1)
			{
				ClearTimer();
				return;
			}

			// A countdown starts only when none is running, so a pending incident keeps its
			// remaining time from frame to frame.
			if (multiplayerData.isLoggedIn && !isTimerRunning)
			{
				StartTimer();
			}
			else if (!multiplayerData.isLoggedIn)
			{
				ClearTimer();
			}
			
			if (showIncidents)
			{
				// On expiry the timer is already null, so StartTimer at once schedules the next
				// incident with a newly chosen interval.
				if (UpdateTimer(Utils.Time.deltaTime))
				{
					ShowIncident();
					StartTimer();
				}
			}
			else
			{
				ClearTimer();
			}

			// Runs even while incidents are off, so finished markers are still cleaned up.
			UpdateCurrentIncidentViews();
		}
		
		//======================================================================
		bool isTimerRunning => !Equals(_incidentTimer, null);
		
		void ClearTimer()
		{
			_incidentTimer = null;
		}
		
		//----------------------------------------------------------
		void StartTimer()
		{
			_incidentTimer = timeUntilNextIncident;
		}
		
		//----------------------------------------------------------
		bool UpdateTimer(Utils.Time deltaTime)
		{
			if (_incidentTimer != null)
			{
				// Clamped at zero so a long frame fires only once: 0.5 s left minus a 0.7 s frame
				// gives zero, not a negative value.
				_incidentTimer = Time.Max(_incidentTimer - deltaTime, Utils.Time.zero);
				if (_incidentTimer == Utils.Time.zero)
				{
					// Nulled so the caller must restart the countdown; until then every call
					// returns false.
					_incidentTimer = null;
					return true;
				}
			}
			
			return false;
		}
		//======================================================================
		
		//--------------------------------------------------------
		void ShowIncident()
		{
			var incidentData = incidentToDisplay;
			if (incidentData == null)
			{
				// When no acceptable candidate is found nothing is shown this time, and Update
				// still restarts the timer.
				return;
			}

			var newIncident = Instantiate(incidentViewPrefab);
			newIncident.transform.SetParentKeepingLocalTransform(transform);
			newIncident.earthTransform = earthTransform;
			newIncident.incident = incidentData;
			
			_currentIncidentViews.Add(newIncident);
		}

		//---------------------------------------------------
		IList<IIncident> breadcrumbTrailIncidents
		{
			get
			{
				// When the local flag is set, the local player's own trail wins over a selected
				// ghost's trail.
				if (selectedGhost != null && !showLocalPlayerIncidentBreadcrumbTrail)
				{
					return selectedGhost.incidents;
				}
				else
				{
					return currentPlaythroughIncidents;
				}
			}
		}
		
	    //--------------------------------------------------
	    static readonly IList<Utils.Time> kBurstIntervalRange = new List<Utils.Time>(new[] {Time.ForMilliseconds(250), Time.ForSeconds(1)}).AsReadOnly();
	    static readonly IList<Utils.Time> kLongIntervalRange = new List<Utils.Time>(new[] {Time.ForSeconds(3), Time.ForSeconds(7)}).AsReadOnly();
	    
	    static readonly Utils.Time kBreadcrumbTrailBurstRate = Time.ForMilliseconds(250);
	    static readonly Utils.Time kBreadcrumtTrailLongInterval = Time.ForSeconds(7);

	    Time timeUntilNextIncident
	    {
	    	get
	    	{
	    		// In trail mode the gap is 250 ms while the cursor is inside the trail and 7 s
	    		// once it has run past the end, which gives a pause before the next pick wraps the
	    		// cursor back.
	    		if (showIncidentBreadcrumbTrail)
	    		{
		    		var numBreadcrumbIncidents = breadcrumbTrailIncidents?.Count ?? 0;
		    		if (breadcrumbTrailIncidents == null || _currIncidentBreadcrumbTrailShowIndex < numBreadcrumbIncidents)
		    		{
			    		return kBreadcrumbTrailBurstRate;
		    		}
		    		else
		    		{
			    		return kBreadcrumtTrailLongInterval;
		    		}
	    		}
	    		else if (Random.RandomFloat() < kProbabilityOfContinuingBurst)
	    		{
	    			return Time.Lerp(kBurstIntervalRange[0], kBurstIntervalRange[1], Random.RandomFloat());
	    		}
	    		else
	    		{
	    			return Time.Lerp(kLongIntervalRange[0], kLongIntervalRange[1], Random.RandomFloat());
	    		}
	    	}
	    }
	    
		//------------------------------------------------------------------
		IEnumerable<Vector2> coordinatesToAvoidForIncidents
		{
			get
			{
				// Points that new markers must keep clear of: every live marker, plus the player's
				// position and each available destination city.
				IList<Vector2> retval = new List<Vector2>();

				foreach (var incidentView in _currentIncidentViews)
				{
					retval.Add(incidentView.incident.coordinates);
				}
				
				var currPlayer = Game.Static.player;
				if (currPlayer != null)
				{
					retval.Add(currPlayer.coordinates);
					
					foreach (var destination in currPlayer.availableDestinationCities)
					{
						retval.Add(destination.location);
					}
				}
				
				return retval;
			}
		}

		//-----------------------------------------------------
		IIncident incidentToDisplay
		{
			get
			{
				var coordinatesToAvoid = coordinatesToAvoidForIncidents;
				// Squared distances are compared so no square roots are needed: 0.02 squared is
				// 0.0004.
				float minSqrDistance = Maths.Square(kMinDistanceToAvoidArcGenerationCoordinates);

				var remoteIncidents = multiplayerData.remoteIncidents;
				remoteIncidents.Shuffle();

				IIncident retval = null;
				int maxIncidentAttempts = 5;
				// Tries up to five candidates and stops early once one passes the spacing check.
				for (int attempts = maxIncidentAttempts; retval == null && attempts > 0; attempts--)
				{
					IIncident candidate = null;
					
					var offset = maxIncidentAttempts - attempts;
					if (showIncidentBreadcrumbTrail)
					{
						var incidents = breadcrumbTrailIncidents;
						if (incidents != null && offset < incidents.Count && incidents.Count > 0)
						{
							// Past the end of the trail, only the first attempt wraps the cursor
							// (for example, cursor 14 in a 12-entry trail becomes 2); later
							// attempts give up instead.
							if (_currIncidentBreadcrumbTrailShowIndex >= incidents.Count)
							{
								if (offset != 0)
								{
									break;
								}
								
								_currIncidentBreadcrumbTrailShowIndex %= incidents.Count;
							}
							
							candidate = incidents[_currIncidentBreadcrumbTrailShowIndex];
							// The cursor moves on even if this candidate is then rejected, so each
							// retry tests a different trail entry.
							_currIncidentBreadcrumbTrailShowIndex += Random.RandomInt(5, 10);
						}				
					}
					else if (offset < remoteIncidents.Count)
					{
						// Remote mode walks the shuffled list in order, one entry per attempt.
						candidate = remoteIncidents[offset];
					}
					
					if (candidate != null)
					{
						var candidateCoords = candidate.coordinates;
						
						var doesIncidentOverlapWithOthers = false;
						foreach (var coordToAvoid in coordinatesToAvoid)
						{
							var sqrDistance = (coordToAvoid - candidateCoords).sqrMagnitude;
							if (sqrDistance < minSqrDistance)
							{
								doesIncidentOverlapWithOthers = true;
								break;
							}
						}

						if (!doesIncidentOverlapWithOthers)
						{
							retval = candidate;
						}
					}
				}

				return retval;
			}
		}
		
		//--------------------------------------------------------
		
		IList<IIncident> currentPlaythroughIncidents => player.historyOfIncidents;

	    //-----------------------------------------------------
		void UpdateCurrentIncidentViews()
		{
			// Finished views are collected first because removing from _currentIncidentViews while
			// enumerating it would throw.
			IList<GlobeIncidentView> toDestroy = new List<GlobeIncidentView>();
			foreach (var view in _currentIncidentViews)
			{
				if (view.isFinished)
				{
					toDestroy.Add(view);
				}
			}

			foreach (var view in toDestroy)
			{
				Destroy(view.gameObject);
				_currentIncidentViews.Remove(view);
			}
		}
		
	    //===================================================================================
		private const float kProbabilityOfContinuingBurst = 0.55f;
		private const float kMinDistanceToAvoidArcGenerationCoordinates = 0.02f;
	    private Time _incidentTimer;
	}
}
