// Stands in for Unity's UI roots (Canvas, CanvasGroup, ICanvasRaycastFilter, RectTransformUtility): they hold
// their settings; there is no layout or drawing pass to force.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    // Screen points to a rect's plane: through the camera's orthographic maths, or as is with no camera (overlay).
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 plane = rect.position;
            worldPoint = cam == null ? new Vector3(screenPoint.x, screenPoint.y, plane.z) : cam.ScreenToWorldPoint(screenPoint);
            worldPoint.z = plane.z;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world;
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
