/*
 * Keeps values in two parallel lists sorted by an integer key, using a recursive binary search
 * both to find where to insert and to look keys up. The indexer and RemoveAt work by position,
 * while Get and Remove work by key.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Tools
{
    [Serializable]
    public class OrderedList<T>
    {
        private List<int> keys = new List<int>();
        private List<T> list = new List<T>();

        public List<T> List { get => list; }

        public T this[int index]
        {
            get
            {
                return list[index];
            }
        }

        public int Count { get => list.Count; }

        public void Add(int key, T value)
        {
            // Null values are skipped without being stored.
            if (value is null)
                return;

            // A duplicate key is inserted before the existing match, so several values can share a
            // key, and Get or Remove finds just one of them.
            var index = SearchValueIndex(key);
            list.Insert(index, value);
            keys.Insert(index, key);
        }

        public bool Remove(int key)
        {
            var i = SearchValue(0, list.Count - 1, key, false);
            if (i != -1)
            {
                RemoveAt(i);
                return true;
            }
            return false;
        }

        public void RemoveAt(int i)
        {
            list.RemoveAt(i);
            keys.RemoveAt(i);
        }

        public T Get(int key)
        {
            var i = SearchValue(0, list.Count - 1, key, false);

            if (i == -1)
                return default;
            return list[i];
        }

        private int SearchValueIndex(int key)
        {
            return SearchValue(0, list.Count - 1, key, true);
        }

        public void Clear()
        {
            list.Clear();
            keys.Clear();
        }

        private int SearchValue(int l, int r, int key, bool giveLastIndex)
        {
            if (r >= l)
            {
                int middle = l + (r - l) / 2;
                int compare = keys[middle].CompareTo(key);
                if (compare == 0)
                    return middle;

                if (compare > 0)
                    return SearchValue(l, middle - 1, key, giveLastIndex);

                if (compare < 0)
                    return SearchValue(middle + 1, r, key, giveLastIndex);
            }

            // On a miss, l is the insertion point: with keys [2,5,9] and key 7, middle 1 (5) moves
            // l to 2, middle 2 (9) moves r to 1, and 2 is returned; on an empty list r is -1,
            // giving 0.
            return giveLastIndex ? l : -1;
        }
    }
}
