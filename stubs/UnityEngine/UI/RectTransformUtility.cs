// Stand-in for Unity's RectTransformUtility: screen point <-> rect conversions. For a rect in a
// screen-space-overlay canvas world units are screen pixels and the camera argument is not needed;
// in a camera canvas the canvas's camera is used; in a world-space canvas the given camera (or the
// canvas's, or Camera.main).
// Stand-in-only: GetScreenRect(RectTransform), the rect's bounds on the screen in pixels (the start
// uses it to click the centre of a UI object).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// The camera that shows this rect, or null when world units are screen pixels.
		internal static Camera CameraFor(RectTransform rect, Camera given = null)
		{
			Canvas canvas = rect != null ? rect.GetComponentInParent<Canvas>() : null;
			if (canvas == null) return null;
			Canvas root = canvas.rootCanvas;
			switch (root.renderMode)
			{
				case RenderMode.ScreenSpaceOverlay: return null;
				case RenderMode.ScreenSpaceCamera: return root.worldCamera;
				default:
					if (given != null) return given;
					return root.worldCamera != null ? root.worldCamera : Camera.main;
			}
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			cam = CameraFor(rect, cam);
			Vector3 origin, direction;
			if (cam == null)
			{
				origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
				direction = Vector3.forward;
			}
			else
			{
				Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
				origin = ray.origin;
				direction = ray.direction;
			}
			Vector3 normal = rect.rotation * Vector3.back;
			float denom = Vector3.Dot(direction, normal);
			if (Mathf.Abs(denom) < 1e-6f) return false;
			float distance = Vector3.Dot(rect.position - origin, normal) / denom;
			if (cam != null && distance < 0f) return false;
			worldPoint = origin + direction * distance;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
			return rect.rect.Contains(local);
		}

		// Stand-in-only: the screen-pixel bounds of the rect's four world corners.
		public static Rect GetScreenRect(RectTransform rect)
		{
			Camera cam = CameraFor(rect);
			var corners = new Vector3[4];
			rect.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 corner in corners)
			{
				Vector2 p = WorldToScreenPoint(cam, corner);
				min = Vector2.Min(min, p);
				max = Vector2.Max(max, p);
			}
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
	}
}
