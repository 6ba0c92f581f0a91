/*
 * Multimap helpers over an OrderedList of lists that work like the dictionary versions: Get
 * returns null for a missing key, which creates the list, and a list emptied by removal has its
 * key removed.
 */
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Tools
{
    public static class OrderedListTools
    {
        public static void AddToCollectionDict<TValue>(this OrderedList<List<TValue>> dict, int key, TValue value)
        {
            List<TValue> list = dict.Get(key);
            if (list == null)
                dict.Add(key, new List<TValue> { value });
            else
                list.Add(value);
        }

        public static void RemoveFromCollectionDict<TValue>(this OrderedList<List<TValue>> dict, int key, TValue value)
        {
            List<TValue> list = dict.Get(key);
            if (list == null) return;

            list.Remove(value);
            if (list.Count == 0)
                dict.Remove(key);
        }
    }
}
