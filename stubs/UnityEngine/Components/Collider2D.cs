// Stands in for Unity's 2D colliders (Collider2D, BoxCollider2D, PolygonCollider2D): shapes that know their
// world bounds and whether they hold a point; there is no physics simulation.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        // The shape's extent in its own space (before the transform).
        protected virtual Bounds LocalBounds { get { return new Bounds(offset, Vector3.zero); } }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                // Only the local min and max corners are transformed, so under rotation this box
                // can differ from Unity's, which encloses the whole rotated shape: a 1×1 box
                // turned 45° gives width 0 here, about 1.41 in Unity.
                Vector3 a = transform.TransformPoint(local.min), b = transform.TransformPoint(local.max);
                Vector3 min = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
                Vector3 max = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public virtual bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled) return false;
            Vector3 local = transform.InverseTransformPoint(point);
            Bounds b = LocalBounds;
            return local.x >= b.min.x && local.x <= b.max.x && local.y >= b.min.y && local.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        protected override Bounds LocalBounds { get { return new Bounds(offset, size); } }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        protected override Bounds LocalBounds
        {
            get
            {
                if (points.Length == 0) return base.LocalBounds;
                Vector2 min = points[0], max = points[0];
                foreach (Vector2 p in points)
                {
                    min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                    max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                }
                return new Bounds((Vector3)((min + max) * 0.5f + offset), (Vector3)(max - min));
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled) return false;
            Vector2 p = (Vector2)transform.InverseTransformPoint(point) - offset;
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }
    }

    // Stands in for Unity's RaycastHit2D: what a 2D ray hit.
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    // Stands in for Unity's Physics2D: there is no physics world, so rays hit nothing.
    public static class Physics2D
    {
        /// <summary>
        /// Always an empty array, unlike Unity, which returns every collider the ray crosses.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return new RaycastHit2D[0];
        }
    }
}
