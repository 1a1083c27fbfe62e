/*
 * Plays the main theme on a looping FadingAudioPlayer and a one-off epilogue track, each cloned
 * from audioSourcePrefab under musicPlayers. Awake creates the main player, and StartMusic,
 * StopMusic and UpdateMusicVolume rely on it existing. Each frame, Update sets the main theme's
 * target volume to 0 or 1. The choice comes from the camera mode, the credits, the epilogue and
 * recent stings, all read through Static.game. Replaced players are stopped and kept in
 * _fadeOutSources, and UpdateFadeOutSources destroys those whose volume has reached 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Audio
{
    public class MusicController : MonoBehaviour
    {
        public const bool enableMusic = true;

        public AudioClip mainThemeMusicClip;
        public AudioClip epilogueWinMusicClip;
        public AudioClip epilogueLoseMusicClip;

        public void StartMusic()
        {
            // Does nothing when the music-disable constant is set. A theme that is already playing
            // is left alone, so repeated calls don't restart it.
            if (!Constants.kDisableMusic)
            {
                if (!_mainThemeSource.isPlaying)
                {
                    // A stopped player that still reports volume above 0 is replaced: the old one
                    // goes to the fade-out list and a fresh clone plays instead.
                    if (_mainThemeSource.volume > 0f)
                        ReinstantiateMainMusic();
                    _mainThemeSource.Play();
                }
            }
        }

        public void StopMusic()
        {
            _mainThemeSource.Stop();
        }

        public void StartEpilogueMusic(bool didWin)
        {
            ReinstantiateEpilogueMusic(didWin);
            _epilogueSource.Play();
        }

        public void StopEpilogueMusic()
        {
            _epilogueSource.Stop();
        }

        public GameObject musicPlayers;
        public FadingAudioPlayer audioSourcePrefab;

        /// <summary>
        /// Replaced, stopped players. Each stays here until UpdateFadeOutSources sees its volume at
        /// exactly 0 and destroys it.
        /// </summary>
        private IList<FadingAudioPlayer> _fadeOutSources = new List<FadingAudioPlayer>();

        private FadingAudioPlayer _mainThemeSource;
        private FadingAudioPlayer _epilogueSource;

        /// <summary>
        /// Starts within the first 75% of the clip: a 200 s clip with Random.value 0.5 starts at
        /// 0.75 * 0.5 * 200 = 75 s.
        /// </summary>
        public void RandomisePlayhead()
        {
            var length = mainThemeMusicClip.length;
            _mainThemeSource.time = 0.75f*Random.value*length;
        }

        /// <summary>
        /// Awake runs before any Start or Update, so the main player exists before the methods that
        /// dereference _mainThemeSource without a null check.
        /// </summary>
        void Awake()
        {
            ReinstantiateMainMusic();
        }

        void Update()
        {
            UpdateMusicVolume();
        }

        void ReinstantiateMainMusic()
        {
            // The old main player moves to the fade-out list first, so only one main player is
            // current at a time.
            FadeOutPlayer(ref _mainThemeSource);
            
            _mainThemeSource = CreatePlayer("MainTheme", mainThemeMusicClip);
            _mainThemeSource.loop = true; // Set this afterwards so we don't loop for epilogues
        }

        void ReinstantiateEpilogueMusic(bool didWin)
        {
            // The epilogue player is built only on the first call. Its clip is chosen from didWin
            // then and kept for later calls.
            if (_epilogueSource == null)
            {
                FadeOutPlayer(ref _epilogueSource);
                
                AudioClip epilogueClip = didWin ? epilogueWinMusicClip : epilogueLoseMusicClip;

                // The GameObject is named Epilogue(Win) or Epilogue(Lose).
                _epilogueSource = CreatePlayer($"Epilogue({(didWin ? "Win" : "Lose")})", epilogueClip);
            }
        }

        /// <summary>
        /// Takes the field by ref so it can clear the caller's field itself. A null player is
        /// ignored.
        /// </summary>
        void FadeOutPlayer(ref FadingAudioPlayer player)
        {
            if (player != null)
            {
                player.Stop();
                _fadeOutSources.Add(player);
                player = null;
            }
        }

        FadingAudioPlayer CreatePlayer(string name, AudioClip audioClip)
        {
            // Each player is a fresh clone, parented under musicPlayers and renamed so the
            // hierarchy shows which track it holds.
            var audioPlayer = Instantiate(audioSourcePrefab);
            audioPlayer.transform.SetParentKeepingLocalTransform(musicPlayers.transform);
            audioPlayer.name = name;
            audioPlayer.clip = audioClip;

            return audioPlayer;
        }

        bool UpdateFadeOutSources()
        {
            IList<FadingAudioPlayer> toRemove = new List<FadingAudioPlayer>();
            // Matches are collected first and removed afterwards, because changing a List while
            // foreach walks it throws InvalidOperationException. The method returns true while any
            // players remain.
            foreach (var fadeSource in _fadeOutSources)
            {
                if (fadeSource.volume == 0f)
                {
                    Destroy(fadeSource.gameObject);
                    toRemove.Add(fadeSource);
                }
            }
            foreach (var removable in toRemove)
                _fadeOutSources.Remove(removable);

            return _fadeOutSources.Count > 0;
        }
        
        void UpdateMusicVolume()
        {
            // Volume is only steered while the theme plays; a stopped theme keeps its last target.
            if (!_mainThemeSource.isPlaying)
                return;
            
            // Starts at silence. With no game, every lookup below is null and the target stays 0.
            float targetVolume = 0f;

            if (globeCameraControls != null)
            {
                // Only these four camera modes allow full volume; any other mode gives 0.
                switch (globeCameraControls.mode)
                {
                    case GlobeCameraControls.Mode.Zoomed:
                    case GlobeCameraControls.Mode.TravelTrack:
                    case GlobeCameraControls.Mode.ElasticTracking:
                    case GlobeCameraControls.Mode.SelectJourney:
                        targetVolume = 1f;
                        break;
                    default:
                        targetVolume = 0f;
                        break;
                }
            }

            // Visible credits override the camera mode.
            if (gameController != null && gameController.creditsVisible)
                targetVolume = 1f;

            if (_epilogueSource != null && _epilogueSource.isPlaying)
                targetVolume = 0f;

            // The checks run in order, so later ones win. With credits visible and a sting 5 s
            // ago, the target is 0, since 5 s is under the 12 s kAverageStingLength.
            if (stingController != null && stingController.timeSinceLastSting < StingController.kAverageStingLength)
                targetVolume = 0f;

            _mainThemeSource.targetVolume = targetVolume;
        }
        
        /// <summary>
        /// Each lookup below returns null when Static.game is null.
        /// </summary>
        static IGame game => Static.game;

        static GlobeCameraControls globeCameraControls
        {
            get
            {
                if (game == null)
                    return null;
                return game.globeCameraControls;
            }
        }
        static GameController gameController
        {
            get
            {
                if (game == null)
                    return null;
                return game.gameController;
            }
        }

        static StingController stingController
        {
            get
            {
                if (game == null)
                    return null;
                return game.gameAudio.stingController;
            }
        }
    }
}
