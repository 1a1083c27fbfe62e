// Stands in for Unity's GameObject: components, active state, tag/layer, scene membership, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();

		internal readonly List<Component> _components = new List<Component>();
		Transform _transform;
		bool _activeSelf = true;
		internal SceneData _scene;

		// Stand-in only: a prefab template made by scene code; a root clone of it is made active.
		public bool isPrefab { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			s_all.Add(this);
			_scene = SceneRegistry.sceneForNewObjects;
			Type transformType = typeof(Transform);
			if (components != null)
				foreach (var type in components)
					if (typeof(Transform).IsAssignableFrom(type) && transformType.IsAssignableFrom(type)) transformType = type;
			_transform = (Transform)Activator.CreateInstance(transformType, true);
			_transform._gameObject = this;
			_components.Add(_transform);
			if (components != null)
				foreach (var type in components)
					if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
		}

		public Transform transform { get { return _transform; } }

		/// <summary>
		/// Tag and layer are plain values in this stub: any string or int is accepted, and
		/// CompareTag is a string comparison. Unity reports an error for a tag not defined in the
		/// project or a layer outside 0 to 31.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool CompareTag(string t) { return tag == t; }

		// ---- active state ----

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (_destroyed) return false;
				for (Transform t = _transform; !ReferenceEquals(t, null); t = t._parent)
					if (!t._gameObject._activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			// On a destroyed object the call is ignored here; Unity throws a
			// MissingReferenceException instead.
			if (_activeSelf == value || _destroyed) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now) Messages.ActivationChanged(this, now);
		}

		internal void SetActiveSilently(bool value) { _activeSelf = value; }

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);

			var component = (Component)Activator.CreateInstance(componentType, true);
			component._gameObject = this;
			if (component is Transform newTransform)
			{
				if (componentType.IsInstanceOfType(_transform)) return _transform;
				Transform old = _transform;
				newTransform.TakeHierarchyFrom(old);
				_components[_components.IndexOf(old)] = newTransform;
				_transform = newTransform;
				old._destroyed = true;
				return newTransform;
			}
			_components.Add(component);
			if (activeInHierarchy) Messages.ComponentAdded(component);
			return component;
		}

		internal Component AddComponentSilently(Type componentType)
		{
			var component = (Component)Activator.CreateInstance(componentType, true);
			component._gameObject = this;
			_components.Add(component);
			return component;
		}

		internal Transform ReplaceTransformSilently(Type transformType)
		{
			if (_transform.GetType() == transformType) return _transform;
			var t = (Transform)Activator.CreateInstance(transformType, true);
			t._gameObject = this;
			Transform old = _transform;
			t.TakeHierarchyFrom(old);
			_components[_components.IndexOf(old)] = t;
			_transform = t;
			old._destroyed = true;
			return t;
		}

		internal void RemoveComponent(Component c)
		{
			if (c is Behaviour b) Messages.ComponentDestroyed(b);
			c._destroyed = true;
			_components.Remove(c);
		}

		public T GetComponent<T>()
		{
			foreach (var c in _components)
				if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return _components.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (var go in Subtree(includeInactive))
			{
				var c = go.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Subtree(includeInactive).SelectMany(go => go._components.OfType<T>()).ToArray();
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = _transform; !ReferenceEquals(t, null); t = t._parent)
			{
				if (!includeInactive && !t._gameObject.activeInHierarchy) continue;
				var c = t._gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		// Self then children, depth first; inactive objects (and so their children) skipped unless asked.
		internal IEnumerable<GameObject> Subtree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var child in _transform._children.ToArray())
				foreach (var go in child._gameObject.Subtree(includeInactive))
					yield return go;
		}

		// ---- scenes ----

		internal void MoveToScene(SceneData s)
		{
			_scene = s;
			foreach (var child in _transform._children) child._gameObject.MoveToScene(s);
		}

		internal int RootIndex()
		{
			int i = 0;
			foreach (var go in s_all)
			{
				if (ReferenceEquals(go, this)) return i;
				if (go._scene == _scene && ReferenceEquals(go._transform._parent, null)) i++;
			}
			return -1;
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (var go in s_all.ToArray())
			{
				if (go._destroyed || go.name != parts[0] || !go.activeInHierarchy) continue;
				if (fromRoot && !ReferenceEquals(go._transform._parent, null)) continue;
				if (parts.Length == 1) return go;
				Transform t = go._transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		// ---- destruction ----

		internal override void DestroyNow()
		{
			if (_destroyed) return;
			if (activeInHierarchy) Messages.ActivationChanged(this, false);
			DestroySubtree();
			if (!ReferenceEquals(_transform._parent, null))
			{
				Transform parent = _transform._parent;
				parent._children.Remove(_transform);
				_transform._parent = null;
				if (!parent._destroyed) Messages.SendHierarchyChanged(parent.gameObject, "OnTransformChildrenChanged");
			}
		}

		void DestroySubtree()
		{
			foreach (var c in _components.ToArray())
				if (c is Behaviour b) Messages.ComponentDestroyed(b);
			foreach (var c in _components) c._destroyed = true;
			_destroyed = true;
			s_all.Remove(this);
			foreach (var child in _transform._children.ToArray()) child._gameObject.DestroySubtree();
		}
	}
}
