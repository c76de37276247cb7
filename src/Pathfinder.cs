/*
 * Searches the tile grid for a route between two standable tiles, best-first in A* style over
 * eight neighbours. The constructor makes a node per tile from map standability; FindPath
 * repeatedly closes the lowest-fCost node from the open list, scores its walkable, unclosed
 * neighbours and returns the route as a stack with the start on top, or null. Close and GetLowestF
 * work on the open and closed lists that FindPath resets on each call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pathfinder
{
    private Node[,] nodes;
    private List<Node> openList;
    private List<Node> closedList;
    private MapController map;


    /// <summary>
    /// gCost counts steps from the start, hCost estimates the rest; parent links lead back toward
    /// the start.
    /// </summary>
    private class Node
    {
        public Vector2Int pos;
        public bool walkable;
        public Node parent = null;

        public float gCost = 0, hCost = 0;
        public float fCost { get { return gCost + hCost; } }

        public Node(Vector2Int pos, bool walkable = true, Node parent = null) {
            this.pos = pos;
            this.walkable = walkable;
        }

        public override string ToString() {
            return "gCost: " + gCost + " | hCost: " + hCost + " | fCost: " + fCost + " | parent: " + parent + " | pos: " + pos;
        }
    }

    
    public Pathfinder(MapController map) {
        this.map = map;

        nodes = new Node[map.size.x, map.size.y];

        for(int x = 0; x < map.size.x; x++) {
            for (int y = 0; y < map.size.y; y++) {
                nodes[x, y] = new Node(new Vector2Int(x, y), map.TileStandable(new Vector2Int(x, y)));
            }
        }
    }


    public Stack<Vector2Int> FindPath(Vector2Int startPos, Vector2Int targetPos) {

        if (!map.TileStandable(startPos) || !map.TileStandable(targetPos)) return null;

        openList = new List<Node>();
        closedList = new List<Node>();

        openList.Add(nodes[startPos.x, startPos.y]);

        // Caps the search at 1000 expansions; past that, or once the open list is empty, the method
        // returns null.
        for (int i = 0; i < 1000; i++) {
            if (openList.Count == 0) return null;
            Node current = GetLowestF(openList);
            Close(current);

            if (current.pos == targetPos) {
                Stack<Vector2Int> path = new Stack<Vector2Int>();
                current = nodes[targetPos.x, targetPos.y];

                path.Push(current.pos);
                // Pushing each parent back from the target leaves the start on top, so pops follow
                // walking order.
                while (current.pos != startPos) {
                    path.Push(current.parent.pos);
                    current = current.parent;
                }

                return path;
            }

            List<Node> nextToCheck = new List<Node>();

            foreach(Vector2Int dir in new Vector2Int[] { Vector2Int.down, Vector2Int.up, Vector2Int.left, Vector2Int.right, new Vector2Int(-1, -1), new Vector2Int(-1, 1), new Vector2Int(1, -1), new Vector2Int(1, 1) }) {
                Vector2Int check = current.pos + dir;

                if(check.x >= 0 && check.x <= map.size.x - 1 && check.y >= 0 && check.y <= map.size.y - 1) {
                    nodes[check.x, check.y].walkable = map.TileStandable(check);
                    if (!nodes[check.x, check.y].walkable) continue;

                    if(closedList.Contains(nodes[check.x, check.y])) continue;

                    nextToCheck.Add(nodes[check.x, check.y]);
                }
            }

            foreach(Node node in nextToCheck) {
                node.parent = current;
                node.gCost = current.gCost + 1;
                // Squared straight-line distance: node (2,3) toward target (5,7) scores 9 + 16 =
                // 25, while each step, diagonal or not, adds 1 to gCost.
                node.hCost = Mathf.Pow(node.pos.x - targetPos.x, 2) + Mathf.Pow(node.pos.y - targetPos.y, 2);

                openList.Add(node);
            }
        }

        return null;
    }

    /// <summary>
    /// Consumes the stack and sums Euclidean step lengths, so a diagonal counts about 1.414: (0,0)
    /// to (1,1) to (2,1) gives 2.414.
    /// </summary>
    public float totalCost(Stack<Vector2Int> path) {
        if(path.Count == 0) return 0;

        Vector2Int prev = path.Pop();
        float cost = 0;

        while (path.Count > 0) {
            Vector2Int next = path.Pop();
            cost += Mathf.Sqrt(Mathf.Pow(next.x - prev.x, 2) + Mathf.Pow(next.y - prev.y, 2));
            prev = next;
        }

        return cost;
    }

    private void Close(Node node) {
        openList.Remove(node);
        closedList.Add(node);
    }

    /// <summary>
    /// Linear scan; on equal fCost the earliest entry wins.
    /// </summary>
    private Node GetLowestF(List<Node> list) {
        int lowest = 0;

        for(int i = 0; i < list.Count; i++) {
            if (list[i].fCost < list[lowest].fCost) lowest = i;
        }

        return list[lowest];
    }
}
