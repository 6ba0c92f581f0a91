/*
 * Wraps a 2D physics ray query that hits both bodies and areas on the given collision mask, and
 * reports a hit when the result dictionary is not empty.
 */
using Godot;
using Godot.Collections;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Tools
{
    public static class RaycastTools
    {
        public static bool RayCastFromPos(PhysicsDirectSpaceState2D space, Vector2 from, Vector2 to, uint mask, out Dictionary hit, bool ignoreUICheck = false)
        {
            return RayCastFromPos(space, PhysicsRayQueryParameters2D.Create(from, to), mask, out hit, ignoreUICheck);
        }

        public static bool RayCastFromPos(PhysicsDirectSpaceState2D space, PhysicsRayQueryParameters2D @params, uint mask, out Dictionary hit, bool ignoreUICheck = false)
        {
            @params.CollideWithBodies = true;
            @params.CollideWithAreas = true;
            // HitFromInside lets a zero-length ray, such as the one used for cursor picking, hit a
            // shape that contains its start point.
            @params.HitFromInside = true;
            @params.CollisionMask = mask;

            hit = space.IntersectRay(@params);
            return (hit.Count != 0);
        }
    }
}
