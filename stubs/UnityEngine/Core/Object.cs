// Stands in for Unity's UnityEngine.Object: names, instance ids, Unity's null rules, Destroy,
// DontDestroyOnLoad, Instantiate and FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1
	}

	public class Object
	{
		static int s_nextId;
		readonly int _instanceId = --s_nextId;
		string _name = "";
		internal bool _destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value ?? ""; }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return _instanceId; }

		public override int GetHashCode() { return _instanceId; }

		public override bool Equals(object other)
		{
			var o = other as Object;
			// Not a Unity object (checked by reference: a destroyed object still equals itself).
			if (other != null && ReferenceEquals(o, null)) return false;
			return Compare(this, o);
		}

		public override string ToString() { return _destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o._destroyed; }

		static bool Compare(Object a, Object b)
		{
			bool aNull = !IsAlive(a), bNull = !IsAlive(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b) { return Compare(a, b); }
		public static bool operator !=(Object a, Object b) { return !Compare(a, b); }
		public static implicit operator bool(Object o) { return IsAlive(o); }

		// ---- destruction ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			if (t > 0f) EngineLoop.DestroyAfter(obj, t);
			else EngineLoop.DestroyAtEndOfFrame(obj);
		}

		// Destroys the object right away (OnDisable/OnDestroy as Unity sends them).
		internal virtual void DestroyNow() { _destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component c) go = c.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneRegistry.dontDestroyOnLoad);
		}

		// ---- instantiation ----

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

		// ---- finding ----

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		/// <summary>
		/// Only GameObjects and the components on them are searched. Loaded ScriptableObjects,
		/// textures and other non-scene objects, which Unity's FindObjectsOfType also returns, are
		/// never found here.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (var go in GameObject.s_all.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (var c in go._components)
				{
					if (!c._destroyed && type.IsInstanceOfType(c)) result.Add(c);
				}
			}
			return result.ToArray();
		}
	}
}
