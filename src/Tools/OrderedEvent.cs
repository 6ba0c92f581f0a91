/*
 * Event whose callbacks run in ascending order of their integer keys, where any callback can call
 * Cancel to stop the remaining callbacks of the current Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavelia.PoniesVsZebras.Tools
{
    public class OrderedEvent<T>
    {
        public Dictionary<int, Action<T>> callbacks = new Dictionary<int, Action<T>>();
        public bool cancelled;

        public void Subscribe(Action<T> callback, int order = -1)
        {
            if (order == -1)
                order = callbacks.Count == 0 ? 0 : callbacks.Keys.Max() + 1;
            callbacks[order] = callback;
            callbacks = callbacks.OrderBy(pair => pair.Key).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public void Unsubscribe(Action<T> callback)
        {
            foreach (var pair in callbacks.Where(pair => pair.Value == callback).ToList())
                callbacks.Remove(pair.Key);
        }

        public void UnsubscribeAll()
        {
            callbacks.Clear();
        }

        public void Invoke(T value)
        {
            // Reset at the start, so a Cancel made before Invoke has no effect.
            cancelled = false;
            foreach (var action in callbacks)
            {
                action.Value(value);
                if (cancelled)
                    break;
            }
        }

        public void Cancel()
        {
            cancelled = true;
        }
    }
}
