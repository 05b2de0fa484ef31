/*
 * Events by name with typed values: Send packs its key, value arguments into one SpEventParam and
 * passes it to each handler subscribed to that name, in subscription order. The dispatcher itself
 * is the shared instance from SpScriptSingleton.
 */
using System;
using System.Collections.Generic;
using Belvatix.Debug;

namespace Belvatix.Global
{
    /// <summary>The values an event was sent with, by key.</summary>
    class SpEventParam
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SpEventParam(string eventName)
        {
            this.eventName = eventName;
        }

        public string eventName { get; private set; }

        public void SetValue(string key, object value)
        {
            _values[key] = value;
        }

        public T GetValue<T>(string key)
        {
            object value;
            if (!_values.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("event " + eventName + " has no value " + key);
            }
            if (value == null || value is T)
            {
                return (T)value;
            }
            // Enums are built from their underlying number, e.g. a stored int 2 gives the member
            // whose value is 2; Convert.ChangeType cannot convert to an enum.
            if (typeof(T).IsEnum)
            {
                return (T)Enum.ToObject(typeof(T), value);
            }
            // Other types go through IConvertible: a stored long 5 read as int gives 5, and a
            // value that cannot be converted throws.
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }

    /// <summary>Events by name. Handlers may subscribe and unsubscribe while an event is being sent.</summary>
    class SpEventDispatcher : SpScriptSingleton<SpEventDispatcher>
    {
        private readonly Dictionary<string, List<Action<SpEventParam>>> _handlers = new Dictionary<string, List<Action<SpEventParam>>>();

        public void Subscribe(string eventName, Action<SpEventParam> handler)
        {
            List<Action<SpEventParam>> list;
            if (!_handlers.TryGetValue(eventName, out list))
            {
                list = new List<Action<SpEventParam>>();
                _handlers.Add(eventName, list);
            }
            if (!list.Contains(handler))
            {
                list.Add(handler);
            }
        }

        /// <param name="isFromHandler">the handler unsubscribes itself while its event is being sent</param>
        public void Unsubscribe(string eventName, Action<SpEventParam> handler, bool isFromHandler = false)
        {
            List<Action<SpEventParam>> list;
            if (_handlers.TryGetValue(eventName, out list))
            {
                list.Remove(handler);
            }
        }

        /// <summary>Sends an event with key, value pairs; an odd last argument is a flag: log the event.</summary>
        public void Send(string eventName, params object[] args)
        {
            SpEventParam param = new SpEventParam(eventName);
            // Keys must be strings; a repeated key keeps the later value.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                param.SetValue((string)args[i], args[i + 1]);
            }
            // Only a trailing true in an odd-length list logs: Send("x", "k", 1, true) logs,
            // Send("x", "k", 1) does not.
            if (args.Length % 2 == 1 && true.Equals(args[args.Length - 1]))
            {
                SpDebug.Log("event_dispatcher", eventName);
            }

            List<Action<SpEventParam>> list;
            if (!_handlers.TryGetValue(eventName, out list))
            {
                return;
            }
            // Looping over a copy lets handlers change the list meanwhile; the Contains check
            // skips a handler removed earlier in this send, and one added now first runs on the
            // next send.
            foreach (Action<SpEventParam> handler in list.ToArray())
            {
                if (list.Contains(handler))
                {
                    handler(param);
                }
            }
        }
    }
}
