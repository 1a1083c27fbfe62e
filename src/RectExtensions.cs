using UnityEngine;
using Utils;

public static class RectExtensions
{
    // Convert a normalized point within a rect to a 2D coordinate
    public static Vector2 NormalizedToPoint(this Rect rect, Vector2 normalised, bool clamped = true)
    {
        if (clamped)
        {
            // The method clamps to [0, 1] once, then re-enters with clamping off.
            return NormalizedToPoint(rect, new Vector2(Mathf.Clamp01(normalised.x), Mathf.Clamp01(normalised.y)), false);
        }

        Vector2 startPos = rect.min;
        Vector2 size = rect.max - startPos;

        // For a rect at (10, 20) with size (100, 50), (0.5, 1) maps to (60, 70).
        return startPos + Vector2.Scale(normalised, size);
    }

    // Convert a 2D coordinate to a normalized point within a rect
    public static Vector2 PointToNormalized(this Rect rect, Vector2 point, bool clamped = true)
    {
        if (clamped)
        {
            // Clamping is applied after conversion, so points outside the rect land on its edges.
            Vector2 normalized = PointToNormalized(rect, point, false);
            return new Vector2(Mathf.Clamp01(normalized.x), Mathf.Clamp01(normalized.y));
        }

        Vector2 startPos = rect.min;
        Vector2 endPos = rect.max;

        float nx = Maths.ConvertBetweenRanges(point.x, startPos.x, endPos.x, 0f, 1f);
        float ny = Maths.ConvertBetweenRanges(point.y, startPos.y, endPos.y, 0f, 1f);

        return new Vector2(nx, ny);
    }
}
