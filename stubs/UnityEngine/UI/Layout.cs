// Stands in for Unity's UI layout (LayoutRebuilder, ContentSizeFitter): there is no layout pass to run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }
}
