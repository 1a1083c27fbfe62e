// Stands in for Unity's ScriptableObject (CreateInstance; Awake and OnEnable sent on creation).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			// Unlike Unity, which logs an error and returns null, this stub throws on an abstract
			// type or on a type that is not a ScriptableObject.
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			CallMessage(so, "Awake");
			CallMessage(so, "OnEnable");
			return so;
		}

		static void CallMessage(ScriptableObject so, string name)
		{
			for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				var m = t.GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { m.Invoke(so, null); }
				catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				return;
			}
		}
	}
}
