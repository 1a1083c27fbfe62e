// Stand-in for Unity's RectTransform: a Transform whose local position follows its anchors,
// anchoredPosition and pivot inside the parent's rect. A root screen-space canvas is driven as Unity
// drives it: an overlay canvas covers the screen with world units = screen pixels; a camera canvas
// sits planeDistance in front of its camera, scaled so that it fills the view.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

		Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 _anchoredPosition = Vector2.zero;
		Vector2 _sizeDelta = new Vector2(100f, 100f);
		Vector2 _pivot = new Vector2(0.5f, 0.5f);
		float _z;
		Vector2 _lastSize = new Vector2(float.NaN, float.NaN);

		// ---- anchors, size, pivot ----

		public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; Changed(); } }
		public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; Changed(); } }
		public Vector2 anchoredPosition { get { return _anchoredPosition; } set { _anchoredPosition = value; hasChanged = true; } }
		public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; Changed(); } }

		// Changing the pivot keeps the rect where it is (Unity moves anchoredPosition to match).
		public Vector2 pivot
		{
			get { return _pivot; }
			set
			{
				Vector2 size = rect.size;
				Vector2 delta = value - _pivot;
				_anchoredPosition += Vector2.Scale(delta, size);
				_pivot = value;
				Changed();
			}
		}

		public Vector2 offsetMin
		{
			get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				_sizeDelta -= offset;
				_anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
				Changed();
			}
		}

		public Vector2 offsetMax
		{
			get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				_sizeDelta += offset;
				_anchoredPosition += Vector2.Scale(offset, _pivot);
				Changed();
			}
		}

		// The rect in local space (relative to the pivot).
		public Rect rect
		{
			get
			{
				Vector2 size = LocalSize();
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		Vector2 LocalSize()
		{
			Canvas canvas = DrivingCanvas();
			if (canvas != null)
			{
				// Unity sizes a screen-space camera canvas to its camera's pixel rect; this stub
				// always uses the whole screen, here and in DrivenPosition and DrivenScale.
				float sf = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
				return new Vector2(Screen.width / sf, Screen.height / sf);
			}
			RectTransform p = _parent as RectTransform;
			Vector2 parentSize = p != null ? p.rect.size : Vector2.zero;
			return Vector2.Scale(parentSize, _anchorMax - _anchorMin) + _sizeDelta;
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			RectTransform p = _parent as RectTransform;
			float parentSize = p != null ? p.rect.size[i] : 0f;
			Vector2 sd = _sizeDelta;
			sd[i] = size - parentSize * (_anchorMax[i] - _anchorMin[i]);
			sizeDelta = sd;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float anchorValue = end ? 1f : 0f;
			Vector2 min = _anchorMin; min[axis] = anchorValue; _anchorMin = min;
			Vector2 max = _anchorMax; max[axis] = anchorValue; _anchorMax = max;
			Vector2 sd = _sizeDelta; sd[axis] = size; _sizeDelta = sd;
			Vector2 pos = _anchoredPosition;
			pos[axis] = end ? -inset - size * (1f - _pivot[axis]) : inset + size * _pivot[axis];
			_anchoredPosition = pos;
			Changed();
		}

		/// <summary>
		/// Unity logs an error and returns when the array is null or shorter than four; here that
		/// throws.
		/// </summary>
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		// ---- position follows the anchors ----

		// Where the anchors put the pivot, in the parent's local space.
		Vector2 AnchorReference()
		{
			RectTransform p = _parent as RectTransform;
			if (p == null) return Vector2.zero;
			Rect pr = p.rect;
			Vector2 anchor = new Vector2(
				Mathf.LerpUnclamped(_anchorMin.x, _anchorMax.x, _pivot.x),
				Mathf.LerpUnclamped(_anchorMin.y, _anchorMax.y, _pivot.y));
			return pr.min + Vector2.Scale(pr.size, anchor);
		}

		public override Vector3 localPosition
		{
			get
			{
				if (DrivingCanvas() != null) return ParentInverseTransformPoint(DrivenPosition());
				Vector2 p = AnchorReference() + _anchoredPosition;
				return new Vector3(p.x, p.y, _z);
			}
			set
			{
				Vector2 reference = AnchorReference();
				_anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
				_z = value.z;
				hasChanged = true;
			}
		}

		public override Quaternion localRotation
		{
			get
			{
				Canvas canvas = DrivingCanvas();
				if (canvas == null) return base.localRotation;
				Quaternion world = DrivenRotation(canvas);
				return _parent != null ? Quaternion.Inverse(_parent.rotation) * world : world;
			}
			set { base.localRotation = value; }
		}

		public override Vector3 localScale
		{
			get
			{
				Canvas canvas = DrivingCanvas();
				if (canvas == null) return base.localScale;
				float s = DrivenScale(canvas);
				Vector3 ps = _parent != null ? _parent.lossyScale : Vector3.one;
				return new Vector3(ps.x != 0f ? s / ps.x : s, ps.y != 0f ? s / ps.y : s, ps.z != 0f ? s / ps.z : s);
			}
			set { base.localScale = value; }
		}

		Vector3 ParentInverseTransformPoint(Vector3 world)
		{
			return _parent != null ? _parent.InverseTransformPoint(world) : world;
		}

		protected internal override void CopyFromReplaced(Transform old)
		{
			base.CopyFromReplaced(old);
			RectTransform r = old as RectTransform;
			if (r != null)
			{
				_anchorMin = r._anchorMin; _anchorMax = r._anchorMax; _anchoredPosition = r._anchoredPosition;
				_sizeDelta = r._sizeDelta; _pivot = r._pivot; _z = r._z;
			}
			else
			{
				Vector3 lp = base.localPosition;
				_anchoredPosition = new Vector2(lp.x, lp.y);
				_z = lp.z;
			}
		}

		protected internal override void OnParentChanged() { NotifyIfResized(); }

		// ---- root canvas driving ----

		// The Canvas that drives this transform: a root canvas in a screen-space mode.
		Canvas DrivingCanvas()
		{
			Canvas canvas = _gameObject != null ? _gameObject.GetComponent<Canvas>() : null;
			if (canvas == null || !canvas.isRootCanvas) return null;
			if (canvas.renderMode == RenderMode.WorldSpace) return null;
			return canvas;
		}

		internal static Camera CanvasCamera(Canvas canvas)
		{
			if (canvas == null || canvas.renderMode != RenderMode.ScreenSpaceCamera) return null;
			return canvas.worldCamera;
		}

		Vector3 DrivenPosition()
		{
			Canvas canvas = DrivingCanvas();
			Camera cam = CanvasCamera(canvas);
			Vector2 size = new Vector2(Screen.width, Screen.height);
			if (cam == null) return new Vector3(size.x * _pivot.x, size.y * _pivot.y, 0f);
			float s = DrivenScale(canvas) / (canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f);
			Transform ct = cam.transform;
			Vector3 centre = ct.position + ct.forward * canvas.planeDistance;
			return centre + ct.right * ((_pivot.x - 0.5f) * size.x * s) + ct.up * ((_pivot.y - 0.5f) * size.y * s);
		}

		Quaternion DrivenRotation(Canvas canvas)
		{
			Camera cam = CanvasCamera(canvas);
			return cam == null ? Quaternion.identity : cam.transform.rotation;
		}

		// World units per canvas unit.
		float DrivenScale(Canvas canvas)
		{
			float sf = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
			Camera cam = CanvasCamera(canvas);
			if (cam == null) return sf;
			float worldHeight = cam.orthographic
				? 2f * cam.orthographicSize
				: 2f * canvas.planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			return sf * worldHeight / Mathf.Max(1, Screen.height);
		}

		public override Vector3 position
		{
			get { return DrivingCanvas() != null ? DrivenPosition() : base.position; }
			set { base.position = value; }
		}

		public override Quaternion rotation
		{
			get { Canvas c = DrivingCanvas(); return c != null ? DrivenRotation(c) : base.rotation; }
			set { base.rotation = value; }
		}

		public override Vector3 TransformPoint(Vector3 point)
		{
			Canvas canvas = DrivingCanvas();
			if (canvas == null) return base.TransformPoint(point);
			return DrivenPosition() + DrivenRotation(canvas) * (point * DrivenScale(canvas));
		}

		public override Vector3 InverseTransformPoint(Vector3 point)
		{
			Canvas canvas = DrivingCanvas();
			if (canvas == null) return base.InverseTransformPoint(point);
			return Quaternion.Inverse(DrivenRotation(canvas)) * (point - DrivenPosition()) / DrivenScale(canvas);
		}

		// ---- dimension change notices ----

		void Changed()
		{
			hasChanged = true;
			NotifyIfResized();
		}

		// Sends OnRectTransformDimensionsChange to this object and to children whose size changed.
		internal void NotifyIfResized()
		{
			if (_gameObject == null) return;
			Vector2 size = rect.size;
			if (size == _lastSize) return;
			bool first = float.IsNaN(_lastSize.x);
			_lastSize = size;
			if (!first) Messages.Send(_gameObject, "OnRectTransformDimensionsChange");
			for (int i = 0; i < _children.Count; i++)
			{
				RectTransform child = _children[i] as RectTransform;
				if (child != null) child.NotifyIfResized();
			}
		}
	}
}
