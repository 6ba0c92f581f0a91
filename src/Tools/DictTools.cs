/*
 * Extension methods that treat a dictionary of lists as a multimap, creating a key's list with its
 * first value and dropping the key once its list is emptied.
 */
using Godot;
using System.Collections.Generic;


namespace Quavelia.PoniesVsZebras.Tools
{
    public static class DictTools
    {
        public static void AddToCollectionDict<TKey, TValue>(this Dictionary<TKey, List<TValue>> dict, TKey key, TValue value)
        {
            dict.TryGetValue(key, out List<TValue> list);

            if (list == null)
                dict.Add(key, new List<TValue> { value });
            else list.Add(value);
        }

        public static void RemoveFromCollectionDict<TKey, TValue>(this Dictionary<TKey, List<TValue>> dict, TKey key, TValue value)
        {
            dict.TryGetValue(key, out List<TValue> list);
            if (list == null) return;

            list.Remove(value);
            // Only one occurrence is removed, and the key goes once its list is empty, so keys
            // managed here never keep an empty list.
            if (list.Count == 0)
                dict.Remove(key);
        }
    }
}
