/*
 * Drives the Apply button of the graphics settings page and commits the pending values held by a
 * list of IApplyableGraphicsSettings editors. Each frame the button is enabled only while at least
 * one editor reports hasChanges. On apply, a GraphicsSettingsData is filled with the live screen
 * and vSync state, and each editor overwrites the fields it edits. Only fields that then differ
 * from the live state are pushed to Unity, and the vSync count is also saved to PlayerPrefs. A
 * "GraphicsSettingsChanged" event follows two frame ends later, and Discard asks every editor to
 * return to the live values.
 */
using UnityEngine;
using UnityEngine.UI;
using GameViews.Settings;
using Utils;

namespace GameViews.Settings.Impl {
    public class ApplyGraphicsChanges : MonoBehaviour
    {
        /// <summary>
        /// Button on this same GameObject, found in Awake; Update uses it every frame, so the
        /// component must be present.
        /// </summary>
        Button _applyButton;

        void Awake()
        {
            _applyButton = GetComponent<Button>();
        }

        void Update()
        {
            // Polled each frame rather than driven by events, so the button follows editor changes
            // as well as screen changes made underneath them.
            _applyButton.interactable = pendingChangesExist;
        }

        bool pendingChangesExist
        {
            get
            {
                bool pendingChangeExists = false;
                // A null array or a null container Result is skipped, so with no editors the
                // button stays disabled.
                if (graphicsSettings != null)
                {
                    foreach (IApplyableGraphicsSettingsContainer applyableSettings in graphicsSettings)
                    {
                        IApplyableGraphicsSettings settings = applyableSettings.Result;
                        if (settings != null)
                        {
                            pendingChangeExists = pendingChangeExists || settings.hasChanges;
                        }
                    }
                }
                return pendingChangeExists;
            }
        }

        public void OnApplySettingsClicked()
        {
            ApplyPendingChanges();
        }

        void ApplyPendingChanges()
        {
            if(Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUICommitSFX();
            }

            // Seeded from the live state, so any field no editor touches compares equal and causes
            // no change.
            GraphicsSettingsData data;
            data.fullScreen = Utils.Screen.fullScreen;
            data.resolution = Utils.Screen.currentResolution;
            data.vSyncMode = QualitySettings.vSyncCount;

            if (graphicsSettings != null)
            {
                foreach (IApplyableGraphicsSettingsContainer applyableSettings in graphicsSettings)
                {
                    IApplyableGraphicsSettings settings = applyableSettings.Result;
                    if (settings != null)
                    {
                        // Passed by ref because GraphicsSettingsData is a struct; without ref each
                        // editor would change only its own copy. A later editor in the array
                        // overwrites fields set by an earlier one.
                        settings.ApplyChangesTo(ref data);
                    }
                }
            }

            bool needsEvent = false;

            // Compared with QualitySettings at this point, before anything is applied; e.g. a live
            // count of 1 and an edited value of 0 gives true.
            if (data.needsVSyncChange)
            {
                int vSync = data.vSyncMode;
                QualitySettings.vSyncCount = vSync;
                // PlayerPrefsReader reads the same key at start with a default of 1, so the choice
                // survives restarts. Resolution and full screen are not written to PlayerPrefs
                // here.
                PlayerPrefs.SetInt("VSyncMode", vSync);
                PlayerPrefs.Save();
                needsEvent = true;
            }

            if (data.needsResolutionChange)
            {
                // Resolution and the full-screen flag go in one call, even when only one of them
                // differs.
                Utils.Screen.SetResolution(data.resolution, data.fullScreen);
                needsEvent = true;
            }

            if (needsEvent)
            {
                StartCoroutine(DelayedTriggerEvent());
            }
        }

        /// <summary>
        /// Waits for the end of two frames before raising the event, so listeners never run in the
        /// same frame as the apply call.
        /// </summary>
        System.Collections.IEnumerator DelayedTriggerEvent()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            DynamicEvent.Raise("GraphicsSettingsChanged");
        }
        
        /// <summary>
        /// Leaves Unity untouched; each editor resets its own pending value from the live settings,
        /// after which pendingChangesExist turns false.
        /// </summary>
        public void DiscardPendingChanges()
        {
            if (graphicsSettings != null)
            {
                foreach (IApplyableGraphicsSettingsContainer applyableSettings in graphicsSettings)
                {
                    IApplyableGraphicsSettings settings = applyableSettings.Result;
                    if (settings != null)
                    {
                        settings.DiscardPendingChanges();
                    }
                }
            }
        }


        /// <summary>
        /// Set in the inspector through the serializable container wrapper; entries whose Result is
        /// null are ignored everywhere.
        /// </summary>
        public IApplyableGraphicsSettingsContainer[] graphicsSettings;
    }

    /// <summary>
    /// Working copy of the screen and vSync settings, passed by ref through each editor during an
    /// apply.
    /// </summary>
    public struct GraphicsSettingsData
    {
        public Resolution resolution;
        public bool fullScreen;
        public int vSyncMode;

        public bool needsResolutionChange
        {
            get
            {
                // Compared against the live screen at read time, so reading it after the change
                // has been applied gives false.
                return !Utils.Screen.ResolutionEquality(resolution, Utils.Screen.currentResolution) || fullScreen != Utils.Screen.fullScreen;
            }
        }
        
        public bool needsVSyncChange
        {
            get
            {
                // e.g. a vSyncMode of 2 with a live count of 1 gives true.
                return vSyncMode != QualitySettings.vSyncCount;
            }
        }
    }

    /// <summary>
    /// We use this instead of IFoo so Unity can serialize it (and makes notation a little easier).
    /// For more information, visit http://wiki.unity3d.com/index.php/SerializableInterface
    /// </summary>
    [System.Serializable]
    public class IApplyableGraphicsSettingsContainer : IUnifiedContainer<IApplyableGraphicsSettings>
    {
    }
}
