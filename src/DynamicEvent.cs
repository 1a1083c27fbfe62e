/*
 * Raises and subscribes to events identified by a string name, each carrying an Args with that
 * name and a data dictionary. The static methods forward to the generic Utils.Event calls with
 * string as key type and Args as payload, and DynamicEventHelper hands subscribe and unsubscribe
 * callbacks to its EventHelper base.
 */
using System;
using System.Collections.Generic;

public static class DynamicEvent
{
    public class Args : EventArgs
    {
        string _name;
        IDictionary<string, object> _data;

        public Args()
        {
            _name = "";
            _data = new Dictionary<string, object>();
        }

        /// <summary>
        /// A null data argument becomes a new empty dictionary, so listeners can read data without
        /// a null check; a non-null dictionary is kept by reference.
        /// </summary>
        public Args(string name, IDictionary<string, object> data)
        {
            _name = name;
            if (data == null)
            {
                _data = new Dictionary<string, object>();
            }
            else
            {
                _data = data;
            }
        }

        public string name { get { return _name; } }
        public IDictionary<string, object> data { get { return _data; } }
    }

    //-----------------------------------------------------------------------------

    public static void Raise(string eventName)
    {
        Raise(eventName, null);
    }

    public static void Raise(string eventName, IDictionary<string, object> eventData)
    {
        // The name is also stored in Args, so one handler registered under several names can tell
        // which one fired.
        Utils.Event.RaiseEvent<string, Args>(eventName, new Args(eventName, eventData));
    }


    //-----------------------------------------------------------------------------

    public static EventHandler<Args> AddListener(string eventName, EventHandler<Args> receiverDelegate)
    {
        return Utils.Event.AddListener<string, Args>(eventName, receiverDelegate);
    }

    //-----------------------------------------------------------------------------

    public static void RemoveListener(string eventName, EventHandler<Args> receiverDelegate)
    {
        Utils.Event.RemoveListener<string, Args>(eventName, receiverDelegate);
    }
}

//=============================================================================

public class DynamicEventHelper : Utils.Event.EventHelper<EventHandler<DynamicEvent.Args>>
{
    public DynamicEventHelper()
        : base(
            (eventName, eventHandler) => { DynamicEvent.AddListener(eventName, eventHandler); },
            (eventName, eventHandler) => { DynamicEvent.RemoveListener(eventName, eventHandler); }
        )
    {
    }
}
