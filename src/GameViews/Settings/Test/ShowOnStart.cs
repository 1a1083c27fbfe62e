/*
 * Test helper that shows the settings view and its cog at Start; settingsView must be assigned in
 * the inspector.
 */
using UnityEngine;
using GameViews.Settings;

namespace GameViews.Settings.Test {
    public class ShowOnStart : MonoBehaviour
    {
	    void Start()
		{
			settingsView.showSettingsCog = true;
            settingsView.isShown = true;
	    }

        public SettingsView settingsView;
    }
}
