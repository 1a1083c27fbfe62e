/*
 * Loads saved preferences into the running game and offers a one-time reset of them. Start reads
 * the vSync count and, unless renderSettingsOnly is set, the inverted zoom flag and audio volume.
 * In the first ten seconds of unscaled time, holding Left Ctrl, Left Shift and R once wipes all
 * PlayerPrefs. It then moves the screen to a default mode when that differs and rereads the now
 * empty prefs, so every value falls back to its default. Static members also cache the scroll
 * sensitivity and give its platform defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using GameViews.Settings;
using Utils;
using Time = UnityEngine.Time;
using Input = UnityEngine.Input;

namespace GameViews.Settings {
    public class PlayerPrefsReader : MonoBehaviour
    {

        /// <summary>
        /// Static, so the reset happens at most once per run even if several readers exist or one
        /// is recreated.
        /// </summary>
        static bool _hasResetSettings = false;
        const float kTimeToAllowScreenSettingsResetInSeconds = 10.0f; // Allow 10 seconds after starting Unity for settings to reset

        public bool renderSettingsOnly = false;

        void Awake()
        {
        }

        static bool isUserRequestingSettingsReset
        {
            get
            {
                // Polled from Update each frame; e.g. holding the keys at 12 seconds of unscaled
                // time does nothing.
                return !_hasResetSettings && Time.unscaledTime <= kTimeToAllowScreenSettingsResetInSeconds && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.R);
            }
        }

        /// <summary>
        /// Falls back to 1024x768 windowed when no full-screen resolution is viable; otherwise it
        /// takes the last entry of the viable full-screen list, in full screen.
        /// </summary>
        static void CalcDefaultScreenSettings(out bool isFullScreen, out int screenWidth, out int screenHeight)
        {
            screenWidth = 1024;
            screenHeight = 768;
            isFullScreen = false;

            IList<Resolution> resolutions = Utils.Screen.ViableResolutionsWhenFullscreenIs(true);
            if(resolutions.Count > 0)
            {
                Resolution bestResolution = resolutions.Last<Resolution>();
                screenWidth = bestResolution.width;
                screenHeight = bestResolution.height;
                isFullScreen = true;
            }
        }

        void ResetSettingsIfRequested()
        {
            if(isUserRequestingSettingsReset)
            {
                _hasResetSettings = true;
                ResetSettings();
            }
        }
        
        void ResetSettings()
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            int defaultScreenWidth;
            int defaultScreenHeight;
            bool defaultScreenFullScreen;
            CalcDefaultScreenSettings(out defaultScreenFullScreen, out defaultScreenWidth, out defaultScreenHeight);

            int currentScreenWidth = Utils.Screen.width;
            int currentScreenHeight = Utils.Screen.height;
            bool currentScreenFullScreen = Utils.Screen.fullScreen;
            int currentVSyncCount = QualitySettings.vSyncCount;

            // A difference in width, height or mode triggers one SetResolution call with the
            // default values.
            bool doResetScreen = defaultScreenWidth != currentScreenWidth || defaultScreenHeight != currentScreenHeight || defaultScreenFullScreen != currentScreenFullScreen;
            if (doResetScreen)
            {
                Resolution resolution = new Resolution();
                resolution.width = defaultScreenWidth;
                resolution.height = defaultScreenHeight;
                Utils.Screen.SetResolution(resolution, defaultScreenFullScreen);
            }

            // After DeleteAll every read falls back to its default, e.g. vSync 1, zoom not
            // inverted and volume 1.
            ReadSettingsFromPrefs();
        }
        
        void Start()
        {
            ReadSettingsFromPrefs();
        }

        void Update()
        {
            ResetSettingsIfRequested();
        }

        void ReadSettingsFromPrefs()
        {
            // VSync //
            int vSyncVal = PlayerPrefs.GetInt("VSyncMode", 1);
            // Defaults to 1 when the key is absent; ApplyGraphicsChanges writes the same key.
            if (vSyncVal != QualitySettings.vSyncCount)
            {
                QualitySettings.vSyncCount = vSyncVal;
            }

            // When renderSettingsOnly is set, only vSync is loaded and the camera and audio steps
            // are skipped.
            if (!renderSettingsOnly)
            {
                // Invert zoom //
                if(invertCameraZoomToggle != null && invertCameraZoomToggle.globeCameraControls != null)
                {
                    bool invertZoom = PlayerPrefs.GetInt(Impl.InvertCameraZoomToggle.kInvertCameraScrollZoomPlayerPrefName, 0) == 1;
                    invertCameraZoomToggle.globeCameraControls.invertCameraZoom = invertZoom;
                }

                // Audio Volume //
                if(Game.Static.gameAudio != null)
                {
                    Game.Static.gameAudio.settingsVolumeSlider = PlayerPrefs.GetFloat("Audio Volume", 1.0f);
                }
            }
        }


        #region Mouse Scroll Sensitivity
        
        static readonly string scrollSensitivityPrefsKey = "Mouse Scroll Sensitivity"; 
        
        static float? _scrollSensitivity;
        /// <summary>
        /// Loaded from PlayerPrefs on first read and cached in a static. The setter compares with
        /// the getter, so it fills the cache first and writes and saves only on a real change.
        /// </summary>
        public static float scrollSensitivity
        {
            get
            {
                if (!_scrollSensitivity.HasValue)
                {
                    _scrollSensitivity = PlayerPrefs.GetFloat(scrollSensitivityPrefsKey, defaultScrollSensitivity);
                }
                return _scrollSensitivity.Value;
            }
            set
            {
                if(value != scrollSensitivity)
                {
                    _scrollSensitivity = value;
                    PlayerPrefs.SetFloat(scrollSensitivityPrefsKey, value);
                    PlayerPrefs.Save();
                }
            }
        }
        
        static float defaultScrollSensitivity
        {
            get
            {
                // 3 in the Windows editor or player and 1 on every other platform; used only when
                // no value is stored.
                return (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) ? 3.0f : 1;
            }
        }

        /// <summary>
        /// 2 on Windows and 1 elsewhere; exposed for other code and not applied within this class.
        /// </summary>
        public static float platformScrollSensitivityMultiplier
        {
            get
            {
                return (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) ? 2.0f : 1.0f;
            }
        }


#endregion // Mouse Scroll Sensitivity



#region Resolutions & FullScreen

        /// <summary>
        /// e.g. 1920, 1080 and true give "1920x1080(fullscreen)".
        /// </summary>
        static string StringForResolution(int width, int height, bool fullscreen)
        {
            return width.ToString() + "x" + height.ToString() + "(" + (fullscreen ? "fullscreen" : "windowed") + ")";
        }
        
#endregion //Resolutions & FullScreen
        
        


#region Inspector




        public Impl.InvertCameraZoomToggle invertCameraZoomToggle;



#endregion Inspector
        
    }
}
