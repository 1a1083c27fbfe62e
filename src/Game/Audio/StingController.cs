/*
 * Plays a short audio sting when the PlayerArrivedAtCity DynamicEvent fires. Stings are limited to
 * one per kAverageStingLength (12 s). MusicController reads timeSinceLastSting to mute the main
 * theme during that window. Clips come from the audio sting data and rotate by a play counter.
 */
using GameData.Clues;
using System.Collections.Generic;
using UnityEngine;
using GameResources.MapData;

namespace Game.Audio
{
    public class StingController : MonoBehaviour
    {
        public static readonly Utils.Time kAverageStingLength = Utils.Time.ForSeconds(12);
    
        /// <summary>
        /// Kept so OnDestroy passes RemoveListener the same delegate that Awake registered.
        /// </summary>
        private System.EventHandler<DynamicEvent.Args> _playerArrivedAtCityHandler;

        private AudioSource _audioSource;

        /// <summary>
        /// Starts one day in the past, so timeSinceLastSting exceeds 12 s at startup and the first
        /// arrival can play.
        /// </summary>
        private Utils.Time _lastStingTime = Utils.Time.ForDays(-1);
        
        public Utils.Time timeSinceLastSting => currentTime - _lastStingTime;
        
        Utils.Time currentTime => Utils.Time.unscaledTime;

        private int _playCount = 0;
        
        void Awake()
        {
            _playerArrivedAtCityHandler = DynamicEvent.AddListener("PlayerArrivedAtCity", (src, args) => OnPlayerArrivedAtCity(args.data));
            _audioSource = GetComponent<AudioSource>();
        }

        void OnDestroy()
        {
            DynamicEvent.RemoveListener("PlayerArrivedAtCity", _playerArrivedAtCityHandler);
        }

        void OnPlayerArrivedAtCity(IDictionary<string, object> userData)
        {
            // Reads the city from the event data under the key "city". A null value is passed on
            // and ignored by PlayStingForCity.
            ICityInfo city = (ICityInfo)userData["city"];
            PlayStingForCity(city);
        }

        void PlayStingForCity(ICityInfo city)
        {
            if (Constants.kDisableStings) return;
            
            if (city != null && timeSinceLastSting > kAverageStingLength)
            {
                // The cool-down restarts before the London check, so a skipped London arrival
                // still mutes the main theme for 12 s.
                _lastStingTime = currentTime;

                // disable the sting with London on the first journey because 1) it's expensive to build (~10mb) and
                // 2) London is the beginning of the trip and has a sting that may be less applicable than the others
                if (city.isLondon && player.numberOfCitiesVisited <= 1)
                    return;

                IList<AudioClip> stings = stingData.AudioStingsForCity(city);
                int stingsCount = stings != null ? stings.Count : 0;
                if (stings != null && stings.Count > 0)
                {
                    // One counter is shared by all cities: with 3 clips and _playCount 4, clip
                    // index 1 plays.
                    int playIndex = _playCount % stingsCount;
                    _audioSource.PlayOneShot(stings[playIndex]);
                    _playCount++;
                }
            }
        }

        static global::Game.Player.IPlayer player => Static.player;

        private static GameResources.IAudioStingData stingData => GameResources.Static.audioStingData;
    }
}
