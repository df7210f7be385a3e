/*
 * Moves the girl along a path of grid cells. WalkTo asks PathFinder for a route over the
 * location's girl map, drops the starting cell and turns her toward the end; Update glides her
 * toward the next cell each frame, updating isoPosition when she reaches it and her draw depth on
 * every moving frame. MoveToFreePlace puts her on the nearest walkable cell, and
 * MoveIfOnBlockedPlace uses it or plans again to the kept goal after the map changes.
 */
using System.Collections.Generic;
using UnityEngine;

// The farm girl walking the map: she stands in the grid layer like the buildings and walks cell by cell
// over the location's girl map along the path PathFinder finds
public class Girl : MonoBehaviour
{
    public float speed = 1.5f;
    public Vector2 isoPosition;

    private Vector2 _goal;
    private List<PathFinder.Node> _path = new List<PathFinder.Node>();
    private DepthPositioner _depthPositioner;

    void Awake()
    {
        _depthPositioner = GetComponent<DepthPositioner>();
    }

    void Update()
    {
        if (_path.Count == 0)
        {
            return;
        }

        // The path is in cells: isoToScr turns the next one into the local position she moves
        // toward, by at most speed times the frame time.
        Vector2 target = Grid.isoToScr(new Vector2(_path[0].x, _path[0].y));
        Vector2 newPosition = Vector2.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
        transform.localPosition = new Vector3(newPosition.x, newPosition.y, transform.localPosition.z);

        // MoveTowards lands exactly on the target once the step reaches it, so the epsilon test
        // then pops the cell.
        if (Helpers.Vector2Equal(transform.localPosition, target))
        {
            isoPosition = new Vector2(_path[0].x, _path[0].y);
            _path.RemoveAt(0);
        }

        _depthPositioner.updatePositions();
    }

    public bool IsWalking
    {
        get { return _path.Count > 0; }
    }

    // stand on the walkable cell nearest to the position
    public void MoveToFreePlace(Vector2 position)
    {
        StopWalking();

        int positionX = (int)position.x;
        int positionY = (int)position.y;

        // Searches square rings of growing radius: for (5,5), radius 0 tries (5,5) and radius 1
        // its eight neighbours, column by column. If no walkable cell is found she stays where she
        // is, with her path cleared.
        for (int radius = 0; radius < Grid.LOCATION_X_SIZE; radius++)
        {
            for (int x = positionX - radius; x <= positionX + radius; x++)
            {
                for (int y = positionY - radius; y <= positionY + radius; y++)
                {
                    if (Mathf.Max(Mathf.Abs(x - positionX), Mathf.Abs(y - positionY)) == radius && CanWalk(x, y))
                    {
                        isoPosition = new Vector2(x, y);
                        Vector2 screenPosition = Grid.isoToScr(isoPosition);
                        transform.localPosition = new Vector3(screenPosition.x, screenPosition.y, transform.localPosition.z);
                        _depthPositioner.updatePositions();
                        return;
                    }
                }
            }
        }
    }

    public void WalkTo(Vector2 goal)
    {
        List<PathFinder.Node> path = PathFinder.Find(isoPosition, goal, GameManager.instance.location.girlMap);
        if (path == null)
        {
            return;
        }

        path.RemoveAt(0); // the cell she stands on
        _goal = goal;
        _path = path;

        if (_path.Count > 0)
        {
            // Mirrors her horizontally: the sign is +1 when the last cell's x+y is below hers,
            // else -1; from (3,3) to (1,2), 3 < 6 gives +1.
            int scaleX = _path[_path.Count - 1].x + _path[_path.Count - 1].y < isoPosition.x + isoPosition.y ? 1 : -1;
            transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * scaleX, transform.localScale.y, transform.localScale.z);
        }
    }

    public void StopWalking()
    {
        _path.Clear();
    }

    // a building was put where she stands or walks
    public void MoveIfOnBlockedPlace()
    {
        if (!CanWalk((int)isoPosition.x, (int)isoPosition.y))
        {
            MoveToFreePlace(isoPosition);
        }
        else if (IsWalking)
        {
            WalkTo(_goal);
        }
    }

    private bool CanWalk(int x, int y)
    {
        if (x < 0 || x >= Grid.LOCATION_X_SIZE || y < 0 || y >= Grid.LOCATION_Y_SIZE)
        {
            return false;
        }

        int cell = GameManager.instance.location.girlMap[x, y];
        return cell == (int)PathFinding.GROUND || cell == (int)PathFinding.BUILDING_AREA;
    }
}
