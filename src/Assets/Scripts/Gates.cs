using System.Collections.Generic;
using UnityEngine;

// The farm's gates beside the map (kept in place by BackgroundController): each part is drawn in depth with the buildings
public class Gates : MonoBehaviour
{
    public List<Renderer> innerRenderers = new List<Renderer>();

    public void UpdatePositions()
    {
        foreach (Renderer renderer in innerRenderers)
        {
            renderer.sortingOrder = -Mathf.RoundToInt(renderer.transform.position.y * DepthPositioner.ORDERS_PER_UNIT);
        }
    }
}
