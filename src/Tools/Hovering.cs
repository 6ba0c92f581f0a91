/*
 * Tracks, for each subscribed physics collision mask, which node lies under the mouse. Each frame
 * _Process queries the 2D physics space at the cursor point once per mask and passes the result to
 * that mask's HoverInfo. HoverInfo records the current and previous node and runs its callbacks
 * only when the hovered node changes. Callers reach the tracker through the static Instance,
 * subscribe a mask with a callback, and can read GetSelectionForMask at any time.
 */
using Godot;
using System;
using System.Collections.Generic;
using Godot.Collections;
using Quavelia.PoniesVsZebras.Tools;

namespace Quavelia.PoniesVsZebras.Tools
{
    /// <summary>
    /// Allows to retrieve information on what object is under the cursor for a specific layer
    /// </summary>
    public partial class Hovering : Node2D
    {
        /// <summary>
        /// Set on entering the tree, so the most recently entered Hovering node is the one other
        /// code reaches.
        /// </summary>
        public static Hovering Instance;

        internal System.Collections.Generic.Dictionary<uint, HoverInfo> selectionForMask = new();

        public override void _EnterTree()
        {
            base._EnterTree();
            Instance = this;
        }

        /// <summary>
        /// A 2D physics layer needs to be subscribed for hovering to be calculated.
        /// </summary>
        public void SubcribeLayer(uint mask, Action<HoverInfo> action)
        {
            if (!selectionForMask.ContainsKey(mask))
                selectionForMask.Add(mask, new HoverInfo());

            // A null action still creates the mask's entry, so the mask is queried each frame
            // without any callback.
            if (action != null)
                selectionForMask[mask].AddCallback(action);
        }

        /// <summary>
        /// Removes callback and layer if no more callbacks registered
        /// </summary>
        public void UnsubscribeLayer(uint mask, Action<HoverInfo> action)
        {
            if (selectionForMask.ContainsKey(mask))
            {
                selectionForMask[mask].RemoveCallback(action);
                // An entry subscribed with a null action has no callbacks, so any unsubscribe call
                // for that mask removes it.
                if (selectionForMask[mask].Callbacks.Count == 0)
                    selectionForMask.Remove(mask);
            }
        }

        /// <summary>
        /// Get hover info for a specific physics layer, specified in the collision mask.
        /// Physics layers only work 2D.
        /// </summary>
        public HoverInfo GetSelectionForMask(uint mask)
        {
            if (selectionForMask.TryGetValue(mask, out HoverInfo info))
                return info;
            // The fallback is a new HoverInfo that is not stored, with no node, so HitDetect is
            // false and the mask does not start being tracked.
            return new HoverInfo();
        }

        /// <summary>
        /// Clear all callbacks and layers
        /// </summary>
        public void Clear()
        {
            selectionForMask.Clear();
        }

        public override void _Process(double delta)
        {
            foreach (var info in selectionForMask)
            {
                var space = GetWorld2D().DirectSpaceState;
                // The cursor position is offset by the active Camera2D's position, and the same
                // point is used as both ends of the ray.
                var mousePos = GetViewport().GetMousePosition() + GetViewport().GetCamera2D().Position;

                Dictionary hit;
                bool isHit = RaycastTools.RayCastFromPos(space, mousePos, mousePos, info.Key, out hit);
                Node obj = isHit ? hit["collider"].Obj as Node : null;

                // SetSelection runs every frame even when nothing is hit, which is how moving off
                // an object reaches the callbacks.
                info.Value.SetSelection(obj, hit);
            }
        }
    }

    public class HoverInfo
    {
        private Node obj;
        public Node Obj { get => obj; }

        private Node prevObj;
        public Node PrevObj { get => prevObj; }

        private float hoverStartTime;
        private Dictionary hit;

        /// <summary>
        /// Raycast output.
        /// </summary>
        public Dictionary Hit { get => hit; }

        /// <summary>
        /// Counted in microseconds from the last change of hovered node.
        /// </summary>
        public float HoverTime { get => Time.GetTicksUsec() - hoverStartTime; }
        public bool HitDetect { get => obj is not null; }

        private List<Action<HoverInfo>> changedCallbacks = new List<Action<HoverInfo>>();
        internal List<Action<HoverInfo>> Callbacks { get => changedCallbacks; }

        public void SetSelection(Node newObj, Dictionary hit)
        {
            this.hit = hit;
            prevObj = obj;
            // Compares references, so moving from an object to nothing or back counts as a change;
            // prevObj is overwritten on every call, so after an unchanged frame PrevObj equals
            // Obj.
            var changed = prevObj != newObj;
            obj = newObj;

            if (changed)
            {
                hoverStartTime = Time.GetTicksUsec();
                for (int i = 0; i < Callbacks.Count; i++)
                {
                    Callbacks[i](this);
                }
            }
        }
    }

    public static class SelectionExtensions
    {
        public static void AddCallback(this HoverInfo info, Action<HoverInfo> callback)
        {
            info.Callbacks.Add(callback);
        }

        public static void RemoveCallback(this HoverInfo info, Action<HoverInfo> callback)
        {
            info.Callbacks.Remove(callback);
        }
    }
}
