// Stand-in for the engine's 2D physics queries: Physics2D.GetRayIntersection against the
// BoxCollider2Ds of active scene objects, RaycastHit2D, Collider2D and BoxCollider2D.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        /// <summary>Distance along the ray to this collider's plane, or -1 when the ray misses it.</summary>
        internal virtual float Intersect(Ray ray) => -1f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override float Intersect(Ray ray)
        {
            // The box lies in its transform's local XY plane; position, rotation and scale are
            // undone by moving the ray into local space (distances along it are kept).
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            if (Mathf.Abs(d.z) < 1e-6f)
                return -1f;
            float t = -o.z / d.z;
            if (t < 0f)
                return -1f;
            Vector3 local = o + d * t;
            if (Mathf.Abs(local.x) > Mathf.Abs(size.x) / 2f || Mathf.Abs(local.y) > Mathf.Abs(size.y) / 2f)
                return -1f;
            return t;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>The nearest enabled collider on an active scene object along the ray.</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            foreach (var col in Object.FindObjectsOfType<Collider2D>())
            {
                if (!col.enabled || (layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                float t = col.Intersect(ray);
                if (t < 0f || t > distance || (best.collider != null && t >= best.distance))
                    continue;
                best = new RaycastHit2D { collider = col, distance = t };
            }
            return best;
        }
    }
}
