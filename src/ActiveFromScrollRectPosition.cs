/*
 * Shows or hides a set of GameObjects and enables or disables a set of components every frame,
 * based on the ScrollRect's size and normalized scroll position. Everything is shown only when the
 * content is wider than the viewport and the position falls in none of the configured hide ranges.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActiveFromScrollRectPosition : MonoBehaviour {
	public ScrollRect scrollRect;

	public GameObject[] gameObjects;
	public MonoBehaviour[] components;

	[MinMax(0,1,-1)]
	public Vector2[] disableXRanges;

	[MinMax(0,1,-1)]
	public Vector2[] disableYRanges;

	public bool useX = true;
	public bool useY = true;

	void LateUpdate () 
	{
		// Only widths are compared, so this gate applies even when only Y ranges are in use.
		var shouldShow = scrollRect.GetComponent<RectTransform>().rect.width < scrollRect.content.rect.width;

		var shouldHideX = false;
		if(useX)
		{
			foreach(var range in disableXRanges)
			{
				// A range starting at 0 also hides on overscroll below 0, and one ending at 1
				// hides beyond 1. For example, range (0, 0.1) hides at x = -0.05, which the
				// inclusive check below would miss.
				if(range.x == 0 && scrollRect.normalizedPosition.x <= 0)
				{
					shouldHideX = true;
				}
				if(range.y == 1 && scrollRect.normalizedPosition.x >= 1)
				{
					shouldHideX = true;
				}

				if(scrollRect.normalizedPosition.x >= range.x && scrollRect.normalizedPosition.x <= range.y)
				{
					shouldHideX = true;
					break;
				}
			}
		}

		var shouldHideY = false;
		if(useY)
		{
			foreach(var range in disableYRanges)
			{

				// Y ranges have no overscroll extension, so only the inclusive [x, y] check
				// applies.
				if(scrollRect.normalizedPosition.y >= range.x && scrollRect.normalizedPosition.y <= range.y)
		        {
		            shouldHideY = true;
		            break;
		        }
		    }
		}

		// The same combined flag drives both lists, so objects and components always switch
		// together.
		foreach(var obj in gameObjects)
		{
			obj.SetActive(shouldShow && !shouldHideX && !shouldHideY);
		}

		foreach(var component in components)
		{
            component.enabled = shouldShow && !shouldHideX && !shouldHideY;
		}
	}
}
