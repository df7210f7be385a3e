using System.Collections.Generic;
using UnityEngine;

// Isometric depth: what stands lower on the map is drawn over what stands higher; inner renderers keep their list order
public class DepthPositioner : MonoBehaviour
{
    public const int ORDERS_PER_UNIT = 100;

    public List<Renderer> innerRenderers = new List<Renderer>();

    void Start()
    {
        updatePositions();
    }

    public void updatePositions()
    {
        int order = -Mathf.RoundToInt(transform.position.y * ORDERS_PER_UNIT);

        for (int i = 0; i < innerRenderers.Count; i++)
        {
            innerRenderers[i].sortingOrder = order + i;
        }
    }
}
