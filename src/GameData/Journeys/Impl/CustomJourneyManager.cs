/*
 * Keeps a map from custom journey infos to the globe journeys created for them, and rebuilds that
 * map from saved data. AddCustomJourney and the setter of customJourneyInfosHelper ask the globe's
 * JourneyManager to create a journey for each info. Reset destroys those journeys and clears both
 * the shared info registry and the map. On load, OnSaveOrLoad reads "customJourneyInfos" and
 * passes it to the helper setter, which resets first and then registers each info and its new
 * journey. The helper getter gives the save form keyed by name, leaves out FullyCustomJourneyInfo
 * entries, and returns null when nothing remains.
 */
using System.Collections.Generic;
using GameResources.MapData;
using GameViews.Globe.Impl;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;
using static Utils.Save;

namespace GameData.Journeys.Impl
{
    public class CustomJourneyManager : MonoBehaviour, ICustomJourneyManagerMutable, ICustomJourneyManager, ICustomSave
    {
        #region ICustomJourneyManager
        public IDictionary<IJourneyInfo, GameViews.Globe.IJourney> customJourneys
        {
            get
            {
                // Entries are copied into a new dictionary, so the returned read-only view does
                // not pick up later adds to _customJourneys.
                var snapshot = new Dictionary<IJourneyInfo, GameViews.Globe.IJourney>();
                foreach (var item in _customJourneys)
                {
                    snapshot.Add(item.Key, item.Value);
                }
                return snapshot.AsReadOnly<IJourneyInfo, GameViews.Globe.IJourney>();
            }
        }
        
        public IDictionary<IJourneyInfo, GameViews.Globe.IJourneyMutable> customJourneysMutable
        {
            get
            {
                // Unlike customJourneys, this passes _customJourneys itself to AsReadOnly, and no
                // copy is made here.
                return _customJourneys.AsReadOnly<IJourneyInfo, GameViews.Globe.IJourneyMutable>();
            }
        }

        public GameViews.Globe.IJourney GetJourneyWithName(string name)
        {
            // The name is resolved through the shared info registry, and the resulting info is
            // then used as the key. The result is null when the name is unknown or the info has no
            // journey in this map.
            IJourneyInfo info = customJourneyInfos.GetJourneyWithName(name);
            return info == null ? null : _customJourneys.GetOrDefault(info);
        }

        public GameViews.Globe.IJourney AddCustomJourney(IJourneyInfo journeyInfo)
        {
            var journey = journeyManager.CreateJourney(journeyInfo);
            // Dictionary.Add throws ArgumentException if journeyInfo is already a key. The info is
            // not added to the shared registry here, so callers such as RouteHistory register it
            // themselves first.
            _customJourneys.Add(journeyInfo, journey);
            return journey;
        }

        /// <summary>
        /// Destroys the globe journeys, clears the shared infos and empties _customJourneys.
        /// </summary>
        public void Reset()
        {
            foreach(var journey in _customJourneys.Values)
            {
                // Every globe journey is destroyed before the map is cleared, because clearing
                // first would lose the references to the journeys that need destroying.
                journeyManager.DestroyJourney(journey as Journey);
            }
            customJourneyInfos.Reset();
            _customJourneys.Clear();
        }
        #endregion

        #region ICustomSave
        public void OnSaveOrLoad(ref JToken saveData, Operation operation)
        {
            if (operation == Operation.Load)
            {
                // This runs only when the key is present. Without it the current journeys stay as
                // they are, and a Save operation does nothing here.
                if (saveData["customJourneyInfos"] != null)
                {
                    customJourneyInfosHelper = saveData.DoLoadFor<IDictionary<string, IJourneyInfo>>("customJourneyInfos");
                }
            }
        }
        #endregion

        #region Parse
        public IDictionary<string, IJourneyInfo> customJourneyInfosHelper
        {
            get
            {
                if (_customJourneys.Count > 0)
                {
                    var customJourneyInfos = new Dictionary<string, IJourneyInfo>();
                    foreach (var kvp in _customJourneys)
                    {
                        // Fully custom infos are left out. For example, two entries with one
                        // FullyCustomJourneyInfo give a one-name map, and if both are fully custom
                        // the result is null.
                        if (!(kvp.Value.journeyInfo is FullyCustomJourneyInfo))
                        {
                            customJourneyInfos[kvp.Key.name] = kvp.Value.journeyInfo;
                        }
                    }

                    return customJourneyInfos.Count > 0 ? customJourneyInfos : null;
                }

                return null;
            }

            set
            {
                // Resetting first destroys journeys from any earlier load. The indexer assignment
                // below overwrites a duplicate key instead of throwing.
                Reset();
                if (value != null)
                {
                    foreach (var kvp in value)
                    {
                        IJourneyInfo journeyInfo = kvp.Value;
                        customJourneyInfos.AddCustomJourney(journeyInfo);
                        _customJourneys[journeyInfo] = journeyManager.CreateJourney(journeyInfo);
                    }
                }
            }
        }

        private IDictionary<IJourneyInfo, GameViews.Globe.IJourneyMutable> _customJourneys = new Dictionary<IJourneyInfo, GameViews.Globe.IJourneyMutable>();
        #endregion

        #region Statics
        /// <summary>
        /// These are evaluated on every access. customJourneyInfos is null when journeyData is
        /// null, and journeyManager is null when globeView is null.
        /// </summary>
        static IJourneyData journeyData => Static.journeyData;
        static ICustomJourneyInfosMutable customJourneyInfos => journeyData?.customJourneysMutable;
        static JourneyManager journeyManager => (JourneyManager)GameViews.Static.globeView?.journeyManager;
        #endregion
    }
}
