using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Utils
{
	/// <summary>
	/// UI lookups through the current event system.
	/// </summary>
	public static class UI
	{
		/// <summary>
		/// The topmost UI object that the event system's raycasters hit at the screen position, or
		/// null.
		/// </summary>
		public static UnityEngine.GameObject GetTargetObjectForScreenPos(UnityEngine.Vector2 screenPos)
		{
			var eventSystem = EventSystem.current;
			if (eventSystem == null)
			{
				return null;
			}
			var pointerEventData = new PointerEventData(eventSystem);
			pointerEventData.position = screenPos;
			var results = new List<RaycastResult>();
			eventSystem.RaycastAll(pointerEventData, results);
			return results.Count > 0 ? results[0].gameObject : null;
		}
	}
}
