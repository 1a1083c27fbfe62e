/*
 * Loads six sting clips in Awake and returns the same read-only list for every city; the city
 * argument is never read.
 */
using System.Collections.Generic;
using UnityEngine;

using GameResources.MapData;

namespace GameResources
{
    public class AudioStingData : MonoBehaviour, IAudioStingData
    {
        IList<AudioClip> _availableStings = new List<AudioClip>();

        public IList<AudioClip> AudioStingsForCity(ICityInfo city)
        {
            // The city is ignored, so every caller gets the same list.
            return _availableStings.AsReadOnly();
        }

#region Unity Functions

        void Awake()
        {
            // The loop runs for sting1 through sting6 inclusive. A clip that fails to load is
            // added as null.
            for (int soundNumber = 1; soundNumber <= 6; soundNumber++)
            {
                AudioClip audioSting = Resources.Load<AudioClip>($"Audio/Stings/sting{soundNumber}");
                _availableStings.Add(audioSting);
            }
        }

        void Update()
        {

        }

#endregion
    }
}
