/*
 * Holds one combined delegate per event id. AddListener and RemoveListener change that delegate,
 * and Dispatch runs it with the given argument. Dispatch reads the delegate under the shared lock
 * but invokes it outside the lock, so listeners may add or remove listeners while it runs.
 */
using System;
using System.Collections.Generic;

namespace TELNERIO.Domain.Event
{
    /// <summary>
    /// 事件管理：按事件ID 注册监听，并把参数分发给该ID 的所有监听
    /// </summary>
    public static class EventMgr
    {
        private static readonly Dictionary<string, Action<object>> m_listeners = new Dictionary<string, Action<object>>();

        public static void AddListener(string id, Action<object> listener)
        {
            lock (m_listeners)
            {
                m_listeners.TryGetValue(id, out Action<object> listeners);
                // On a new id, listeners is null, and null plus a delegate is just that delegate.
                // Adding the same listener twice makes it run twice.
                m_listeners[id] = listeners + listener;
            }
        }

        public static void RemoveListener(string id, Action<object> listener)
        {
            lock (m_listeners)
            {
                if (m_listeners.TryGetValue(id, out Action<object> listeners))
                {
                    m_listeners[id] = listeners - listener;
                }
            }
        }

        /// <summary>
        /// Raises the id: each of its listeners gets the argument, on the calling thread.
        /// </summary>
        public static void Dispatch(string id, object arg)
        {
            Action<object> listeners;
            lock (m_listeners)
            {
                m_listeners.TryGetValue(id, out listeners);
            }
            listeners?.Invoke(arg);
        }
    }
}
