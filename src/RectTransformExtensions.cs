using UnityEngine;

/// <summary>
/// Size helpers for RectTransforms: sizes are the rect's own (before scale), and setting one
/// keeps the anchors.
/// </summary>
public static class RectTransformExtensions
{
	public static float GetWidth(this RectTransform self)
	{
		return self.rect.width;
	}

	public static float GetHeight(this RectTransform self)
	{
		return self.rect.height;
	}

	public static Vector2 GetSize(this RectTransform self)
	{
		return self.rect.size;
	}

	public static void SetWidth(this RectTransform self, float width)
	{
		self.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	public static void SetHeight(this RectTransform self, float height)
	{
		self.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	public static void SetSize(this RectTransform self, Vector2 size)
	{
		self.SetWidth(size.x);
		self.SetHeight(size.y);
	}

	/// <summary>
	/// The size along the axis that the parent must have for this rect to get the given size,
	/// from its anchors and sizeDelta; the parent's present size when the anchors don't stretch.
	/// </summary>
	public static float SizeOfParentToFitSize(this RectTransform self, float size, RectTransform.Axis axis)
	{
		int i = (int)axis;
		float anchorSpan = self.anchorMax[i] - self.anchorMin[i];
		if (anchorSpan == 0f)
		{
			return ((RectTransform)self.parent).rect.size[i];
		}
		return (size - self.sizeDelta[i]) / anchorSpan;
	}

	/// <summary>
	/// The rect in screen pixels, from its world corners (for a screen-space overlay canvas).
	/// </summary>
	public static Rect GetScreenRect(this RectTransform self)
	{
		var corners = new Vector3[4];
		self.GetWorldCorners(corners);
		return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
	}
}
