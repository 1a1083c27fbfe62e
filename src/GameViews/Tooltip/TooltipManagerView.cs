using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameViews.Tooltip {
	/// <summary>
	/// Shows one tooltip at a time for the UI object under the mouse, after it has been hovered for
	/// tooltipShowHoverTime seconds. The times are unscaled, so hover still works while game time
	/// is paused.
	/// </summary>
	public class TooltipManagerView : MonoBehaviour, ITooltipManagerView {

		public float tooltipShowHoverTime = 0.2f;

		// tooltip prefab 
		public TooltipView tooltipPrefab;

		// privates 

		// will just put all the tooltips under this canvas
		private Canvas canvas;

		// hover management
		private Timer hoverTimer;
		private TooltipInfo hoveredTooltipInfo;
		private TooltipView hoveredTooltipView;
		// used to determine offset from mouse relative to screen size
		public float tooltipMouseOffset = 20f;
	
		private void Awake() {
			canvas = GetComponentInChildren<Canvas>();
			hoverTimer = new Timer();
	
		}

		private void OnEnable() {
			hoverTimer.OnComplete += HandleOnCompleteHoverTimer;
		}

		private void OnDisable() {
			hoverTimer.OnComplete -= HandleOnCompleteHoverTimer;
		}

		private void HandleOnCompleteHoverTimer() {
			if (hoveredTooltipView != null) {
				HideTooltipView();
			}
			// The tooltip is created only when the hover timer completes, never directly when the
			// pointer enters.
			hoveredTooltipView = CreateTooltipView(hoveredTooltipInfo);
		}

		private void Update() {

			// if there's a view but no transform, nuke the view
			if (hoveredTooltipInfo == null || !hoveredTooltipInfo.gameObject.activeInHierarchy){
				if (hoveredTooltipView != null) {
					ExitTooltip();
				}
			}

			// mouse update
			TooltipInfo newTooltipInfo = GetHoveredTooltip();

			// We want to be able to change tooltip information with 
			// the same hovered TooltipInfo, eg. turning on a variable,
			// which also changes the tooltip content
			if (newTooltipInfo != null && newTooltipInfo.isValid) {
				// A change in content on the same object also restarts the hover, so the tooltip
				// reappears with the new text.
				if (newTooltipInfo != hoveredTooltipInfo || newTooltipInfo.content != hoveredTooltipInfo.content) {
					
					if (hoveredTooltipInfo != null) {
						ExitTooltip();
					}

					EnterTooltip(newTooltipInfo);

				} else {
					// The timer is advanced with unscaled time only while the same tooltip stays
					// hovered.
					hoverTimer.Loop(Time.unscaledTime);
				}
			}
			else {
				if (hoveredTooltipInfo != null) {
					ExitTooltip();
				}
			}

			// handle destroying tooltips if another object is clicked
			if (Input.GetMouseButtonDown(0))
			{
				// And you have a tooltip open...
				if (hoveredTooltipView != null)
				{
					// A click hides the open tooltip, but the hovered info is kept. The tooltip
					// does not return until the pointer leaves and re-enters, or the content
					// changes.
					HideTooltipView();
				}
			}

			ClearOldTooltips();

		}

		void ClearOldTooltips()
		{
			// clean up any hidden tooltips in the child list...
			for (int i = canvas.transform.childCount - 1; i >= 0; i--)
			{
				if (!canvas.transform.GetChild(i).gameObject.activeSelf)
				{
					Destroy(canvas.transform.GetChild(i).gameObject);
				}
			}
		}

		private TooltipInfo GetHoveredTooltip() {
			GameObject uiObject = Utils.UI.GetTargetObjectForScreenPos(Input.mousePosition);
			if (uiObject == null) {
				return null;
			}

			// Searches up the parents as well, so a tooltip on a container covers its child
			// graphics.
			return uiObject.GetComponentRecursiveParents<TooltipInfo>();
		}

		private void EnterTooltip(TooltipInfo tooltipInfo) {

			hoveredTooltipInfo = tooltipInfo;
			hoverTimer.Set(tooltipShowHoverTime, 1);
			hoverTimer.Start();
		}

		private void ExitTooltip() {
			hoveredTooltipInfo = null;
			// If a view already exists, it is hidden instead of stopping the timer.
			if (hoveredTooltipView == null) {
				hoverTimer.Stop();
			} else {
				HideTooltipView();
			}
		}

		private void HideTooltipView() {
			hoveredTooltipView.Hide();
			hoveredTooltipView = null;
		}




		// Factory style - create tooltip from a prefab

		public TooltipView CreateTooltipView(TooltipInfo tooltipInfo) {
			// create a new tooltip view...
			var newTooltipView = Instantiate(tooltipPrefab);
			newTooltipView.transform.SetParent(canvas.transform, false);
			// Set the text
			newTooltipView.SetTooltipText(tooltipInfo);

			// set position - math
			Vector2 canvasRectPos = Vector2.zero;
			// The camera is null for an overlay canvas and the canvas camera otherwise. The result
			// is in the canvas's local space.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				canvas.GetComponent<RectTransform>(),
				Input.mousePosition,
				// for overlay should be null, for cameras, use the gameplay camera
				canvas.worldCamera,
				out canvasRectPos
			);

			// relative screen pos for mouse
			Vector2 mouseScreenPosRect = new Vector2(
				Input.mousePosition.x / Screen.width,
				Input.mousePosition.y / Screen.height
			);

			// default pivot position for overlay when in mid screen
			Vector2 pivotPos = new Vector2 (0, 1);

			// position - if near left edge
			// bit too leftish
			if (mouseScreenPosRect.x < 0.2f) {
				pivotPos.x = 0;
			}
			else if (mouseScreenPosRect.x > 0.8f) {
				pivotPos.x = 1;
			}	
			if (mouseScreenPosRect.y < 0.2f)
			{
				pivotPos.y = 0;
			}
			else if (mouseScreenPosRect.y > 0.8f) {
				pivotPos.y = 1;
			}

			// Offsets away from the pivot corner. With pivot (0,1) and an offset of 20, the
			// tooltip moves by (+10, -10) from the mouse.
			newTooltipView.transform.localPosition = (Vector3) (canvasRectPos + ( new Vector2 (0.5f, 0.5f) - pivotPos) * tooltipMouseOffset);
            newTooltipView.rectTransform.pivot = pivotPos;
			// change text align to reflect pivot, based on mouse position
			newTooltipView.GetComponent<HorizontalLayoutGroup>().childAlignment = pivotPos.x == 0 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;

            return newTooltipView;
		}
	}

}
