/*
 * Animates the reveal of journeys that have become visible since the last snapshot, then lets play
 * continue. The visible set is cached on Awake, on GameSetupComplete and by
 * RevealVisibleJourneysImmediately. A demonstrate call compares the player's current visible
 * journeys with that cache, resets the new ones to undiscovered, groups them through
 * JourneyRevealSetData and starts a demonstration. Update then runs one JourneyRevealInstance per
 * group in order, passing on clicks and the Return, Space or keypad Enter keys so the fill speeds
 * up. While a demonstration runs, camera and globe input are disabled and the player clock is
 * paused; completion restores them, runs the stored action and raises a completion event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Player;
using Game.UserInput;
using GameViews;
using GameResources.MapData;
using GameViews.Globe;
using UnityEngine;

namespace Game
{
    public class JourneyRevealController : MonoBehaviour
    {
        private bool _routeDemonstrationIsActive = false;
        public bool routeDemonstrationIsActive => _routeDemonstrationIsActive;

        private bool _userHasClicked = false;
        /// <summary>
        /// Null whenever no demonstration is running, and journeysBeingRevealed passes that null on
        /// to callers.
        /// </summary>
        private ICollection<IJourneyInfo> _journeysToReveal = null; //listed by whether they were visible between the _prevVisibleJourneys and _currVisibleJourneys
        /// <summary>
        /// Queue of reveal groups that Update takes from the front, one JourneyRevealInstance per
        /// group. It is set to null once the demonstration finishes.
        /// </summary>
        private IList<JourneyRevealSetData> _journeyRevealSetDatas = null;
        /// <summary>
        /// Kept until the demonstration completes. OnCompletedDemonstration clears it before
        /// invoking it, so it runs once.
        /// </summary>
        private System.Action _onCompletionAction = null;

        private JourneyRevealInstance _currJourneyRevealInstance = null; 
        /// <summary>
        /// Baseline for the next comparison. Each demonstrate call replaces it before the reveal
        /// runs, so the journeys being revealed already count as seen.
        /// </summary>
        private ICollection<IJourneyInfo> _cachedVisibleJourneys = null;

        public ICollection<IJourneyInfo> journeysAlreadyRevealed => _cachedVisibleJourneys.AsReadOnly();
        public ICollection<IJourneyInfo> journeysBeingRevealed
        {
            get
            {
                if (_journeysToReveal == null)
                {
                    return null;
                }
                else
                {
                    return _journeysToReveal.AsReadOnly();
                }
            }
        }
        
        /// <summary>
        /// Example: the cache holds A and B and the player now sees A, B and C. Only C is reset and
        /// revealed, and thenDo runs after C's demonstration ends. When nothing is new, thenDo runs
        /// at once, inside this call.
        /// </summary>
        public void DemonstrateAnyNewJourneysThen(System.Action thenDo)
        {
            ICollection<IJourneyInfo> prevVisibleJourneys = _cachedVisibleJourneys;
            ICollection<IJourneyInfo> currVisibleJourneys = currentVisibleJourneys;
            _cachedVisibleJourneys = currVisibleJourneys;
            _journeysToReveal = new HashSet<IJourneyInfo>(currVisibleJourneys.Except(prevVisibleJourneys));
            if (_journeysToReveal.Count > 0)
            {
                foreach (IJourneyInfo info in _journeysToReveal)
                {
                    // Each new journey is set to zero distance and has its availability and ghost
                    // flags cleared, so it starts hidden and the reveal can grow
                    // discoveredDistance from 0. The indexer is used directly, so every new
                    // journey must have a mutable view.
                    IJourneyMutable journey = globeView.journeyManager.mutableJourneys[info];
                    journey.discoveredDistance = 0f;
                    journey.travelledDistance = 0f;
                    journey.isPartOfProjectedJourney = false;
                    journey.isAvailable = false;
                    journey.isAvailableNow = false;
                    journey.isSelectedGhost = false;
                    journey.isSelectedGhostGroup = false;
                    journey.isGhost = false;
                }

                _journeyRevealSetDatas = JourneyRevealSetData.CreateJourneyRevealData(_journeysToReveal);

                // These flags are set before OnBeganRouteDemonstration, so listeners of the begin
                // event and the next Update see an active demonstration with no click recorded.
                _routeDemonstrationIsActive = true;
                _userHasClicked = false;
                _onCompletionAction = thenDo;
                OnBeganRouteDemonstration();
            }
            else
            {
                _journeysToReveal = null;
                thenDo();
            }
        }
        
        /// <summary>
        /// Same comparison and start as DemonstrateAnyNewJourneysThen, but when nothing is new,
        /// thenDo is not called. It runs only at the end of a demonstration.
        /// </summary>
        public void IfDemonstrateAnyNewJourneysThen(System.Action thenDo)
        {
            ICollection<IJourneyInfo> prevVisibleJourneys = _cachedVisibleJourneys;
            ICollection<IJourneyInfo> currVisibleJourneys = currentVisibleJourneys;
            _cachedVisibleJourneys = currVisibleJourneys;

            _journeysToReveal = new HashSet<IJourneyInfo>(currVisibleJourneys.Except(prevVisibleJourneys));
            if (_journeysToReveal.Count > 0)
            {
                foreach (IJourneyInfo info in _journeysToReveal)
                {
                    IJourneyMutable journey = globeView.journeyManager.mutableJourneys[info];
                    journey.discoveredDistance = 0f;
                    journey.travelledDistance = 0f;
                    journey.isPartOfProjectedJourney = false;
                    journey.isAvailable = false;
                    journey.isAvailableNow = false;
                    journey.isSelectedGhost = false;
                    journey.isSelectedGhostGroup = false;
                    journey.isGhost = false;
                }

                _journeyRevealSetDatas = JourneyRevealSetData.CreateJourneyRevealData(_journeysToReveal);

                _routeDemonstrationIsActive = true;
                _userHasClicked = false;
                _onCompletionAction = thenDo;
                OnBeganRouteDemonstration();
            }
            else
            {
                _journeysToReveal = null;
            }
        }

        public void RevealVisibleJourneysImmediately()
        {
            // Moves the baseline to the current set without animation, so a later demonstrate call
            // will not reveal these journeys. The globe controller is then told to redraw journey
            // appearance.
            _cachedVisibleJourneys = currentVisibleJourneys;
            globeController.MarkJourneyAppearanceDirty();
        }

        //MonoBehaviour Methods
        void Awake()
        {
            _eventHelper.AddListener(UserInput.Constants.kEvent_UserAnyClickedMouse, (object source, DynamicEvent.Args data) => {OnUserClicked();});
            _eventHelper.AddListener("GameSetupComplete", (object source, DynamicEvent.Args data) => {OnGameSetupComplete();});
            // Caching here treats the journeys visible at start as already revealed.
            RevealVisibleJourneysImmediately();
        }

        void OnDestroy()
        {
            _eventHelper.RemoveAllListeners();
        }

        void Update()
        {
            if (routeDemonstrationIsActive)
            {
                // These keys act like a click and speed up the current instance.
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)|| Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    OnUserClicked();
                }
                
                // A new group starts only when there is no current instance or the current one has
                // finished. The click state is reset for each group, so a speed-up applies to one
                // group at a time.
                if (_currJourneyRevealInstance == null || _currJourneyRevealInstance.isComplete)
                {
                    // The queue is not null here, because both demonstrate methods set it before
                    // they raise the active flag.
                    if (_journeyRevealSetDatas.Count > 0)
                    {
                        JourneyRevealSetData journeyRevealSetData = _journeyRevealSetDatas[0];
                        _journeyRevealSetDatas.RemoveAt(0);
                        _currJourneyRevealInstance = new JourneyRevealInstance(journeyRevealSetData);
                        _userHasClicked = false;
                    }
                    else
                    {
                        _routeDemonstrationIsActive = false;
                        _userHasClicked = false;
                        _journeysToReveal = null;
                        _journeyRevealSetDatas = null;
                        _currJourneyRevealInstance = null;
                        // The completion action runs after the state is cleared, while the
                        // demonstration flag is already false.
                        OnCompletedDemonstration();
                    }
                }

                // The click state is copied to the instance every frame, before the instance
                // advances by that frame's delta time.
                if (_currJourneyRevealInstance != null)
                {
                    _currJourneyRevealInstance.userHasClicked = _userHasClicked;
                    _currJourneyRevealInstance.Update(Time.deltaTime);
                }
            }
        }
        
        private void OnUserClicked()
        {
            // Clicks outside a demonstration are ignored.
            if (routeDemonstrationIsActive)
            {
                _userHasClicked = true;
            }
        }

        private void OnGameSetupComplete()
        {
            // Resets the baseline after setup, so journeys present at the start of the game are
            // not later revealed as new.
            _cachedVisibleJourneys = currentVisibleJourneys;
        }

        void OnBeganRouteDemonstration()
        {
            DynamicEvent.Raise("GlobeRouteDemonstrationDidBegin");
            // Camera input, globe input and the player clock are switched off for the
            // demonstration, and OnCompletedDemonstration restores all three.
            cameraController.userInteractionEnabled = false;
            globeController.globeInteractionEnabled = false;
            player.SetClockPaused(true);
        }

        void OnCompletedDemonstration()
        {
            cameraController.userInteractionEnabled = true;
            globeController.globeInteractionEnabled = true;
            player.SetClockPaused(false);
            // The action is copied to a local and the field is cleared before the call. An action
            // that starts another demonstration can then store its own action without it being
            // wiped.
            System.Action onCompletionAction = _onCompletionAction;
            _onCompletionAction = null;
            if (onCompletionAction != null)
            {
                onCompletionAction();
            }
            // Raised after the completion action, so listeners see any state that action changed.
            DynamicEvent.Raise("GlobeRouteDemonstrationDidComplete");
        }
        
        //Convenience Accessors
        private static IGame game
        {
            get
            {
                return Static.game;
            }
        }

        private static IPlayer player
        {
            get
            {
                return  Static.player;
            }
        }

        private static GlobeCameraControls cameraController
        {
            get
            {
                if (game == null)
                {
                    return null;
                }

                return game.globeCameraControls;
            }
        }
        
        private static GlobeController globeController
        {
            get
            {
                if (game == null)
                {
                    return null;
                }

                return game.globeController;
            }
        }

        private static IGlobeView globeView
        {
            get { return GameViews.Static.globeView; }
        }

        private DynamicEventHelper _eventHelper = new DynamicEventHelper();
        /// <summary>
        /// Returns a new list on each call. With no player the list is empty, so comparing against
        /// it reveals nothing.
        /// </summary>
        private ICollection<IJourneyInfo> currentVisibleJourneys
        {
            get
            {
                if (player == null)
                {
                    return new List<IJourneyInfo>();
                }
                else
                {
                    return new List<IJourneyInfo>(player.visibleJourneysWorldwide);
                }
            }
        }
    }
}
