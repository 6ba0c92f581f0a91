using System;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Tools
{
    public class OrderedEvent<T>
    {
        public Dictionary<int, Action<T>> callbacks;
        public bool cancelled;

        public void Subscribe(Action<T> callback, int order = -1)
        {

        }

        public void Unsubscribe(Action<T> callback)
        {

        }

        public void UnsubscribeAll()
        {
            callbacks.Clear();
        }

        /// <summary>
        /// A callback calling Cancel stops the remaining ones. The flag resets at the start of each
        /// Invoke. Order follows dictionary enumeration.
        /// </summary>
        public void Invoke(T value)
        {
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
