/*
 * Lets the player step through viable screen resolutions with left and right arrows, holding the
 * choice as a pending value for the apply flow. The list comes from Utils.Screen for the
 * full-screen state currently shown on fullScreenToggle, so toggling full screen changes which
 * resolutions are offered before anything is applied. Every frame RefreshContents recomputes the
 * neighbours of the selection, updates the label and enables each arrow only when a neighbour
 * exists. When the live resolution moves away from the one last recorded, for instance after an
 * apply, the selection is reset to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameViews.Settings;
using Utils;

namespace GameViews.Settings.Impl {
    public class ScreenResolutionSelect : MonoBehaviour, IApplyableGraphicsSettings
    {
        /// <summary>
        /// Must be assigned before Awake, since Awake already reads its toggleSetting through
        /// RefreshContents.
        /// </summary>
        public FullScreenToggle fullScreenToggle;
        void ResetSettings()
        {
            Resolution resolution = Utils.Screen.currentResolution;
            _selectedResolution = resolution;
            // Recorded live resolution; RefreshContents resets the selection only when the live
            // width or height differs from this.
            _expectedResolution = resolution;
            RefreshContents();
        }

        void Awake()
        {
            _text = gameObject.FindChildWithName("Text").GetComponent<TMP_Text>();
            _leftButton = gameObject.FindChildWithName("LeftArrowButton").GetComponent<Button>();
            _rightButton = gameObject.FindChildWithName("RightArrowButton").GetComponent<Button>();
            ResetSettings();
        }

        void Update()
        {
            RefreshContents();
        }

        void RefreshContents()
        {
            // ResetSettings calls back into this method; the nested call finds the resolutions
            // equal, so the recursion stops after one level.
            if (!AreResolutionsEqual(Utils.Screen.currentResolution, _expectedResolution))
            {
                ResetSettings();
            }

            CalculateRelevantResolutions();
            UpdateText();
            UpdateButtons();
        }

        static bool AreResolutionsEqual(Resolution lhs, Resolution rhs)
        {
            // Width and height only; any other Resolution field, such as the refresh rate, is
            // ignored here.
            return lhs.width == rhs.width && lhs.height == rhs.height;
        }

        void CalculateRelevantResolutions()
        {
            IList<Resolution> resolutions = Utils.Screen.ViableResolutionsWhenFullscreenIs(fullScreenToggle.toggleSetting);
            // Null when the selection has no neighbour on that side of the list, which disables
            // that arrow.
            _prevResolution = Utils.Screen.PreviousResolutionThanGivenInList(_selectedResolution, resolutions);
            _nextResolution = Utils.Screen.NextResolutionThanGivenInList(_selectedResolution, resolutions);
        }

        void UpdateText()
        {
            bool isCurrentResolution = !hasChanges;
            // e.g. a selection of 1280x720 that matches the live resolution shows "RESOLUTION"
            // above "1280x720 (CURRENT)".
            string newText = "RESOLUTION\n" + _selectedResolution.width.ToString() + "x" + _selectedResolution.height.ToString() + (isCurrentResolution ? " (CURRENT)" : "" );
            _text.text = newText;
        }

        void UpdateButtons()
        {
            _leftButton.interactable = _prevResolution.HasValue;
            _rightButton.interactable = _nextResolution.HasValue;
        }

        #region IApplyableGraphicsSettings Implementation
		
        public bool hasChanges
        {
            get
            {
                return !Utils.Screen.ResolutionEquality(Utils.Screen.currentResolution, _selectedResolution);
            }
        }
       
        public void ApplyChangesTo(ref GraphicsSettingsData settings)
        {
            if (!Utils.Screen.ResolutionEquality(settings.resolution, _selectedResolution))
            {
                settings.resolution = _selectedResolution;
            }
        }

        public void DiscardPendingChanges()
        {
            // _expectedResolution is left unchanged, so no extra reset follows.
            _selectedResolution = Utils.Screen.currentResolution;
        }

        #endregion // IApplyableGraphicsSettings Implementation

        #region Event Handlers

        public void OnLeftArrowClicked()
        {
            if(Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }
            // The neighbour comes from the last RefreshContents; the next Update recomputes the
            // neighbours around the new selection.
            if (_prevResolution.HasValue)
                _selectedResolution = _prevResolution.Value;
        }

        public void OnRightArrowClicked()
        {
            if(Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }
            if (_nextResolution.HasValue)
                _selectedResolution = _nextResolution.Value;
        }

        #endregion

        Resolution _expectedResolution;
        Resolution _selectedResolution;
        Resolution? _prevResolution;
        Resolution? _nextResolution;
        TMP_Text _text;
        Button _leftButton;
        Button _rightButton;
    }
}
