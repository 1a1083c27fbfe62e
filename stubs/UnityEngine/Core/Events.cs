// Stands in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent (listeners added in
// code; Instantiate gives the clone its own event, re-pointing listeners on cloned objects).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> _listeners = new List<Delegate>();

		protected void AddDelegate(Delegate d) { if (d != null) _listeners.Add(d); }

		protected Delegate[] Snapshot() { return _listeners.ToArray(); }

		// Instantiate: a copy for the clone, listeners on cloned objects re-pointed at their clones.
		internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy._listeners = new List<Delegate>();
			foreach (var d in _listeners)
			{
				Object mapped;
				if (d.Target is Object target && !d.Method.IsStatic && map.TryGetValue(target, out mapped))
					copy._listeners.Add(Delegate.CreateDelegate(d.GetType(), mapped, d.Method));
				else
					copy._listeners.Add(d);
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }
		public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
	}
}
