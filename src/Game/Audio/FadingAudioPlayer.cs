using UnityEngine;

namespace Game.Audio
{
    /// <summary>
    /// Plays a clip on the AudioSource beside it, easing the volume toward targetVolume each frame.
    /// Stop fades the sound out first: isPlaying is false at once, and the source stops when the
    /// volume reaches exactly zero, which is what callers wait for.
    /// </summary>
    public class FadingAudioPlayer : MonoBehaviour, IFadingAudioPlayer
    {
        /// <summary>
        /// Seconds (unscaled) for a full fade between silence and full volume.
        /// </summary>
        public float fadeTime = 1.0f;

        [SerializeField]
        private float _targetVolume = 1.0f;
        [SerializeField]
        private bool _sleepWhenInactive = true;
        [SerializeField]
        private bool _fadeAtStart = false;

        private float _volume = 0.0f;
        private bool _isPlaying = false;
        private AudioSource _audioSource;

        public bool isPlaying
        {
            get { return _isPlaying; }
        }

        public float volume
        {
            get { return _volume; }
        }

        public float targetVolume
        {
            get { return _targetVolume; }
            set { _targetVolume = value; }
        }

        public AudioClip clip
        {
            get { return audioSource.clip; }
            set { audioSource.clip = value; }
        }

        public float time
        {
            get { return audioSource.time; }
            set { audioSource.time = value; }
        }

        public float length
        {
            get { return clip != null ? clip.length : 0.0f; }
        }

        public bool loop
        {
            get { return audioSource.loop; }
            set { audioSource.loop = value; }
        }

        /// <summary>
        /// When set, the component stops updating once it is stopped and silent; Play wakes it.
        /// </summary>
        public bool sleepWhenInactive
        {
            get { return _sleepWhenInactive; }
            set { _sleepWhenInactive = value; }
        }

        /// <summary>
        /// When set, Play starts from the current volume and fades up; otherwise Play jumps
        /// straight to targetVolume.
        /// </summary>
        public bool fadeAtStart
        {
            get { return _fadeAtStart; }
            set { _fadeAtStart = value; }
        }

        public void Play()
        {
            _isPlaying = true;
            if (!_fadeAtStart)
            {
                _volume = _targetVolume;
            }
            audioSource.volume = _volume;
            audioSource.Play();
            enabled = true;
        }

        public void Stop()
        {
            _isPlaying = false;
        }

        void Awake()
        {
            audioSource.volume = _volume;
        }

        void Update()
        {
            // A clip that is not looping ends by itself.
            if (_isPlaying && !audioSource.isPlaying)
            {
                _isPlaying = false;
            }

            float target = _isPlaying ? _targetVolume : 0.0f;
            float step = fadeTime > 0.0f ? UnityEngine.Time.unscaledDeltaTime / fadeTime : 1.0f;
            _volume = Mathf.MoveTowards(_volume, target, step);
            audioSource.volume = _volume;

            if (!_isPlaying && _volume == 0.0f)
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                }
                if (_sleepWhenInactive)
                {
                    enabled = false;
                }
            }
        }

        private AudioSource audioSource
        {
            get
            {
                if (_audioSource == null)
                {
                    _audioSource = GetComponent<AudioSource>();
                }
                return _audioSource;
            }
        }
    }
}
