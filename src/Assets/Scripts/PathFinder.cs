/*
 * A* search over an int[,] grid of cell codes, where only GROUND and BUILDING_AREA cells can be
 * walked. Find keeps the open and visited sets as plain lists and takes the open node with the
 * lowest F by a linear scan. It moves to eight neighbours, with limits on diagonals. The search
 * stops as soon as the goal cell enters the open list, and GetPath then follows parent links back
 * to the start. Find returns null when the goal never reaches the open list.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathFinder {
  
  public class Node
  {
    public int x;
    public int y;

    public int H;
    public int G;
    public PathFinder.Node parent;

    public Node(int x, int y, int G, Vector2 goal)
    {
      this.x = x;
      this.y = y;
      this.G = G;
      // H is the Manhattan distance scaled by 10. For example, from (2,3) to a goal at (5,1) it is
      // 10*(3+2)=50. Goal coordinates are truncated to int.
      this.H = H_MULTIPLYER * (Mathf.Abs(x - (int) goal.x) + Mathf.Abs(y - (int) goal.y));
    }

    public int F {
      get {
        return this.G + this.H;
      }
    }
  }
  /// <summary>
  /// A straight step costs 10 and a diagonal step costs 14, which is close to 10 times the square
  /// root of 2, so costs stay in integers.
  /// </summary>
  public static int DIRECT_G = 10;
  public static int DIAGONAL_G = 14;
  public static int H_MULTIPLYER = 10;

  public static List<PathFinder.Node> Find(Vector2 start, Vector2 goal, int[,] map)
    {
      // The start node has G 0 and no parent, so the parent walk in GetPath ends on it.
      PathFinder.Node startNode = new PathFinder.Node((int) start.x, (int) start.y, 0, goal);
      List<PathFinder.Node> nodesOpen = new List<PathFinder.Node>();
      List<PathFinder.Node> nodesAlreadyVisited = new List<PathFinder.Node>();
      nodesOpen.Add(startNode);
      while (nodesOpen.Count > 0)
      {
        PathFinder.Node currentNode = PathFinder.GetNodeWithMinimalF(nodesOpen);
        nodesOpen.Remove(currentNode);
        nodesAlreadyVisited.Add(currentNode);
        List<PathFinder.Node> neigbourNodes = PathFinder.GetNeigbourNodes(currentNode, goal, map);
        foreach (PathFinder.Node node in neigbourNodes)
        {
          // GetNeigbourNodes does not test whether the neighbour cell itself is walkable, so that
          // test is made here, together with skipping cells that are already visited.
          if (PathFinder.GetNodeWithCoord(node.x, node.y, nodesAlreadyVisited) != null || !PathFinder.CanWalk(node.x, node.y, map))
            continue;
          if (PathFinder.GetNodeWithCoord(node.x, node.y, nodesOpen) == null)
          {
            node.parent = currentNode;
            // This replaces the single-step cost given to the constructor with the cumulative cost
            // from the start.
            node.G = PathFinder.CalculateG(currentNode, node);
            nodesOpen.Add(node);
          }
          else if (PathFinder.CalculateG(currentNode, node) < PathFinder.GetNodeWithCoord(node.x, node.y, nodesOpen).G)
          {
            PathFinder.GetNodeWithCoord(node.x, node.y, nodesOpen).parent = currentNode;
            PathFinder.GetNodeWithCoord(node.x, node.y, nodesOpen).G = PathFinder.CalculateG(currentNode, node);
          }
        }
        // The loop ends when the goal is added to the open list, before the goal is expanded.
        if (PathFinder.GetNodeWithCoord((int) goal.x, (int) goal.y, nodesOpen) != null)
          break;
      }
      return PathFinder.GetPath(start, goal, nodesOpen);
    }

  private static List<PathFinder.Node> GetPath(Vector2 start, Vector2 goal, List<PathFinder.Node> open)
  {
    List<PathFinder.Node> path = new List<PathFinder.Node>();
    // When the start and the goal are the same cell, the start node sits in the visited list and
    // is never added to open, so this lookup returns null.
    PathFinder.Node node = PathFinder.GetNodeWithCoord((int) goal.x, (int) goal.y, open);
    if (node == null)
      return null;
    PathFinder.Node pathNode = node;
    // The walk goes from the goal towards the start. The start node has no parent, so it is added
    // after the loop, and Reverse puts the path in start-to-goal order.
    for (; pathNode.parent != null; pathNode = pathNode.parent)
      path.Add(pathNode);
    path.Add(pathNode);
    path.Reverse();
    return path;
  }

  private static int CalculateG(PathFinder.Node parent, PathFinder.Node child)
    {
      // For example, a parent at (1,1) with G 20 gives a child at (2,2) a G of 34 and a child at
      // (2,1) a G of 30.
      return parent.G + (parent.x != child.x && parent.y != child.y ? PathFinder.DIAGONAL_G : PathFinder.DIRECT_G);
    }

  private static List<PathFinder.Node> GetNeigbourNodes(PathFinder.Node node, Vector2 goal, int[,] map)
    {
      List<PathFinder.Node> nodeList = new List<PathFinder.Node>();
      for (int x = node.x - 1; x <= node.x + 1; ++x)
      {
        for (int y = node.y - 1; y <= node.y + 1; ++y)
        {
          // Don't add self to neighbors.
          if (node.x == x && node.y == y)
            continue;
          // A diagonal cell is skipped when any of the four cells orthogonal to that diagonal cell
          // is blocked or off the map. For example, stepping from (5,5) to (6,6) checks (7,6),
          // (5,6), (6,7) and (6,5).
          if (node.x != x && node.y != y && (!PathFinder.CanWalk(x + 1, y, map) || !PathFinder.CanWalk(x - 1, y, map) || (!PathFinder.CanWalk(x, y + 1, map) || !PathFinder.CanWalk(x, y - 1, map))))
            continue;
          
          int G = x != node.x && y != node.y ? PathFinder.DIAGONAL_G : PathFinder.DIRECT_G;
          nodeList.Add(new PathFinder.Node(x, y, G, goal));
        }
      }
      return nodeList;
    }

  private static bool CanWalk(int x, int y, int[,] map)
    {
      // Bounds come from Grid.LOCATION_X_SIZE and Grid.LOCATION_Y_SIZE, not from the map array's
      // own lengths.
      if (x < 0 || x >= Grid.LOCATION_X_SIZE || (y < 0 || y >= Grid.LOCATION_Y_SIZE))
        return false;
      return map[x, y] == (int) PathFinding.GROUND || map[x, y] == (int) PathFinding.BUILDING_AREA;
    }

  private static PathFinder.Node GetNodeWithCoord(int x, int y, List<PathFinder.Node> nodeList)
  {
    using (List<PathFinder.Node>.Enumerator enumerator = nodeList.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        PathFinder.Node current = enumerator.Current;
        if (current.x == x && current.y == y)
          return current;
      }
    }
    return null;
  }

  private static bool IsGoal(int x, int y, Vector2 goal)
  {
    return x == (int) goal.x && y == (int) goal.y;
  }

  /// <summary>
  /// The caller must pass a non-empty list, because open[0] is read first; Find calls this only
  /// while Count is greater than 0. When several nodes share the lowest F, the earliest one in the
  /// list wins.
  /// </summary>
  private static PathFinder.Node GetNodeWithMinimalF(List<PathFinder.Node> open)
  {
    PathFinder.Node node = open[0];
    using (List<PathFinder.Node>.Enumerator enumerator = open.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        PathFinder.Node current = enumerator.Current;
        if (current.F < node.F)
          node = current;
      }
    }
    return node;
  }
}
