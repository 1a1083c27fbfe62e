/*
 * Edits a pending QualitySettings.vSyncCount and hands it to the apply flow through
 * IApplyableGraphicsSettings. Each arrow click moves the value by one through Maths.Wrap with
 * bounds 0 and 3. The value starts from the live count in Awake and the label is redrawn every
 * frame. It counts as a change while it differs from the live count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameViews.Settings;
using Utils;

namespace GameViews.Settings.Impl {
    public class VSyncSettingSelect : MonoBehaviour, IApplyableGraphicsSettings
	{
		public bool hasChanges {
            get {
                return _vSyncModeSetting != QualitySettings.vSyncCount;
            }
		}
		public void ApplyChangesTo (ref GraphicsSettingsData settings)
		{
            // Plays a commit sound of its own when it changes the data, besides the one
            // ApplyGraphicsChanges plays before calling the editors.
            if (settings.vSyncMode != _vSyncModeSetting)
            {
                if(Game.Static.gameAudio != null)
                {
                    Game.Static.gameAudio.sfxController.PlayUICommitSFX();
                }
                settings.vSyncMode = _vSyncModeSetting;
			}
		}
		
		public void DiscardPendingChanges ()
		{
			_vSyncModeSetting = QualitySettings.vSyncCount;
		}

		public void OnClickLeftArrow()
		{
            OffsetSetting(-1);
            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }
        }
		
		public void OnClickRightArrow()
		{
            OffsetSetting(1);
            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }
        }

        private void Awake()
        {
            _text = gameObject.FindChildWithName("Text").GetComponent<TMP_Text>();
			_vSyncModeSetting = QualitySettings.vSyncCount;
            UpdateText();
		}

		void Update()
		{
			UpdateText();
		}

		void UpdateText()
		{
			string text = "VSYNC ";
			// Only 0, 1 and 2 have labels; any other value leaves the text as "VSYNC ".
			switch(_vSyncModeSetting)
			{
			case 0:
				text += "OFF";
				break;
			case 1:
                text += "EVERY VBLANK";
				break;
			case 2:
                text += "EVERY OTHER VBLANK";
                break;
            }
            _text.text = text;
        }

        void OffsetSetting(int offset)
        {
            _vSyncModeSetting = Maths.Wrap(_vSyncModeSetting + offset, 0, 3);
        }
        
        TMP_Text _text;
        /// <summary>
        /// Pending value; QualitySettings changes only when ApplyGraphicsChanges applies it.
        /// </summary>
        int _vSyncModeSetting;
    }
}
