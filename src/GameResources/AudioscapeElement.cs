/*
 * Reads one audioscape element's settings from JSON: volume (default 1), an hour window (default
 * from zero to one day), a fade in hours (default 1), the onStart and on-footstep flags, and an
 * optional random range in hours. It then loads audio from Audio/Audioscapes/<name>, or from
 * numbered variants if that single clip is absent.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Collections.Generic;
using Utils;

namespace GameResources
{
    class AudioscapeElement : IAudioscapeElement
    {
        string _name;
        public string name { get { return _name; } }

        float _volume;
        public float volume { get { return _volume; } }

        Utils.Time _timeStart;
        public Utils.Time timeStart { get { return _timeStart; } }

        Utils.Time _timeEnd;
        public Utils.Time timeEnd { get { return _timeEnd; } }

        Utils.Time _fadeTime;
        public Utils.Time fadeTime { get { return _fadeTime; } }

        bool _onStart;
        public bool onStart { get { return _onStart; } }

        /// <summary>
        /// An element is continuous only when it is not triggered on start, not triggered on
        /// footsteps and has no random range.
        /// </summary>
        public bool continuous { get { return !onStart && !_onStep && _randomRange == null; } }

        bool _onStep;
        public bool onStep { get { return _onStep; } }

        IList<Utils.Time> _randomRange;
        public bool hasRandomRange { get { return _randomRange != null; } }
        /// <summary>
        /// With no random range, both the minimum and the maximum report zero.
        /// </summary>
        public Utils.Time randomRangeMin { get { return hasRandomRange ? _randomRange[0] : Utils.Time.zero; } }
        public Utils.Time randomRangeMax { get { return hasRandomRange ? _randomRange[1] : Utils.Time.zero; } }

        IList<AudioClip> _clips = new List<AudioClip>();
        public IList<AudioClip> clips { get { return _clips.AsReadOnly(); } }

        public AudioscapeElement(String name, JToken data)
        {
            _name = name;
            _volume = data.ChildAsObject<float>("volume", 1.0f);

            // parse hour values
            var hours = data.ChildAsObject<IList<int>>("hours");
            if (hours != null)
            {
                // Only the first two integers are read. For example, [6, 18] gives a start at hour
                // 6 and an end at hour 18.
                _timeStart = Utils.Time.ForHours(hours[0]);
                _timeEnd = Utils.Time.ForHours(hours[1]);
            }
            else
            {
                _timeStart = Utils.Time.zero;
                _timeEnd = Utils.Time.ForDays(1);
            }

            // The fade is given in hours. For example, 0.5 becomes half an hour.
            _fadeTime = Utils.Time.ForHours(data.ChildAsObject<float>("fade", 1.0f));
            _onStart = data.ChildAsObject<bool>("onStart", false);
            _onStep = data.ChildAsObject<bool>("on-footstep");

            // parse random range
            var randomTimeRange = data.ChildAsObject<IList<float>>("randomRange");
            if (randomTimeRange != null)
            {
                // The two floats are hours. For example, [0.25, 1] gives a range from a quarter
                // hour to one hour.
                _randomRange = new List<Utils.Time>()
                {
                    Utils.Time.ForHours(randomTimeRange[0]),
                    Utils.Time.ForHours(randomTimeRange[1])
                };
            }

            // load audio clip(s)
            var clip = Resources.Load<AudioClip>(clipPath);
            if (clip != null)
            {
                _clips.Add(clip);
            }
            else
            {
                // Numbered clips are tried from _1 upward, stopping at the first gap. With _1, _2
                // and _4 present, only two clips load. If none are found, the list stays empty.
                var clipNumber = 1;
                while (true)
                {
                    var numberedClip = Resources.Load<AudioClip>(clipPath + "_" + clipNumber.ToString());
                    if (numberedClip == null)
                    {
                        break;
                    }
                    _clips.Add(numberedClip);
                    ++clipNumber;
                }
            }
        }

        private string clipPath {  get { return Utils.Resource.PathCombine("Audio/Audioscapes", name); } }

    }

}
