using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scroll rect helpers.
/// </summary>
public static class ScrollRectX
{
	/// <summary>
	/// How far the content can move inside the viewport on each axis (0 when it fits).
	/// </summary>
	public static Vector2 GetScrollableDistance(ScrollRect scrollRect)
	{
		var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
		var contentSize = scrollRect.content.rect.size;
		var viewportSize = viewport.rect.size;
		return new Vector2(Mathf.Max(0f, contentSize.x - viewportSize.x), Mathf.Max(0f, contentSize.y - viewportSize.y));
	}
}
