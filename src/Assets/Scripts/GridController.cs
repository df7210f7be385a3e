using UnityEngine;
using SimpleJSON;

// The grid layer of the map: holds the cell prefab and draws the cells of the location that are not blocked (start map editing)
public class GridController : MonoBehaviour
{
    public GameObject gridCell;

    public void drawGrid(JSONNode userLocation)
    {
        for (int x = 0; x < Grid.LOCATION_X_SIZE; x++)
        {
            for (int y = 0; y < Grid.LOCATION_Y_SIZE; y++)
            {
                string type = userLocation[x][y];
                if (type == "1" || type == "2" || type == "3")
                {
                    continue;
                }

                GameObject cell = Instantiate(gridCell, transform);
                cell.transform.localPosition = Grid.isoToScr(new Vector2(x, y));
            }
        }
    }
}
