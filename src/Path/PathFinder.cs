/*
 * Finds a shortest walk on a boolean grid with A*. Nodes are made lazily, with the straight-line
 * distance to the end as H; the open list is scanned linearly for the lowest F, and each expanded
 * node is closed. Straight steps cost 1 and diagonals √2. Node states stay in the instance's array
 * between calls, so one PathFinder serves one search.
 */
using System;
using System.Collections.Generic;

namespace Telvirio.Path
{
    /// <summary>
    /// A* over the eight neighbours; a diagonal step does not cut the corner of a blocked tile
    /// </summary>
    public class PathFinder
    {
        /// <summary>
        /// Search state of one cell; F = G + H picks the next node to expand.
        /// </summary>
        class Node
        {
            public Point Location;
            public NodeState State = NodeState.Untested;
            public double G;
            public double H;
            public Node Parent;
            public double F { get { return G + H; } }
        }

        readonly SearchParameters searchParameters;
        readonly int width;
        readonly int height;
        readonly Node[,] nodes;

        public PathFinder(SearchParameters searchParameters)
        {
            this.searchParameters = searchParameters;
            // Map is indexed [x, y], so its first dimension is the width.
            width = searchParameters.Map.GetLength(0);
            height = searchParameters.Map.GetLength(1);
            nodes = new Node[width, height];
        }

        /// <summary>
        /// The steps from the start (left out) to the end, empty when there is no way
        /// </summary>
        public List<Point> FindPath()
        {
            List<Point> path = new List<Point>();
            Point start = searchParameters.StartLocation;
            Point end = searchParameters.EndLocation;
            // The start is only checked to be inside the map, while the end must also be free.
            if (!inside(start) || !inside(end) || !searchParameters.Map[end.X, end.Y])
                return path;

            List<Node> open = new List<Node>();
            Node first = node(start);
            first.State = NodeState.Open;
            open.Add(first);
            while (open.Count > 0)
            {
                // Linear scan for the lowest F; on ties the node added earliest stays.
                Node current = open[0];
                foreach (Node n in open)
                {
                    if (n.F < current.F)
                        current = n;
                }
                if (current.Location.X == end.X && current.Location.Y == end.Y)
                {
                    // Walks the parents back and inserts each at the front, so the start, which
                    // has no parent, is left out; when the start equals the end the list stays
                    // empty.
                    for (Node n = current; n.Parent != null; n = n.Parent)
                        path.Insert(0, n.Location);
                    return path;
                }
                open.Remove(current);
                current.State = NodeState.Closed;
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        Point p = new Point(current.Location.X + dx, current.Location.Y + dy);
                        if ((dx == 0 && dy == 0) || !walkable(p))
                            continue;
                        // Blocks a diagonal unless both side cells are free: from (0,0) to (1,1)
                        // with (1,0) blocked, the path is (0,1), (1,1).
                        if (dx != 0 && dy != 0 && (!walkable(new Point(p.X, current.Location.Y)) || !walkable(new Point(current.Location.X, p.Y))))
                            continue;
                        Node next = node(p);
                        if (next.State == NodeState.Closed)
                            continue;
                        double g = current.G + ((dx != 0 && dy != 0) ? Math.Sqrt(2) : 1);
                        // An open node is re-parented only when the new G is lower; closed nodes
                        // are never reopened.
                        if (next.State == NodeState.Untested || g < next.G)
                        {
                            next.G = g;
                            next.Parent = current;
                            if (next.State == NodeState.Untested)
                            {
                                next.State = NodeState.Open;
                                open.Add(next);
                            }
                        }
                    }
                }
            }
            return path;
        }

        bool inside(Point p)
        {
            return p.X >= 0 && p.Y >= 0 && p.X < width && p.Y < height;
        }

        bool walkable(Point p)
        {
            return inside(p) && searchParameters.Map[p.X, p.Y];
        }

        Node node(Point p)
        {
            if (nodes[p.X, p.Y] == null)
            {
                Point end = searchParameters.EndLocation;
                // H is the Euclidean distance, for example 5 from (0,0) to an end at (3,4).
                nodes[p.X, p.Y] = new Node { Location = p, H = Math.Sqrt((p.X - end.X) * (p.X - end.X) + (p.Y - end.Y) * (p.Y - end.Y)) };
            }
            return nodes[p.X, p.Y];
        }
    }
}
