using System.Collections.Generic;
using UnityEngine;

namespace GameResources
{
    /// <summary>
    /// One sound of an audioscape: the hours it plays, its volume and fade, how it is triggered,
    /// and its clips.
    /// </summary>
    public interface IAudioscapeElement
    {
        string name { get; }
        float volume { get; }
        Utils.Time timeStart { get; }
        Utils.Time timeEnd { get; }
        Utils.Time fadeTime { get; }
        bool onStart { get; }
        bool continuous { get; }
        bool onStep { get; }
        bool hasRandomRange { get; }
        Utils.Time randomRangeMin { get; }
        Utils.Time randomRangeMax { get; }
        IList<AudioClip> clips { get; }
    }
}
