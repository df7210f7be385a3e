// Stand-in for Unity's UnityEngine.RectTransform: headless; a UI transform with a size, anchors and a pivot
// (no layout pass: the rect follows sizeDelta and the anchors inside the parent's rect).

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        public enum Axis { Horizontal = 0, Vertical = 1 }

        /// <summary>
        /// These are public fields, not properties as in Unity, so an assignment such as
        /// rt.sizeDelta.x = 0 changes the value here, while against Unity it does not compile.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        Vector2 ParentSize
        {
            get
            {
                RectTransform p = parent as RectTransform;
                if ((object)p == null) return new Vector2(0f, 0f);
                Rect r = p.rect;
                return new Vector2(r.width, r.height);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Transform p = parent;
            for (int i = 0; i < 4; i++)
            {
                Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, fourCornersArray[i]);
                fourCornersArray[i] = (object)p == null ? inParent : p.TransformPoint(inParent);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            if (axis == Axis.Horizontal) sizeDelta.x = size - (anchorMax.x - anchorMin.x) * ps.x;
            else sizeDelta.y = size - (anchorMax.y - anchorMin.y) * ps.y;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            bool fromEnd = edge == Edge.Right || edge == Edge.Top;
            float anchor = fromEnd ? 1f : 0f;
            Rect pr = (object)(parent as RectTransform) == null ? new Rect(0f, 0f, 0f, 0f) : ((RectTransform)parent).rect;
            Vector3 lp = localPosition;
            if (horizontal)
            {
                anchorMin.x = anchorMax.x = anchor;
                sizeDelta.x = size;
                lp.x = fromEnd ? pr.xMax - inset - size * (1f - pivot.x) : pr.xMin + inset + size * pivot.x;
            }
            else
            {
                anchorMin.y = anchorMax.y = anchor;
                sizeDelta.y = size;
                lp.y = fromEnd ? pr.yMax - inset - size * (1f - pivot.y) : pr.yMin + inset + size * pivot.y;
            }
            localPosition = lp;
        }
    }
}
