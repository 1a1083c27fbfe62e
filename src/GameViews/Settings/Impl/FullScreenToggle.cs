/*
 * Edits a pending full-screen flag through a child Toggle and hands it to the apply flow through
 * IApplyableGraphicsSettings. The toggle starts at the live Utils.Screen.fullScreen value and is
 * reset to it whenever the live value changes, so an unapplied edit lasts until the screen mode
 * itself changes. Other editors read the pending flag through toggleSetting.
 */
using UnityEngine;
using UnityEngine.UI;
using GameViews.Settings;
using Utils;
using GameObject = UnityEngine.GameObject;

namespace GameViews.Settings.Impl {
	public class FullScreenToggle : MonoBehaviour, IApplyableGraphicsSettings
	{		
		bool _expectedFullscreen;
		
        #region System messages
        void Awake()
        {
            SetupToggleFromActualSetting();
        }

        void Update()
        {
            // Compares against the value last copied, not against the toggle, so an unapplied
            // click is kept while an outside change to the screen mode overrides it.
            if (Utils.Screen.fullScreen != _expectedFullscreen)
            {
                SetupToggleFromActualSetting();
            }
        }

        void SetupToggleFromActualSetting()
        {
            bool isFullScreen = Utils.Screen.fullScreen;
            toggle.isOn = Utils.Screen.fullScreen;
            _expectedFullscreen = isFullScreen;
        }
#endregion



		#region Public API
        
#endregion



#region Event Handlers

        public void OnFullScreenToggleClicked()
        {
        }
        
#endregion



#region IApplyableGraphicsSettings Implementation       
		public bool hasChanges
		{
			get
			{
				// True while the toggle shows a different mode from the live one.
				return toggle.isOn != Utils.Screen.fullScreen;
			}
		}

		public void ApplyChangesTo (ref GraphicsSettingsData settings)
		{
			bool fullScreen = toggle.isOn;
			if(settings.fullScreen != fullScreen)
			{
				settings.fullScreen = fullScreen;
			}
		}

		public void DiscardPendingChanges ()
		{
			toggle.isOn = Utils.Screen.fullScreen;;
		}
		#endregion




#region Private members

		/// <summary>
		/// Read by ScreenResolutionSelect to choose the resolution list for the pending mode rather
		/// than the live one.
		/// </summary>
		public bool toggleSetting {
			get {
				return toggle.isOn;
			}
		}

		Toggle _toggle;

		/// <summary>
		/// Found lazily on first use from a child named "Toggle", so callers that run before this
		/// Awake still get it.
		/// </summary>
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
#endregion
	}
}
