/*
 * Checks the path finder on small maps drawn as strings, '#' being a wall. One test needs a path
 * round a wall that never cuts a corner; the other needs no path when the end is walled in or is a
 * wall itself.
 */
using System.Collections.Generic;
using Telvirio.Path;
using Xunit;

namespace TelvirioTests
{
	public class PathFinderTests
	{
		/// <summary>
		/// The map is indexed [x, y], true meaning walkable.
		/// </summary>
		static bool[,] map(params string[] rows)
		{
			bool[,] m = new bool[rows[0].Length, rows.Length];
			for (int y = 0; y < rows.Length; y++)
				for (int x = 0; x < rows[0].Length; x++)
					m[x, y] = rows[y][x] != '#';
			return m;
		}

		[Fact]
		public void GoesAroundAWallWithoutCuttingItsCorner()
		{
			bool[,] m = map(
				"......",
				"..#...",
				"..#...",
				"......");
			List<Point> path = new PathFinder(new SearchParameters(new Point(1, 1), new Point(4, 1), m)).FindPath();

			Assert.Equal(new Point(4, 1), path[path.Count - 1]);
			Assert.DoesNotContain(new Point(1, 1), path);
			Point previous = new Point(1, 1);
			foreach (Point p in path)
			{
				Assert.True(m[p.X, p.Y]);
				Assert.True(m[p.X, previous.Y] && m[previous.X, p.Y], "cut the corner at " + p.X + "," + p.Y);
				previous = p;
			}
			// A shortest path is 1,0 2,0 3,0 4,1: a diagonal from 1,1 to 2,0 would cut the wall at
			// 2,1, while the last diagonal has both sides open.
			Assert.Equal(4, path.Count);
		}

		[Fact]
		public void NoPathWhenTheEndIsWalledInOrBlocked()
		{
			bool[,] m = map(
				".....",
				"...#.",
				"..#.#",
				"...#.");
			// 3,2 is walled on all four sides, and every diagonal into it would cut a corner; 3,1
			// is itself a wall.
			Assert.Empty(new PathFinder(new SearchParameters(new Point(0, 0), new Point(3, 2), m)).FindPath());
			Assert.Empty(new PathFinder(new SearchParameters(new Point(0, 0), new Point(3, 1), m)).FindPath());
		}
	}
}
