/*
 * Holds the globe's multiplayer selection state and passes visibility on to the incident spawner.
 * The ghost selection and the ghost-group selection are kept in step through the GhostsView
 * grouping, and either setter raises GlobeMultiplayerGhostSelectionChanged when what it tracks
 * changes. Every frame, Update copies isShown into the IncidentDisplayTrigger's showIncidents, so
 * hiding the manager stops new incidents. Awake looks up both sibling components, and both must
 * exist on the same GameObject.
 */
using GameData.Multiplayer;
using UnityEngine;
using Game;

namespace GameViews.Globe.Impl
{
	//=====================================================================================================================
	public class MultiplayerManager : MonoBehaviour, IMultiplayerManager
	{
		bool incidentsEnabled => isShown;
		
		public bool isShown
		{
			get => _isShown;
			set => _isShown = value;
		}

		/// <summary>
		/// The value is stored on the trigger itself; this property only forwards it.
		/// </summary>
		public bool showLocalPlayerIncidentBreadcrumbTrail
		{
			get => _incidentDisplayTrigger.showLocalPlayerIncidentBreadcrumbTrail;
			set => _incidentDisplayTrigger.showLocalPlayerIncidentBreadcrumbTrail = value;
		}

		public Ghost selectedGhost
		{
			get => _selectedGhost;
			set
			{
				var didSelectedGhostChange = _selectedGhost != value;
				var didGroupChange = false;
				_selectedGhost = value;
				
				// Selecting a ghost also selects its group; clearing the ghost clears any held
				// group and counts as a group change.
				if (_selectedGhost != null)
				{
					didGroupChange = _ghostsView.ghostGrouping.GetGroupForGhost(_selectedGhost) != _selectedGhost;
					_selectedGhostGroup = _ghostsView.ghostGrouping.GetGroupForGhost(_selectedGhost);
				}
				else if (_selectedGhostGroup != null)
				{
					didGroupChange = true;
					_selectedGhostGroup = null;
				}
				
				if (didSelectedGhostChange || didGroupChange)
				{
					DynamicEvent.Raise("GlobeMultiplayerGhostSelectionChanged");
				}
			}
		}
		
		private Ghost _selectedGhost;

		public IGhostGroup selectedGhostGroup
		{
			get
			{
				// While a ghost is selected, the group is looked up again on each read, so it
				// follows whatever group the grouping currently gives that ghost.
				if (_selectedGhost != null)
				{
					_selectedGhostGroup = _ghostsView.ghostGrouping.GetGroupForGhost(_selectedGhost);		
				}

				return _selectedGhostGroup;
			}
			
			set
			{
				var didSelectedGhostGroupChange = _selectedGhostGroup != value;
				var didGhostChange = false;
				_selectedGhostGroup = value;
				var lastGhost = selectedGhost;
				if (_selectedGhostGroup != null)
				{
					// Selecting a group selects its first ghost, or no ghost if the group is
					// empty.
					_selectedGhost = _selectedGhostGroup.ghosts.FirstOrDefault();
				}
				else
				{
					_selectedGhost = null;
				}

				if (selectedGhost != lastGhost)
				{
					didGhostChange = true;
				}
				
				// Only one event is raised even when both the group and the ghost changed.
				if (didSelectedGhostGroupChange || didGhostChange)
				{
					DynamicEvent.Raise("GlobeMultiplayerGhostSelectionChanged");
				}
			}
		}
		
		public IGhostGroup GetGhostGroupForGhost(Ghost ghost)
		{
			return _ghostsView.ghostGrouping.GetGroupForGhost(ghost);
		}

		private IGhostGroup _selectedGhostGroup;
		
		public Ghost previousRouteGhost
		{
      get => _previousRouteGhost;
      set => _previousRouteGhost = value;
		}
		
    private Ghost _previousRouteGhost;
    private IncidentDisplayTrigger _incidentDisplayTrigger;
    private GhostsView _ghostsView;

    private bool _isShown = true;

    //-----------------------------------------------
    void Awake()
    {
      _incidentDisplayTrigger = gameObject.GetComponent<IncidentDisplayTrigger>();
      _ghostsView = gameObject.GetComponent<GhostsView>();
    }

    //-----------------------------------------------
    void Update()
    {
			_incidentDisplayTrigger.showIncidents = incidentsEnabled;
    }    
	}
}
