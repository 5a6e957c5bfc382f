// Stand-in for the Unity engine's physics queries (UnityEngine): box colliders oriented by their
// transform, raycasts that find the nearest one on a layer in the mask, and sphere overlaps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world-space box that holds the collider.</summary>
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }

        internal IEnumerable<Vector3> WorldCorners()
        {
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                yield return transform.TransformPoint(center + Vector3.Scale(corner, size));
            }
        }

        public override Bounds bounds => Bounds.FromPoints(WorldCorners());
    }

    public static class Physics
    {
        /// <summary>
        /// Every live box collider is a candidate, including objects kept only as templates for
        /// Instantiate. Unity's physics queries see only colliders in loaded scenes.
        /// </summary>
        private static IEnumerable<BoxCollider> Candidates(int layerMask, QueryTriggerInteraction triggers) =>
            Resources.FindObjectsOfTypeAll<BoxCollider>().Where(c =>
                c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 &&
                !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool found = false;
            foreach (var collider in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Intersect(ray, collider, out var hit) && hit.distance <= maxDistance && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Colliders whose box comes within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Candidates(layerMask, queryTriggerInteraction).Where(c =>
            {
                Vector3 local = c.transform.InverseTransformPoint(position) - c.center;
                Vector3 half = c.size / 2f;
                var closest = new Vector3(Math.Clamp(local.x, -half.x, half.x), Math.Clamp(local.y, -half.y, half.y), Math.Clamp(local.z, -half.z, half.z));
                return Vector3.Distance(c.transform.TransformPoint(closest + c.center), position) <= radius;
            }).ToArray<Collider>();

        /// <summary>Slab test in the collider's own space; a ray that starts inside the box does not hit it.</summary>
        private static bool Intersect(Ray ray, BoxCollider collider, out RaycastHit hit)
        {
            hit = default;
            Vector3 origin = collider.transform.InverseTransformPoint(ray.origin) - collider.center;
            Vector3 direction = collider.transform.InverseTransformPoint(ray.origin + ray.direction) - collider.transform.InverseTransformPoint(ray.origin);
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                float half = collider.size[axis] / 2f;
                if (MathF.Abs(direction[axis]) < 1e-8f)
                {
                    if (MathF.Abs(origin[axis]) > half)
                        return false;
                    continue;
                }
                float t1 = (-half - origin[axis]) / direction[axis];
                float t2 = (half - origin[axis]) / direction[axis];
                if (MathF.Min(t1, t2) > enter)
                {
                    enter = MathF.Min(t1, t2);
                    enterAxis = axis;
                }
                exit = MathF.Min(exit, MathF.Max(t1, t2));
            }
            if (enter > exit || enter < 0f)
                return false;
            var localNormal = new Vector3(enterAxis == 0 ? 1f : 0f, enterAxis == 1 ? 1f : 0f, enterAxis == 2 ? 1f : 0f);
            // The face the ray enters looks back along the ray.
            localNormal = direction[enterAxis] > 0f ? -localNormal : localNormal;
            hit = new RaycastHit
            {
                point = ray.GetPoint(enter),
                normal = collider.transform.TransformDirection(localNormal).normalized,
                distance = enter,
                collider = collider
            };
            return true;
        }
    }
}
