/*
 * Keeps an ordered list of handlers that callers add with + and remove with -, and calls them in
 * that order on Invoke. A handler that returns true is removed after its call, so it can
 * unsubscribe itself. Both operators change the list in place and return the same instance, so +=
 * needs an existing instance.
 */
using System;
using System.Collections.Generic;

namespace QuanoNix.Util
{
    /// <summary>
    /// Allows to suscribe to generic simple events.
    /// </summary>
    public class EventSubscriptor
    {
        private List<Func<bool>> _eventHandlers = new List<Func<bool>>();

        public static EventSubscriptor operator +(EventSubscriptor eventSubscriptor, Func<bool> eventHandler)
        {
            // Duplicates are kept: a handler added twice runs twice, and - removes only one
            // occurrence.
            eventSubscriptor._eventHandlers.Add(eventHandler);
            return eventSubscriptor;
        }

        public static EventSubscriptor operator -(EventSubscriptor eventSubscriptor, Func<bool> eventHandler)
        {
            eventSubscriptor._eventHandlers.Remove(eventHandler);
            return eventSubscriptor;
        }

        public void Invoke()
        {
            // Loops over a copy, so handlers may add or remove handlers while it runs. Ones added
            // now first run on the next Invoke, and ones removed now still run this time.
            foreach (var handler in _eventHandlers.ToArray())
            {
                if (handler.Invoke())
                {
                    _eventHandlers.Remove(handler);
                }
            }
        }

        public void Clear()
        {
            _eventHandlers.Clear();
        }
    }

    /// <summary>
    /// Allows to suscribe to events that carry a value; a handler that returns true is removed.
    /// </summary>
    public class EventSubscriptor<T>
    {
        private List<Func<T, bool>> _eventHandlers = new List<Func<T, bool>>();

        public static EventSubscriptor<T> operator +(EventSubscriptor<T> eventSubscriptor, Func<T, bool> eventHandler)
        {
            eventSubscriptor._eventHandlers.Add(eventHandler);
            return eventSubscriptor;
        }

        public static EventSubscriptor<T> operator -(EventSubscriptor<T> eventSubscriptor, Func<T, bool> eventHandler)
        {
            eventSubscriptor._eventHandlers.Remove(eventHandler);
            return eventSubscriptor;
        }

        public void Invoke(T value)
        {
            // Same snapshot and removal rule as the non-generic Invoke, with value passed to every
            // handler.
            foreach (var handler in _eventHandlers.ToArray())
            {
                if (handler.Invoke(value))
                {
                    _eventHandlers.Remove(handler);
                }
            }
        }

        public void Clear()
        {
            _eventHandlers.Clear();
        }
    }
}
