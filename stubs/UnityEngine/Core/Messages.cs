// Stands in for Unity's message dispatch: finds Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, OnTransformChildrenChanged ... by reflection (cached per type) and sends them in Unity's
// order. Exceptions thrown by a message are logged with Debug.LogException and don't stop the loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();
		// Awoken behaviours in the order they woke: the order of Start, Update and LateUpdate.
		static readonly List<Behaviour> s_live = new List<Behaviour>();
		// While > 0 (a scene builder runs), components are not woken; the load wakes them afterwards.
		internal static int s_suspended;

		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo found;
			if (s_cache.TryGetValue((type, name), out found)) return found;
			for (Type t = type; t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters) continue;
					if (m.GetParameters().Length > 1) continue;
					found = m;
					break;
				}
				if (found != null) break;
			}
			s_cache[(type, name)] = found;
			return found;
		}

		internal static object Call(Component target, string name, object arg = null)
		{
			var m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
				return null;
			}
		}

		static void Wake(Behaviour b)
		{
			if (b._awoken) return;
			b._awoken = true;
			s_live.Add(b);
			Call(b, "Awake");
		}

		static void Enable(Behaviour b)
		{
			if (b._onEnableSent || !b.enabled || b._destroyed || !b._gameObject.activeInHierarchy) return;
			b._onEnableSent = true;
			Call(b, "OnEnable");
		}

		static void Disable(Behaviour b)
		{
			if (!b._onEnableSent) return;
			b._onEnableSent = false;
			Call(b, "OnDisable");
		}

		internal static void ComponentAdded(Component c)
		{
			if (s_suspended > 0 || !(c is Behaviour b)) return;
			Wake(b);
			Enable(b);
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (nowActive)
			{
				if (s_suspended > 0) return;
				foreach (var g in go.Subtree(false))
					foreach (var c in g._components.ToArray())
					{
						if (!(c is Behaviour b) || b._destroyed || !g.activeInHierarchy) continue;
						Wake(b);
						Enable(b);
					}
			}
			else
			{
				foreach (var g in go.Subtree(true))
					foreach (var c in g._components.ToArray())
						if (c is Behaviour b)
						{
							if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
							Disable(b);
						}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b._awoken || b._destroyed || !b._gameObject.activeInHierarchy) return;
			if (b.enabled) Enable(b);
			else Disable(b);
		}

		internal static void ComponentDestroyed(Behaviour b)
		{
			if (b._destroyed) return;
			if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
			Disable(b);
			if (b._awoken)
			{
				s_live.Remove(b);
				Call(b, "OnDestroy");
			}
		}

		// Wakes every active component that a scene load (or other suspended work) left asleep.
		internal static void WakePending()
		{
			// In the scene's order, then (stable) by the Script Execution Order.
			var pending = new List<Behaviour>();
			foreach (var go in GameObject.s_all.ToArray())
				if (!go._destroyed && ReferenceEquals(go.transform._parent, null) && go.activeInHierarchy)
					foreach (var g in go.Subtree(false))
						foreach (var c in g._components)
							if (c is Behaviour b) pending.Add(b);
			foreach (var b in pending.OrderBy(ExecutionOrder).ToArray())
			{
				if (b._destroyed || !b._gameObject.activeInHierarchy) continue;
				Wake(b);
				Enable(b);
			}
		}

		internal static readonly Dictionary<Type, int> s_executionOrder = new Dictionary<Type, int>();

		static int ExecutionOrder(Behaviour b)
		{
			int order;
			return s_executionOrder.TryGetValue(b.GetType(), out order) ? order : 0;
		}

		// Sends a message to the active and enabled behaviours of one object.
		internal static void Send(GameObject go, string name, object arg = null)
		{
			if (s_suspended > 0 || go == null || !go.activeInHierarchy) return;
			foreach (var c in go._components.ToArray())
				if (c is Behaviour b && b._awoken && b.isActiveAndEnabled) Call(b, name, arg);
		}

		// Sends a hierarchy message (OnTransformChildrenChanged, OnTransformParentChanged): Unity sends these
		// to an object's awoken scripts also while the object is inactive or the script disabled.
		internal static void SendHierarchyChanged(GameObject go, string name)
		{
			if (s_suspended > 0 || go == null) return;
			foreach (var c in go._components.ToArray())
				if (c is Behaviour b && b._awoken && !b._destroyed) Call(b, name, null);
		}

		internal static void RunStarts()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				bool any = false;
				foreach (var b in s_live.ToArray())
				{
					if (b._started || b._destroyed || !b.isActiveAndEnabled) continue;
					b._started = true;
					any = true;
					var result = Call(b, "Start") as IEnumerator;
					if (result != null && b is MonoBehaviour mb) mb.StartCoroutine(result);
				}
				if (!any) return;
			}
		}

		internal static void RunUpdate(string name)
		{
			foreach (var b in s_live.ToArray())
				if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, name);
		}

		internal static void Reset()
		{
			s_live.Clear();
			s_suspended = 0;
		}
	}
}
