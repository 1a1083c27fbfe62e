/*
 * A settings panel that counts as shown only when active with full canvas alpha. Showing or hiding
 * changes both and discards pending changes on the apply button's graphics component.
 */
using UnityEngine;

namespace GameViews.Settings.Impl
{
	public class SettingsSubview : MonoBehaviour
	{
	    private CanvasGroup _canvasGroup;
		private ApplyGraphicsChanges _applyGraphicsChanges;
		
		public bool isShown
		{
			get
			{
				return gameObject.activeSelf && canvasGroup.alpha == 1.0f;
			}
		}
		
		public void Show()
		{
			if(isShown)
			{
				return;
			}
			
			canvasGroup.alpha = 1.0f;
			gameObject.SetActive(true);
			_applyGraphicsChanges.DiscardPendingChanges();
		}
		
		public void Hide()
		{
			if(!isShown)
			{
				return;
			}
			
			gameObject.SetActive(false);
			canvasGroup.alpha = 0.0f;
			_applyGraphicsChanges.DiscardPendingChanges();
		}
		
		public void OnCloseClicked()
		{
			if(Game.Static.gameAudio != null)
			{
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			Hide();
		}
		
		private void Awake()
		{
			var applyButton = gameObject.FindChildWithName("ScrollContents").FindChildWithName("Contents").FindChildWithName("ApplyButton");
			_applyGraphicsChanges = applyButton.GetComponent<ApplyGraphicsChanges>();
			
			// Deactivates itself at startup unless already active at full alpha.
			if(!isShown)
			{
				gameObject.SetActive(false);
			}
		}
		
	    /// <summary>
	    /// Cached on first use, which can happen as early as Awake through isShown.
	    /// </summary>
	    private CanvasGroup canvasGroup
		{
			get
			{
				if(_canvasGroup == null)
				{
					_canvasGroup = GetComponent<CanvasGroup>();
				}
				
				return _canvasGroup;
			}
		}
	}
}
