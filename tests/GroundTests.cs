/*
 * Each test builds a bare area with the helper below and drives the client's Ground model
 * directly, with no fixture or running game. The tests then check the results through its getters
 * and its public arrays. Covered are picture stacks, wrapping coordinates, round lighting and seen
 * tiles, tap points, timed texts, and the seen-tile memory saved by area file name.
 */
using System.Collections.Generic;
using System.Threading;
using JalsaTor;
using Microsoft.Xna.Framework;
using Xunit;

namespace TelvirioTests
{
	// The rules of the client's area model that walking, drawing and the status map rest on
	public class GroundTests
	{
		/// <summary>
		/// All the per-tile arrays are sized width by height; groundXYSeen is flat and indexed x +
		/// y * width, as the tests read it (12 + 5 * 40 is tile 12,5 in a 40-wide area).
		/// </summary>
		static Ground area(int width, int height)
		{
			Ground g = new Ground();
			g.SetGroundWidthHeight(width, height);
			g.groundXY = new List<TPicture>[width, height];
			g.groundXYSeen = new byte[width * height];
			g.visualXY = new int[width, height];
			g.setTopLeftSet(true);
			return g;
		}

		[Fact]
		public void GroundStartsTheTileAfreshMasksStackAndRemoveTakesOne()
		{
			Ground g = area(10, 8);
			// The first flag false with picture 1, then true with 200 and 110, builds a stack
			// whose top is the last added picture.
			g.AddDP(3, 4, 1, false, false, false);
			g.AddDP(3, 4, 200, true, false, false);
			g.AddDP(3, 4, 110, true, false, false);
			Assert.Equal(110, g.getTopItem(3, 4).picture);

			// Removing 110 takes off just that picture, so 200 is on top again.
			g.removeDP(3, 4, 110);
			Assert.Equal(200, g.getTopItem(3, 4).picture);

			// Adding with the first flag false starts the tile afresh: only 2 is left, and the top
			// item then reads picture 0.
			g.AddDP(3, 4, 2, false, false, false);
			Assert.Equal(new[] { 2 }, g.getDP(3, 4).ConvertAll(p => p.picture));
			Assert.Equal(0, g.getTopItem(3, 4).picture);
		}

		[Fact]
		public void CoordinatesWrapRoundTheArea()
		{
			Ground g = area(10, 8);
			// In a width of 10, -1 wraps to 9; in a height of 8, 10 wraps to 2.
			Assert.Equal(9, g.FixX(-1));
			Assert.Equal(2, g.FixY(10));
			// Adding at -1,9 therefore lands on tile 9,1.
			g.AddDP(-1, 9, 200, true, false, false);
			Assert.Equal(200, g.getTopItem(9, 1).picture);
		}

		[Fact]
		public void CalcRoundLightsAndMarksWhatThePlayerSees()
		{
			Ground g = area(40, 30);
			g.DelayedCalcRound(10, 5, 3);

			// Light falls off from the centre: 10,5 is brighter than 12,5, and 13,5 (three steps)
			// is still lit while 14,5 is dark.
			Assert.True(g.getVisualXY(10, 5) > g.getVisualXY(12, 5));
			Assert.True(g.getVisualXY(13, 5) > 0);
			Assert.Equal(0, g.getVisualXY(14, 5));
			// 13,8 is three steps both ways yet dark, so the lit shape is round, not the full
			// square of radius 3.
			Assert.Equal(0, g.getVisualXY(13, 8));
			Assert.Equal(1, g.groundXYSeen[12 + 5 * 40]);
			Assert.Equal(0, g.groundXYSeen[14 + 5 * 40]);
			// The seen bounds still span the whole square: x 10-3 to 10+3 and y 5-3 to 5+3.
			Assert.Equal((7, 13, 2, 8), (g.minseenx, g.maxseenx, g.minseeny, g.maxseeny));

			// moving on: what left the view goes dark but stays seen
			g.DelayedCalcRound(20, 5, 3);
			Assert.Equal(0, g.getVisualXY(10, 5));
			Assert.Equal(1, g.groundXYSeen[10 + 5 * 40]);
			// Moving to 20,5 widens the seen bounds to 20+3 without shrinking them.
			Assert.Equal(23, g.maxseenx);
		}

		[Fact]
		public void DimTracesKeepWhatWasSeenDimmed()
		{
			Ground g = area(40, 30);
			g.SurroundLightType = Ground.DimTraces;
			g.DelayedCalcRound(10, 5, 3);
			int lit = g.getVisualXY(10, 5);
			g.DelayedCalcRound(20, 5, 3);
			// With DimTraces the tile left behind keeps some light, strictly between 1 and its lit
			// value minus one.
			Assert.InRange(g.getVisualXY(10, 5), 1, lit - 1);

			g.clearVisual(10, 5, 3);
			Assert.Equal(0, g.getVisualXY(10, 5));
		}

		[Fact]
		public void TapPointsAreKeptByTile()
		{
			Ground g = area(10, 8);
			g.AddPT(4, 2, 700, 1, 0);
			// Tile 14,2 wraps to 4,2 in a width of 10, so it finds the point just added.
			Assert.True(g.hasPT(14, 2));
			Assert.Equal(700, g.getPT(4, 2).picture);
			g.removePT(4, 2);
			Assert.False(g.hasPT(4, 2));
			g.AddPT(1, 1, 700, 1, 0);
			// clearPT drops every tap point, not only the one at 1,1.
			g.clearPT();
			Assert.Null(g.getPT(1, 1));
		}

		[Fact]
		public void RisingTextGoesAfterItsTimeAndHoverTextWhenErased()
		{
			Ground g = area(10, 8);
			g.AddText(TNoteImage.Texttype.TEXTVALUE, 2, 2, "-5", -1, Color.Red, null, null, 2);
			// The hover text stays put (NOMOVEMENT) and its textdeltay option becomes the -20 dy
			// checked below.
			g.AddText(TNoteImage.Texttype.HOVERTEXT, 3, 3, "Rat", Ground.NOMOVEMENT, Color.White, null, new Dictionary<string, string> { { "textdeltay", "-20" } }, 10);
			g.processText();
			Assert.Single(g.getHP(2, 2));
			Assert.Equal(-20f, g.getHP(3, 3)[0].dy);

			// After 300 ms the value text, given the shorter time of 2, is gone (getHP gives
			// null), while the hover text, given 10, stays.
			Thread.Sleep(300);
			g.processText();
			Assert.Null(g.getHP(2, 2));
			Assert.Single(g.getHP(3, 3));

			g.EraseText(3, 3);
			// EraseText leaves an empty list on the tile rather than null.
			Assert.Empty(g.getHP(3, 3));
		}

		[Fact]
		public void SeenTilesOutliveTheVisitAndHomesAreForgotten()
		{
			Ground village = area(40, 30);
			village.filename = "test village";
			// Radius 2 around 10,5 gives the seen x bounds 8 to 12 that the reloaded area must
			// show.
			village.DelayedCalcRound(10, 5, 2);
			village.SaveVisual();
			Ground home = area(40, 30);
			home.filename = "test mage home";
			home.DelayedCalcRound(10, 5, 2);
			home.SaveVisual();

			Ground again = area(40, 30);
			again.filename = "test village";
			again.LoadVisual();
			Assert.Equal(1, again.groundXYSeen[10 + 5 * 40]);
			Assert.Equal((8, 12), (again.minseenx, again.maxseenx));

			// deleteHome forgets the saved tiles of the area named as a home here, while the
			// village's saved tiles survive.
			Ground.deleteHome();
			Ground homeagain = area(40, 30);
			homeagain.filename = "test mage home";
			homeagain.LoadVisual();
			Assert.Equal(0, homeagain.groundXYSeen[10 + 5 * 40]);
			Ground villageagain = area(40, 30);
			villageagain.filename = "test village";
			villageagain.LoadVisual();
			Assert.Equal(1, villageagain.groundXYSeen[10 + 5 * 40]);
		}
	}
}
