// Stand-in for Unity's EventSystem with its standalone input module and raycasters in one: each
// frame it reads Input (pointer position, main mouse button, scroll, Return) and sends pointer
// events to the topmost object under the pointer: a UI object (raycast-target Graphic or Selectable
// whose screen rect holds the pointer, not blocked by a CanvasGroup) in front, else the 3D object
// whose collider Camera.main's ray hits. Handlers are found up the parent chain.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { return s_systems.Count > 0 ? s_systems[0] : null; }
			set
			{
				int i = s_systems.IndexOf(value);
				if (i >= 0) { s_systems.RemoveAt(i); s_systems.Insert(0, value); }
			}
		}

		public int pixelDragThreshold = 10;

		GameObject _currentSelected;
		bool _selectionGuard;
		PointerEventData _pointer;
		bool _pointerOverUI;
		bool _raycastDone;

		public GameObject currentSelectedGameObject { get { return _currentSelected; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			s_systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_systems.Remove(this);
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A call made from inside a select or deselect handler is dropped silently here, where
			// Unity's EventSystem logs an error.
			if (_selectionGuard) return;
			if (selected == _currentSelected) return;
			_selectionGuard = true;
			ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
			_currentSelected = selected;
			ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
			_selectionGuard = false;
		}

		// True when the last raycast found a UI object under the pointer.
		public bool IsPointerOverGameObject() { return _pointerOverUI; }

		// All objects under the pointer, topmost first: UI objects, then 3D objects hit by Camera.main.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			RaycastUI(eventData.position, raycastResults);
			RaycastPhysics(eventData.position, raycastResults);
		}

		// ---- per frame ----

		protected virtual void Update()
		{
			if (current != this) return;
			Vector2 pos = Input.mousePosition;
			if (_pointer == null)
			{
				_pointer = new PointerEventData(this);
				_pointer.position = pos;
			}
			PointerEventData data = _pointer;
			data.Reset();
			data.delta = pos - data.position;
			data.position = pos;
			data.scrollDelta = Input.mouseScrollDelta;
			// Only the main mouse button is read; Unity's standalone module also tracks the right
			// and middle buttons, each with its own event data.
			data.button = PointerEventData.InputButton.Left;

			bool pressed = Input.GetMouseButtonDown(0);
			bool released = Input.GetMouseButtonUp(0);

			// The raycast runs when the pointer does something (moves, presses, releases, scrolls);
			// a still pointer keeps the last result.
			if (!_raycastDone || pressed || released || data.delta != Vector2.zero || data.scrollDelta != Vector2.zero)
			{
				// Unity raycasts every frame, but here an object that moves under a still pointer
				// gets no enter or exit until the pointer acts.
				var results = new List<RaycastResult>();
				RaycastAll(data, results);
				RaycastResult hit = results.Count > 0 ? results[0] : default(RaycastResult);
				// Physics hits carry int.MinValue as their sortingOrder, so only a UI hit on top
				// counts; Unity's IsPointerOverGameObject is also true for objects a
				// PhysicsRaycaster hits.
				_pointerOverUI = hit.isValid && hit.sortingOrder != int.MinValue;
				data.pointerCurrentRaycast = hit;
				_raycastDone = true;
			}
			GameObject over = data.pointerCurrentRaycast.gameObject;

			if (pressed) ProcessPress(data, over);
			if (released) ProcessRelease(data, over);

			HandleEnterExit(data, over);

			if (!released && data.pointerDrag != null && Input.GetMouseButton(0)) ProcessDrag(data);

			if (data.scrollDelta.sqrMagnitude > 0f)
				ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.scrollHandler);

			// Unity's module reads the input manager's Submit button and also sends move and
			// cancel; here only Return or keypad Enter sends submit.
			if (_currentSelected != null && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
				ExecuteEvents.Execute(_currentSelected, new BaseEventData(this), ExecuteEvents.submitHandler);
		}

		void ProcessPress(PointerEventData data, GameObject over)
		{
			data.eligibleForClick = true;
			data.delta = Vector2.zero;
			data.dragging = false;
			data.useDragThreshold = true;
			data.pressPosition = data.position;
			data.pointerPressRaycast = data.pointerCurrentRaycast;

			// Pressing somewhere else than the selected object deselects it.
			GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(over);
			if (selectHandler != _currentSelected) SetSelectedGameObject(null, data);

			GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
			if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);

			float time = Time.unscaledTime;
			if (newPressed != null && newPressed == data.pointerPress && time - data.clickTime < 0.3f) data.clickCount++;
			else data.clickCount = 1;
			data.clickTime = time;

			data.pointerPress = newPressed;
			data.rawPointerPress = over;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
			if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
		}

		void ProcessRelease(PointerEventData data, GameObject over)
		{
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

			GameObject upHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (data.pointerPress != null && data.pointerPress == upHandler && data.eligibleForClick)
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);

			if (data.pointerDrag != null && data.dragging)
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);

			data.eligibleForClick = false;
			data.pointerPress = null;
			data.rawPointerPress = null;
			data.dragging = false;
			data.pointerDrag = null;
		}

		void ProcessDrag(PointerEventData data)
		{
			bool moving = data.delta.sqrMagnitude > 0f;
			if (moving && !data.dragging)
			{
				float threshold = pixelDragThreshold;
				if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
				{
					ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
					data.dragging = true;
				}
			}
			if (data.dragging && moving)
			{
				// Once dragging, the press no longer counts as a click.
				if (data.pointerPress != data.pointerDrag)
				{
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
					data.eligibleForClick = false;
					data.pointerPress = null;
					data.rawPointerPress = null;
				}
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
			}
		}

		// Exit is sent to the old objects up to the common parent, enter to the new ones below it.
		void HandleEnterExit(PointerEventData data, GameObject newEnter)
		{
			if (newEnter == null || data.pointerEnter == null)
			{
				for (int i = data.hovered.Count - 1; i >= 0; i--)
					ExecuteEvents.Execute(data.hovered[i], data, ExecuteEvents.pointerExitHandler);
				data.hovered.Clear();
				if (newEnter == null) { data.pointerEnter = null; return; }
			}
			if (data.pointerEnter == newEnter) return;

			GameObject common = null;
			if (data.pointerEnter != null)
			{
				for (Transform t = newEnter.transform; t != null && common == null; t = t.parent)
					if (data.pointerEnter.transform.IsChildOf(t)) common = t.gameObject;
				for (Transform t = data.pointerEnter.transform; t != null; t = t.parent)
				{
					if (common != null && t.gameObject == common) break;
					ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
					data.hovered.Remove(t.gameObject);
				}
			}
			data.pointerEnter = newEnter;
			for (Transform t = newEnter.transform; t != null; t = t.parent)
			{
				if (common != null && t.gameObject == common) break;
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
				data.hovered.Add(t.gameObject);
			}
		}

		// ---- raycasts ----

		struct UIHit
		{
			public GameObject gameObject;
			public int overlay;
			public int sortingOrder;
			public List<int> order;
		}

		static void RaycastUI(Vector2 screenPosition, List<RaycastResult> results)
		{
			var hits = new List<UIHit>();
			var seen = new HashSet<GameObject>();
			// Every enabled canvas is searched without Unity's need for a GraphicRaycaster, and a
			// hit is the rect test alone, with no alpha or mask filtering.
			foreach (Object o in Object.FindObjectsOfType(typeof(Graphic)))
			{
				Graphic g = (Graphic)o;
				if (g.raycastTarget && g.isActiveAndEnabled) TryHit(g.gameObject, screenPosition, hits, seen);
			}
			// Selectables are hit even with no raycast-target Graphic; Unity's GraphicRaycaster
			// finds Graphics only.
			foreach (Object o in Object.FindObjectsOfType(typeof(Selectable)))
			{
				Selectable s = (Selectable)o;
				if (s.isActiveAndEnabled) TryHit(s.gameObject, screenPosition, hits, seen);
			}
			hits.Sort(CompareTopmostFirst);
			foreach (UIHit h in hits)
			{
				results.Add(new RaycastResult
				{
					gameObject = h.gameObject,
					sortingOrder = h.sortingOrder,
					depth = h.order.Count,
					screenPosition = screenPosition,
					worldPosition = h.gameObject.transform.position
				});
			}
		}

		static void TryHit(GameObject go, Vector2 screenPosition, List<UIHit> hits, HashSet<GameObject> seen)
		{
			if (seen.Contains(go)) return;
			RectTransform rt = go.transform as RectTransform;
			if (rt == null) return;
			Canvas canvas = go.GetComponentInParent<Canvas>();
			if (canvas == null || !canvas.isActiveAndEnabled) return;
			if (!RaycastsAllowed(go.transform)) return;
			Camera cam = RectTransformUtility.CameraFor(rt);
			if (!RectTransformUtility.RectangleContainsScreenPoint(rt, screenPosition, cam)) return;
			seen.Add(go);

			int sortingOrder = canvas.rootCanvas.sortingOrder;
			for (Canvas c = canvas; c != null; c = c.transform.parent != null ? c.transform.parent.GetComponentInParent<Canvas>() : null)
				if (c.overrideSorting || c.isRootCanvas) { sortingOrder = c.sortingOrder; break; }
			hits.Add(new UIHit
			{
				gameObject = go,
				overlay = canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? 1 : 0,
				sortingOrder = sortingOrder,
				order = HierarchyOrder(go.transform)
			});
		}

		// CanvasGroups up the chain may block raycasts (until one ignores its parent groups).
		static bool RaycastsAllowed(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled) continue;
					if (!group.blocksRaycasts) return false;
					if (group.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		static List<int> HierarchyOrder(Transform t)
		{
			var order = new List<int>();
			for (; t != null; t = t.parent) order.Insert(0, t.GetSiblingIndex());
			return order;
		}

		// Overlay canvases over the others, then higher sorting order, then later in the hierarchy.
		static int CompareTopmostFirst(UIHit a, UIHit b)
		{
			if (a.overlay != b.overlay) return b.overlay.CompareTo(a.overlay);
			if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
			int n = Mathf.Min(a.order.Count, b.order.Count);
			for (int i = 0; i < n; i++)
				if (a.order[i] != b.order[i]) return b.order[i].CompareTo(a.order[i]);
			return b.order.Count.CompareTo(a.order.Count);
		}

		static void RaycastPhysics(Vector2 screenPosition, List<RaycastResult> results)
		{
			// Unity needs a PhysicsRaycaster on a camera and keeps every hit along the ray; this
			// stub always uses Camera.main and keeps only the nearest collider.
			Camera cam = Camera.main;
			if (cam == null) return;
			Ray ray = cam.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
			RaycastHit hit;
			if (!Physics.Raycast(ray, out hit, Mathf.Infinity)) return;
			results.Add(new RaycastResult
			{
				gameObject = hit.collider.gameObject,
				distance = hit.distance,
				sortingOrder = int.MinValue,
				worldPosition = hit.point,
				screenPosition = screenPosition
			});
		}
	}
}
