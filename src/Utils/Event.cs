using System;
using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// Events raised by key: listeners added for a key and argument type are called, in the order
	/// added, when an event with that key and argument type is raised.
	/// </summary>
	public static class Event
	{
		static readonly Dictionary<Type, Dictionary<object, Delegate>> _listenersByArgsType = new Dictionary<Type, Dictionary<object, Delegate>>();

		public static void RaiseEvent<TKey, TArgs>(TKey key, TArgs args)
		{
			var handler = ListenersFor<TArgs>(key) as EventHandler<TArgs>;
			if (handler != null)
			{
				handler(null, args);
			}
		}

		/// <summary>
		/// Returns the listener, to pass to RemoveListener later.
		/// </summary>
		public static EventHandler<TArgs> AddListener<TKey, TArgs>(TKey key, EventHandler<TArgs> listener)
		{
			var listeners = ListenersByKeyFor<TArgs>();
			Delegate existing;
			listeners.TryGetValue(key, out existing);
			listeners[key] = Delegate.Combine(existing, listener);
			return listener;
		}

		public static void RemoveListener<TKey, TArgs>(TKey key, EventHandler<TArgs> listener)
		{
			var listeners = ListenersByKeyFor<TArgs>();
			Delegate existing;
			if (listeners.TryGetValue(key, out existing))
			{
				var remaining = Delegate.Remove(existing, listener);
				if (remaining == null)
				{
					listeners.Remove(key);
				}
				else
				{
					listeners[key] = remaining;
				}
			}
		}

		static Delegate ListenersFor<TArgs>(object key)
		{
			Delegate listeners;
			ListenersByKeyFor<TArgs>().TryGetValue(key, out listeners);
			return listeners;
		}

		static Dictionary<object, Delegate> ListenersByKeyFor<TArgs>()
		{
			Dictionary<object, Delegate> listeners;
			if (!_listenersByArgsType.TryGetValue(typeof(TArgs), out listeners))
			{
				listeners = new Dictionary<object, Delegate>();
				_listenersByArgsType[typeof(TArgs)] = listeners;
			}
			return listeners;
		}

		/// <summary>
		/// Remembers the listeners it adds through the given add and remove functions, so that an
		/// owner can remove them by name or all at once.
		/// </summary>
		public class EventHelper<THandler>
		{
			readonly Action<string, THandler> _add;
			readonly Action<string, THandler> _remove;
			readonly List<KeyValuePair<string, THandler>> _listeners = new List<KeyValuePair<string, THandler>>();

			public EventHelper(Action<string, THandler> add, Action<string, THandler> remove)
			{
				_add = add;
				_remove = remove;
			}

			public void AddListener(string eventName, THandler handler)
			{
				_add(eventName, handler);
				_listeners.Add(new KeyValuePair<string, THandler>(eventName, handler));
			}

			public void AddListeners(IEnumerable<string> eventNames, THandler handler)
			{
				foreach (var eventName in eventNames)
				{
					AddListener(eventName, handler);
				}
			}

			public void RemoveListeners(string eventName)
			{
				for (int i = _listeners.Count - 1; i >= 0; i--)
				{
					if (_listeners[i].Key == eventName)
					{
						_remove(_listeners[i].Key, _listeners[i].Value);
						_listeners.RemoveAt(i);
					}
				}
			}

			public void RemoveAllListeners()
			{
				foreach (var listener in _listeners)
				{
					_remove(listener.Key, listener.Value);
				}
				_listeners.Clear();
			}
		}
	}
}
