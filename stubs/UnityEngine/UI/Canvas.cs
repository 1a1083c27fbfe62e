// Stand-in for Unity's Canvas, CanvasGroup, CanvasScaler and CanvasRenderer: they keep their values;
// a root canvas sizes and places its RectTransform (see RectTransform), and the EventSystem reads
// sortingOrder and the CanvasGroups for its raycasts. Nothing is drawn.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }

		float _scaleFactor = 1f;
		public float scaleFactor
		{
			get { return _scaleFactor; }
			set { _scaleFactor = value; RectTransform rt = transform as RectTransform; if (rt != null) rt.NotifyIfResized(); }
		}

		// A canvas with no enabled Canvas above it.
		public bool isRootCanvas
		{
			get
			{
				for (Transform t = transform != null ? transform.parent : null; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null && c.enabled) return false;
				}
				return true;
			}
		}

		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (Transform t = transform != null ? transform.parent : null; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null && c.enabled) root = c;
				}
				return root;
			}
		}

		// The canvas area in screen pixels.
		public Rect pixelRect
		{
			get
			{
				Canvas root = rootCanvas;
				if (root.renderMode == RenderMode.ScreenSpaceCamera && root.worldCamera != null)
					return root.worldCamera.pixelRect;
				if (root.renderMode != RenderMode.WorldSpace)
					return new Rect(0f, 0f, Screen.width, Screen.height);
				return RectTransformUtility.GetScreenRect(root.transform as RectTransform);
			}
		}

		// End of frame: a root canvas notices a new screen size; the pending layout rebuilds run.
		void LateUpdate()
		{
			RectTransform rt = transform as RectTransform;
			if (rt != null && isRootCanvas) rt.NotifyIfResized();
			UnityEngine.UI.LayoutRebuilder.RebuildPending();
		}

		// Runs the pending layout rebuilds now.
		public static void ForceUpdateCanvases()
		{
			UnityEngine.UI.LayoutRebuilder.RebuildPending();
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		Color _color = Color.white;

		public Color GetColor() { return _color; }
		public void SetColor(Color color) { _color = color; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}
}
