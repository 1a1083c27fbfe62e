// Stands in for Unity's Instantiate: clones a GameObject hierarchy (or a ScriptableObject) with its
// components' fields, pointing references to objects inside the original hierarchy at the clone's own.
// Fields marked [NonSerialized] are left at the new component's initial value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			// Unlike Unity's Instantiate, this stub copies every instance field that is neither
			// readonly nor [NonSerialized], private ones included. In Unity, a private field
			// without [SerializeField] is not copied into the clone; here it is.
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");

			if (original is ScriptableObject so)
			{
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				CopyFields(so, copy, new Dictionary<Object, Object>());
				copy.name = so.name + "(Clone)";
				return copy;
			}

			GameObject sourceRoot = original is GameObject g ? g : ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject cloneRoot = CreateShells(sourceRoot, map);
			cloneRoot.name = sourceRoot.name + "(Clone)";

			foreach (var pair in map)
				if (pair.Key is Component c) CopyComponent(c, (Component)pair.Value, map);

			bool active = sourceRoot.activeSelf || sourceRoot.isPrefab;
			cloneRoot.isPrefab = false;
			cloneRoot.SetActiveSilently(false);
			Transform t = cloneRoot.transform;
			if (parent != null)
			{
				if (position.HasValue || worldSpace) t.SetParent(parent, true);
				else
				{
					Vector3 lp = t.localPosition; Quaternion lr = t.localRotation; Vector3 ls = t.localScale;
					t.SetParent(parent, false);
					t.localPosition = lp; t.localRotation = lr; t.localScale = ls;
				}
			}
			if (position.HasValue) t.position = position.Value;
			if (rotation.HasValue) t.rotation = rotation.Value;
			cloneRoot.SetActive(active);
			return map[original];
		}

		static GameObject CreateShells(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name);
			clone.SetActiveSilently(source.activeSelf);
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.hideFlags = source.hideFlags;
			clone.isPrefab = source.isPrefab;
			map[source] = clone;
			foreach (var c in source._components)
			{
				Component copy = c is Transform ? clone.ReplaceTransformSilently(c.GetType()) : clone.AddComponentSilently(c.GetType());
				map[c] = copy;
			}
			foreach (var child in source.transform._children)
			{
				var childClone = CreateShells(child.gameObject, map);
				childClone.transform._parent = clone.transform;
				clone.transform._children.Add(childClone.transform);
			}
			return clone;
		}

		static void CopyComponent(Component source, Component target, Dictionary<Object, Object> map)
		{
			if (source is Transform st)
			{
				((Transform)target).CopyFromReplaced(st);
			}
			if (source is Behaviour sb) ((Behaviour)target).enabled = sb.enabled;
			CopyFields(source, target, map);
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (var f in FieldsOf(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), map));
		}

		// Instance fields of the type and its bases, down to (not including) the engine's core classes.
		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] result;
			if (s_fields.TryGetValue(type, out result)) return result;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
				&& t != typeof(Transform) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly) list.Add(f);
			result = list.ToArray();
			s_fields[type] = result;
			return result;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (value is UnityEventBase e) return e.CloneFor(map);
			Type type = value.GetType();
			if (type.IsArray)
			{
				var array = (Array)value;
				if (!typeof(Object).IsAssignableFrom(type.GetElementType())) return array.Clone();
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) list.Add(CopyValue(item, map));
				return list;
			}
			// Any other reference value is handed over as it is, so the original and the clone
			// share one instance of a plain class. Unity gives the clone its own copy of a
			// [Serializable] class's fields.
			return value;
		}
	}
}
