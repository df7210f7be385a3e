/*
 * Converts between screen positions and isometric cell indices on a rhombus grid built from two
 * diagonals of slope ky and kx with offset b0, and bounds-checks cells against the location size.
 */
using UnityEngine;

public class Grid
{
    public static float ky = 0.5f;
    /// <summary>
    /// Depends on ky having been initialized on the line above.
    /// </summary>
    public static float kx = -ky;
    public const float RHOMBUS_WIDTH = 0.72f;
    public const float RHOMBUS_HEIGHT = 0.36f;
    public static float SIZE_Y = 5;
    /// <summary>
    /// Works out to 0.18 × 5 = 0.9.
    /// </summary>
    public static float b0 = 0.18f * SIZE_Y;

    public static int LOCATION_Y_SIZE = 74;
    public static int LOCATION_X_SIZE = 101;


    public static Vector3 scrToIso(Vector3 point)
    {
        var flippedPoint = new Vector2(point.x + RHOMBUS_HEIGHT, -point.y);
        var calcKy = flippedPoint.y - Grid.kx * flippedPoint.x;
        var calcKx = flippedPoint.y - ky * flippedPoint.x;

        var cell = new Vector3(Mathf.Floor((calcKy - Grid.b0) / Grid.RHOMBUS_HEIGHT), -Mathf.Ceil((calcKx - Grid.b0) / Grid.RHOMBUS_HEIGHT), 0); // computing cell number
        return cell;
    }

    /// <summary>
    /// For example, cell (0,0) gives x1 0 and y1 0.9, so the result is (0, -0.9).
    /// </summary>
    public static Vector3 isoToScr(Vector3 point)
    {
        float x1 = Grid.RHOMBUS_HEIGHT * (point.x + point.y) / (Grid.ky - Grid.kx);
        float y1 = Grid.kx * x1 + (Grid.b0 + Grid.RHOMBUS_HEIGHT * point.x);
        return new Vector3(x1, -y1, 0);
    }

    public static bool cellOnGrid(int x, int y)
    { // position is correct
        // Valid cells run from 1 to 100 in x and from 1 to 73 in y; index 0 is rejected.
        return x > 0 && y > 0 && x < LOCATION_X_SIZE && y < LOCATION_Y_SIZE;
    }
}
