using System;
using System.Collections.Generic;

namespace Common.Mediator
{
    /// <summary>
    /// Passes messages between views and view models that do not know each other. Callbacks run
    /// synchronously on the notifying thread, in the order they were registered.
    /// </summary>
    public class Mediator<T>
    {
        private static readonly Mediator<T> _instance = new Mediator<T>();

        private readonly Dictionary<T, List<Action<object>>> _callbacks = new Dictionary<T, List<Action<object>>>();

        public static Mediator<T> Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Registers a callback for a message; safe to call from any thread.
        /// </summary>
        public void Register(Action<object> callback, T message)
        {
            lock (_callbacks)
            {
                List<Action<object>> list;
                if (!_callbacks.TryGetValue(message, out list))
                    _callbacks[message] = list = new List<Action<object>>();
                list.Add(callback);
            }
        }

        public void NotifyColleagues(T message)
        {
            NotifyColleagues(message, null);
        }

        public void NotifyColleagues(T message, object args)
        {
            Action<object>[] callbacks;
            lock (_callbacks)
            {
                List<Action<object>> list;
                if (!_callbacks.TryGetValue(message, out list))
                    return;
                callbacks = list.ToArray();
            }
            foreach (var callback in callbacks)
                callback(args);
        }
    }
}
