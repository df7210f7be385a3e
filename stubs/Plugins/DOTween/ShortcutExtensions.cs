// Stands in for DOTween's shortcut extensions (DG.Tweening): DOLocalMove, DOScale, DOLocalPath, DOColor,
// DOOrthoSize and DOKill on the engine's components, as the game calls them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Register(new Tweener(target, duration,
                () => from = target.localPosition,
                t => target.localPosition = Snap(from + (endValue - from) * t, snapping)));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Register(new Tweener(target, duration,
                () => from = target.localScale,
                t => target.localScale = from + (endValue - from) * t));
        }

        // Moves along the path from where the object is through the waypoints, at an even speed.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            TweenPath curve = null;
            // gizmoColor is ignored here, while DOTween uses it to draw the path as a gizmo in the
            // editor's scene view.
            return DOTween.Register(new Tweener(target, duration,
                () => curve = new TweenPath(target.localPosition, path, pathType, resolution),
                t => target.localPosition = curve.At(t)));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color from = Color.white;
            return DOTween.Register(new Tweener(target, duration,
                () => from = target.color,
                t => target.color = new Color(from.r + (endValue.r - from.r) * t, from.g + (endValue.g - from.g) * t,
                    from.b + (endValue.b - from.b) * t, from.a + (endValue.a - from.a) * t)));
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Register(new Tweener(target, duration,
                () => from = target.orthographicSize,
                t => target.orthographicSize = from + (endValue - from) * t));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }
    }

    // A path through points, straight or a Catmull-Rom curve, sampled into a polyline measured by length.
    class TweenPath
    {
        readonly List<Vector3> points = new List<Vector3>();
        readonly List<float> lengths = new List<float>();

        public TweenPath(Vector3 start, Vector3[] waypoints, PathType type, int resolution)
        {
            List<Vector3> p = new List<Vector3> { start };
            p.AddRange(waypoints);
            int steps = type == PathType.Linear ? 1 : Mathf.Max(resolution, 1);
            points.Add(start);
            lengths.Add(0f);
            for (int i = 0; i < p.Count - 1; i++)
            {
                Vector3 p0 = p[Mathf.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Mathf.Min(i + 2, p.Count - 1)];
                for (int s = 1; s <= steps; s++)
                {
                    float u = (float)s / steps;
                    Vector3 point = type == PathType.Linear ? p1 + (p2 - p1) * u : CatmullRom(p0, p1, p2, p3, u);
                    lengths.Add(lengths[lengths.Count - 1] + Vector3.Distance(points[points.Count - 1], point));
                    points.Add(point);
                }
            }
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
        {
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }

        // The point at the share t (0..1) of the path's length.
        public Vector3 At(float t)
        {
            float total = lengths[lengths.Count - 1];
            if (total <= 0f || t >= 1f) return points[points.Count - 1];
            float distance = Mathf.Max(t, 0f) * total;
            int i = 1;
            while (i < lengths.Count - 1 && lengths[i] < distance) i++;
            float segment = lengths[i] - lengths[i - 1];
            float u = segment <= 0f ? 1f : (distance - lengths[i - 1]) / segment;
            return points[i - 1] + (points[i] - points[i - 1]) * u;
        }
    }
}
