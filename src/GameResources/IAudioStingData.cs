using System.Collections.Generic;
using UnityEngine;

using GameResources.MapData;

namespace GameResources
{
    /// <summary>
    /// The stings played on arrival in a city.
    /// </summary>
    public interface IAudioStingData
    {
        IList<AudioClip> AudioStingsForCity(ICityInfo city);
    }
}
