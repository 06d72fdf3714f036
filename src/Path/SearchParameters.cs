namespace Telvirio.Path
{
    /// <summary>
    /// A search from start to end over a map where true is free
    /// </summary>
    public class SearchParameters
    {
        public Point StartLocation;
        public Point EndLocation;
        /// <summary>
        /// Indexed [x, y]: dimension 0 is the width and dimension 1 the height, as PathFinder reads
        /// it.
        /// </summary>
        public bool[,] Map;

        public SearchParameters(Point startLocation, Point endLocation, bool[,] map)
        {
            StartLocation = startLocation;
            EndLocation = endLocation;
            Map = map;
        }
    }
}
