// Stands in for Unity's Transform: the hierarchy (parent, children, sibling order) and local/world
// position, rotation and scale. RectTransform (UI) derives from it; a GameObject's Transform is
// replaced by a RectTransform when one is added (see GameObject.AddComponent and CopyFromReplaced).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		public bool hasChanged { get; set; } = true;

		// ---- local values ----

		public virtual Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; hasChanged = true; }
		}

		public virtual Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; hasChanged = true; }
		}

		public virtual Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; hasChanged = true; }
		}

		// ---- world values ----

		public virtual Vector3 position
		{
			get { return HasParent ? _parent.TransformPoint(localPosition) : localPosition; }
			set { localPosition = HasParent ? _parent.InverseTransformPoint(value) : value; }
		}

		public virtual Quaternion rotation
		{
			get { return HasParent ? _parent.rotation * localRotation : localRotation; }
			set { localRotation = HasParent ? Quaternion.Inverse(_parent.rotation) * value : value; }
		}

		public Vector3 lossyScale
		{
			// This multiplies the scales component by component and ignores parent rotation, while
			// Unity derives lossyScale from the world matrix. For example, with a parent scaled
			// (2, 1, 1) and a child turned 90° about z, this gives (2, 1, 1), whereas Unity gives
			// about (1, 2, 1).
			get { return HasParent ? Vector3.Scale(_parent.lossyScale, localScale) : localScale; }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		bool HasParent { get { return !ReferenceEquals(_parent, null); } }

		public virtual Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
			return HasParent ? _parent.TransformPoint(p) : p;
		}

		public virtual Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = HasParent ? _parent.InverseTransformPoint(point) : point;
			return Vector3.Scale(Inverse(localScale), Quaternion.Inverse(localRotation) * (p - localPosition));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 TransformVector(Vector3 vector) { return TransformPoint(vector) - TransformPoint(Vector3.zero); }

		static Vector3 Inverse(Vector3 s)
		{
			return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public virtual void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent)) return;
			if (!ReferenceEquals(p, null) && p.IsChildOf(this))
			{
				Debug.LogError("Cannot set the parent of the GameObject '" + name + "' to itself or a child of it.");
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			Transform oldParent = _parent;

			if (HasParent) _parent._children.Remove(this);
			_parent = p;
			if (HasParent)
			{
				p._children.Add(this);
				gameObject.MoveToScene(p.gameObject._scene);
			}

			if (worldPositionStays)
			{
				rotation = worldRot;
				position = worldPos;
				Vector3 parentScale = HasParent ? _parent.lossyScale : Vector3.one;
				localScale = Vector3.Scale(worldScale, Inverse(parentScale));
			}
			hasChanged = true;
			OnParentChanged();

			if (!ReferenceEquals(oldParent, null)) Messages.SendHierarchyChanged(oldParent.gameObject, "OnTransformChildrenChanged");
			Messages.SendHierarchyChanged(gameObject, "OnTransformParentChanged");
			if (HasParent) Messages.SendHierarchyChanged(_parent.gameObject, "OnTransformChildrenChanged");

			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive) Messages.ActivationChanged(gameObject, nowActive);
		}

		// Hook for RectTransform: called after the parent changed.
		protected internal virtual void OnParentChanged() { }

		// Hook for RectTransform: called on a new Transform that replaces `old` on its GameObject.
		protected internal virtual void CopyFromReplaced(Transform old)
		{
			_localPosition = old._localPosition;
			_localRotation = old._localRotation;
			_localScale = old._localScale;
		}

		internal void TakeHierarchyFrom(Transform old)
		{
			_parent = old._parent;
			if (HasParent)
			{
				int i = _parent._children.IndexOf(old);
				_parent._children[i] = this;
			}
			foreach (var child in old._children)
			{
				child._parent = this;
				_children.Add(child);
			}
			old._children.Clear();
			old._parent = null;
			CopyFromReplaced(old);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (!ReferenceEquals(t._parent, null)) t = t._parent;
				return t;
			}
		}

		public int childCount { get { return _children.Count; } }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
			return _children[index];
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; !ReferenceEquals(t, null); t = t._parent)
				if (ReferenceEquals(t, p)) return true;
			return false;
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (var child in t._children)
					if (child.name == part) { next = child; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public int GetSiblingIndex()
		{
			return HasParent ? _parent._children.IndexOf(this) : gameObject.RootIndex();
		}

		public void SetSiblingIndex(int index)
		{
			// A root Transform returns here without moving, so SetAsLastSibling does nothing on it
			// either, whereas in Unity both reorder root objects within their scene.
			if (!HasParent) return;
			var list = _parent._children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < _children.Count; i++) yield return _children[i];
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}
}
