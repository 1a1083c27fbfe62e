/*
 * Binds a child Toggle to the globe camera's invertCameraZoom flag. The camera controls hold the
 * live value, and Update forces the toggle back to it each frame. A click copies the toggle into
 * the controls and saves it as 1 or 0 under the public PlayerPrefs key that PlayerPrefsReader
 * reads at start. Without a "GlobeCamera" object the value reads as false and writes are dropped.
 */
using UnityEngine;
using UnityEngine.UI;
using GameViews.Settings;
using Utils;
using GameObject = UnityEngine.GameObject;

namespace GameViews.Settings.Impl {
	public class InvertCameraZoomToggle : MonoBehaviour
	{
		/// <summary>
		/// Shared with PlayerPrefsReader; a stored 1 means inverted, and any other value reads as
		/// not inverted.
		/// </summary>
		public const string kInvertCameraScrollZoomPlayerPrefName = "Invert Camera Scroll Zoom";

		#region System messages
		void Awake()
		{
			// Find game camera to control invert directly
			if (GameObject.Find("GlobeCamera") != null)
			{
				globeCameraControls = GameObject.Find("GlobeCamera").GetComponent<Game.GlobeCameraControls>();
			}

			toggle.isOn = invertCameraValue;
		}

		void Update()
		{
            // Because of this step, the click handler must write the camera value in the same
            // frame, before the next Update undoes the toggle.
            if (toggle.isOn != invertCameraValue)
            {
                toggle.isOn = invertCameraValue;
            }
		}
		#endregion

        bool invertCameraValue
        {
            get
            {
                return globeCameraControls != null ? globeCameraControls.invertCameraZoom : false;
            }
            set
            {
                if(globeCameraControls != null)
                {
                    globeCameraControls.invertCameraZoom = value;
                }
            }
        }
        
#region Event handlers

		public void OnInvertCameraZoomToggleClicked()
		{
			invertCameraValue = toggle.isOn;
			PlayerPrefs.SetInt(kInvertCameraScrollZoomPlayerPrefName, toggle.isOn ? 1 : 0);
			PlayerPrefs.Save();
			if(Game.Static.gameAudio != null)
			{
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
        }
#endregion
        
		/// <summary>
		/// Public but hidden from the inspector, so PlayerPrefsReader can apply the stored flag
		/// through its reference to this component.
		/// </summary>
		[HideInInspector]
		public Game.GlobeCameraControls globeCameraControls;

        Toggle _toggle;

		Toggle toggle {
			get {
				if(_toggle == null)
				{
                    _toggle = FindToggle();
                }
				return _toggle;
			}
		}

        Toggle FindToggle()
        {
            GameObject child = gameObject.FindChildWithName("Toggle");
            return child.GetComponent<Toggle>();
        }
    }
}
