using UnityEngine.EventSystems;

namespace Utils
{
	/// <summary>
	/// What the pointer is over.
	/// </summary>
	public static class Input
	{
		/// <summary>
		/// The UI object under the mouse, or null.
		/// </summary>
		public static UnityEngine.GameObject mouseTargetObject
		{
			get { return UI.GetTargetObjectForScreenPos(UnityEngine.Input.mousePosition); }
		}

		public static bool IsMouseOverUI()
		{
			return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
		}

		/// <summary>
		/// Whether the UI object under the mouse is on a screen-space overlay canvas.
		/// </summary>
		public static bool IsMouseOverOverlayUI()
		{
			var target = mouseTargetObject;
			if (target == null)
			{
				return false;
			}
			var canvas = target.GetComponentInParent<UnityEngine.Canvas>();
			return canvas != null && canvas.rootCanvas.renderMode == UnityEngine.RenderMode.ScreenSpaceOverlay;
		}

		public static bool IsScreenPosOnScreen(UnityEngine.Vector2 screenPos)
		{
			return screenPos.x >= 0 && screenPos.y >= 0 && screenPos.x < UnityEngine.Screen.width && screenPos.y < UnityEngine.Screen.height;
		}
	}
}
