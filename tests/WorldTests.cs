/*
 * Tests of play in the village: entering, walking, fighting, the command menu, the inventory, the
 * status pages, the key's target, zoom, leaving and dying. Each drives the shared game with taps,
 * drags and keys. It then checks the game's state, the commands the server logged after a mark,
 * and the colours on the screen. The injected fixture gives the last test the server process,
 * which it stops, resumes, kills and starts again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using JalsaTor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;
using static TelvirioTests.GameFixture;
using static TelvirioTests.Play;

namespace TelvirioTests
{
	// Playing in the world, each test with a new knight in a fresh village (start (20,15);
	// Old Tomas (17,13), the sign (22,12), an apple (18,17), the key (6,18), the giant rat near (25,24))
	[Collection("game")]
	public class WorldTests
	{
		/// <summary>
		/// Kept for the server process, which only the connection test uses.
		/// </summary>
		readonly GameFixture fixture;

		public WorldTests(GameFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void EnteringShowsTheAreaThePlayerAndItsStatus()
		{
			NewPlayer();
			Assert.Equal(new Point(20, 15), Where());
			Assert.Equal("Village of Talar", Output.mainarea.DisplayName);
			Assert.Equal("24/24", Me.hp);
			Assert.Equal("60", Me.money);
			Assert.Equal("1", Me.getLevel());
			Assert.Contains(Echo(), l => l.Contains("Welcome"));
			// The player's tile is seen more than the tile four to the right, and a tile ten rows
			// up is not seen at all.
			Assert.True(Output.mainarea.getVisualXY(20, 15) > Output.mainarea.getVisualXY(24, 15));
			Assert.Equal(0, Output.mainarea.getVisualXY(20, 5));
			// The seen map is indexed x + y * 40, so the sign at (22,12) is entry 502.
			Assert.Equal(1, Output.mainarea.groundXYSeen[22 + 12 * 40]);
			Assert.Equal("Old Tomas", Output.mainarea.getHP(17, 13).Single().value);
			Assert.Contains(Output.inventoryareas, g => g.Screentype == Ground.GROUNDTYPE_PEINVENTORY);
			Assert.Equal(new Rectangle(96, 96, 48, 48), Output.getPicture(66));

			Shot shot = new Shot();
			Point me = OnScreen(20, 15);
			// A 40 px square around the middle of the player's tile must show the player's
			// placeholder colour.
			Assert.True(shot.Has(new Rectangle(me.X - 20, me.Y - 20, 40, 40), ColourOf("graphics/picturemasked48")), "the player");
			Assert.True(shot.Has(new Rectangle(600, 10, 120, 30), ColourOf("graphics/icons/icon_heart")), "the health");
		}

		[Fact]
		public void TappingTheMapWalksAroundWhatBlocks()
		{
			NewPlayer();
			int top = Field<int>(Output, "mainareatop");
			Point to = OnScreen(21, 17);
			string keys = Output.getPath(new GestureSample(GestureType.Tap, TimeSpan.Zero, new Vector2(to.X, to.Y), Vector2.Zero, Vector2.Zero, Vector2.Zero));
			// The tile (21,17) is one right and two down of the start and takes two steps,
			// accepted in either order.
			Assert.True(keys == "\"(" || keys == "(\"", keys);

			int mark = Mark();
			TapTile(20, 18);
			// The target is marked with the movement picture at once, before the walk begins.
			Assert.Equal(TelvirioGameOutput.PICTURE_MOVEMENT, Output.mainarea.getTopItem(20, 18).picture);
			Until(() => Where() == new Point(20, 18), 20);
			ServerGot(mark, "ke(");
			// Walking three rows down scrolls the view, so its top row grows by 3.
			Assert.Equal(top + 3, Field<int>(Output, "mainareatop"));

			// the sign blocks: the way to the tile behind it goes round
			WalkTo(22, 13);
			Point behind = OnScreen(22, 11);
			// The sign at (22,12) blocks the two-step way from (22,13) to (22,11), so the path
			// round it has four steps.
			Assert.Equal(4, Output.getPath(new GestureSample(GestureType.Tap, TimeSpan.Zero, new Vector2(behind.X, behind.Y), Vector2.Zero, Vector2.Zero, Vector2.Zero)).Length);
		}

		[Fact]
		public void AttackModeHitsTheMonster()
		{
			NewPlayer();
			WalkTo(20, 20);
			WalkTo(22, 22);
			// Picture 110 is searched around the player until it is on one of the eight
			// neighbouring tiles or the same one.
			Until(() => Find(110) != null && Math.Abs(Find(110).Value.X - Where().X) <= 1 && Math.Abs(Find(110).Value.Y - Where().Y) <= 1, 30);
			// Icon 3 switches to attack mode, so the next tap on the rat attacks it instead of
			// walking.
			TapIcon(3);
			Until(() => Field<int>(Output, "selecteditem") == TelvirioGameOutput.SELECTED_ITEM_ATTACK);
			int mark = Mark();
			Point rat = Find(110).Value;
			TapTile(rat.X, rat.Y);
			ServerGot(mark, "keA");
			Until(() => Output.mainarea.getHP(rat.X, rat.Y) != null && Output.mainarea.getHP(rat.X, rat.Y).Any(t => t.health != -1 && t.health != Ground.NOMOVEMENT) || ConsoleText.ToString().Contains("wearsword"));
		}

		[Fact]
		public void TappingAThingShowsItsCommandsAndExamines()
		{
			NewPlayer();
			int mark = Mark();
			TapTile(22, 12);
			Until(() => Output.getCommandMenu() != 0 && Output.getCommandObjectName() == "Sign");
			// The server log shows the look command with three-digit coordinates, 22 as 022 and 12
			// as 012.
			ServerGot(mark, "lc 022012");
			Assert.Equal("ETU", Output.getActionCommands());
			Shot shot = new Shot();
			// The examine icon is drawn tinted light grey in the left menu, between jokertoppos
			// and iconsypos.
			Assert.True(shot.Has(new Rectangle(0, Field<int>(Output, "jokertoppos"), 180, Field<int>(Output, "iconsypos") - Field<int>(Output, "jokertoppos")), Tint(ColourOf("graphics/icons/icon_examine"), Color.LightGray)), "the examine icon");

			TapCommand(0);
			ServerGot(mark, "keE  22 12");
			Until(() => Echo().Any(l => l.Contains("A sign.")));
		}

		[Fact]
		public void ThingsAreDraggedIntoTheInventoryAndShownOnTheTorso()
		{
			NewPlayer();
			WalkTo(19, 16);
			Ground inventory = Output.inventoryareas.Last();
			Point apple = OnScreen(18, 17);
			int mark = Mark();
			// The apple at (18,17) is next to the player at (19,16) and is dragged onto the
			// inventory at the right edge.
			Drag(apple.X, apple.Y, 650, 800);
			ServerGot(mark, "KEM");
			// Waits for the apple's picture 206 in any inventory slot of columns 0 to 8 and rows 1
			// to 5.
			Until(() => Enumerable.Range(0, 9).Any(x => Enumerable.Range(1, 5).Any(y => inventory.getTopItem(x, y).picture == 206)));

			TapIcon(4);
			Until(() => Output.showFullInventory());
			Shot shot = new Shot();
			Assert.True(shot.Has(new Rectangle(300, 200, 120, 300), ColourOf("graphics/paintings/torso")), "the torso");
			// Icon 4 toggles the full inventory, so a second tap closes it.
			TapIcon(4);
			Until(() => !Output.showFullInventory());
		}

		[Fact]
		public void StatusHelpAndMapPages()
		{
			NewPlayer();
			Rectangle status = Field<Rectangle>(Output, "statusrect");
			Tap(status.X + 10, status.Y + 10);
			Until(() => Output.getIsShowingtatusPage() == TelvirioGameOutput.InfoState.STATUS);
			// the map of the seen tiles, laid out as showInfo lays it out: the player's tile and the road above
			// it are seen and drawn, a tile of the seen box out of sight is not
			Ground map = Output.mainarea;
			int width = map.maxseenx - map.minseenx + 1, height = map.maxseeny - map.minseeny + 1;
			int yp = TelvirioGameOutput.talkformtop + 60 + 17 * TelvirioGameOutput.normaltext.LineSpacing;
			// The map tile size fits the seen width into the screen less 100 px, e.g. 20 tiles on
			// 720 px give 31; when the height left below yp is smaller, size is set by the height
			// and the map is centred.
			int size = (Output.screenwidth - 100) / width, xp = 50;
			if ((Output.screenheight - yp - 10) / height < size)
			{
				size = (Output.screenheight - yp - 10) / height;
				xp = (Output.screenwidth - width * size) / 2;
			}
			// Only the middle half of a map tile, a third in from its corner, is checked, away
			// from its edges.
			Func<int, int, Rectangle> tile = (x, y) => new Rectangle((x - map.minseenx) * size + xp + size / 3, (y - map.minseeny) * size + yp + size / 3, size / 2, size / 2);
			// The first unseen tile, row by row from the top of the seen box.
			Point unseen = Enumerable.Range(map.minseeny, height).SelectMany(y => Enumerable.Range(map.minseenx, width).Select(x => new Point(x, y))).First(p => map.groundXYSeen[p.X + p.Y * 40] == 0);
			Shot shot = new Shot();
			Assert.True(shot.Has(tile(20, 15), ColourOf("graphics/picturemasked48")), "the player's tile on the map");
			Assert.True(shot.Has(tile(20, 14), ColourOf("graphics/picturenomask48")), "the road above");
			Assert.True(shot.Has(tile(unseen.X, unseen.Y), ColourOf("graphics/statuspage/emptyscroll")), "a tile out of sight");

			Tap(Field<Rectangle>(Output, "helprectangle"));
			Until(() => Output.getIsShowingtatusPage() == TelvirioGameOutput.InfoState.HELP);
			Assert.True(new Shot().Has(new Rectangle(300, 600, 100, 100), ColourOf("graphics/statuspage/help")), "the help page");
			// A tap in the middle goes back from help to status, and the next closes the pages.
			Tap(360, 600);
			Until(() => Output.getIsShowingtatusPage() == TelvirioGameOutput.InfoState.STATUS);
			Tap(360, 600);
			Until(() => Output.getIsShowingtatusPage() == TelvirioGameOutput.InfoState.NONE);
		}

		[Fact]
		public void TheKeyAsksForATargetThatCanBeCancelled()
		{
			NewPlayer();
			WalkTo(16, 17);
			WalkTo(11, 18);
			WalkTo(7, 18);
			// Row 6 is get, on the key at (6,18), which lands in inventory column 0.
			Command(6, 18, 6);
			Ground inventory = Output.inventoryareas.Last();
			Until(() => Enumerable.Range(1, 5).Any(y => inventory.getTopItem(0, y).picture == 207));
			int row = Enumerable.Range(1, 5).First(y => inventory.getTopItem(0, y).picture == 207);

			int mark = Mark();
			// Taps the middle of the key's slot at the right edge of the screen, with its row
			// moved up by the inventory's yposdelta scroll.
			Tap(Output.screenwidth - TelvirioGameOutput.origspritesize / 2, row * TelvirioGameOutput.origspritesize - inventory.yposdelta + TelvirioGameOutput.origspritesize / 2);
			Until(() => Output.getCommandMenu() != 0 && Output.getCommandObjectName() == "Key");
			// Row 5 is use, which asks for a target instead of acting at once.
			TapCommand(5);
			Until(() => TelvirioGameOutput.showgetcoordinates);
			Assert.True(new Shot().Has(new Rectangle(50, Output.screenheight - 120, 300, 100), Color.Wheat), "Select Target");

			Tap(Field<Rectangle>(Output, "cancel_getCoordinates"));
			Until(() => !TelvirioGameOutput.showgetcoordinates);
			// the server's log shows the escape as '.'
			ServerGot(mark, "ke.");
		}

		[Fact]
		public void TheMouseWheelPinchesAndSendsTheNewScreenSize()
		{
			NewPlayer();
			int size = TelvirioGameOutput.spritesize;
			int mark = Mark();
			// Button 4 is the wheel turned up, which the game takes as a pinch that zooms in.
			Xdo("mousemove 360 500 click 4 sleep 0.5");
			Until(() => TelvirioGameOutput.spritesize > size);
			ServerGot(mark, "wh" + App.Game1.enInt(Output.ScreenXWidth()) + App.Game1.enInt(Output.ScreenYHeight()) + "A0000001");
			// Both the new screen size and the re command must reach the server.
			ServerGot(mark, "re  8A0000001");
		}

		[Fact]
		public void BackAsksToStopAndOkLeavesToTheTitle()
		{
			NewPlayer();
			Key("Escape");
			Until(() => Output.exitshown);
			Shot shot = new Shot();
			// The exit dialog draws the sign tinted beige, and its OK and cancel signs at 0.65
			// alpha over that.
			Color sign = Tint(ColourOf("graphics/talk/sign_oil"), Color.Beige);
			Assert.True(shot.Has(new Rectangle(50, 700, 20, 20), sign), "the dialog");
			Assert.True(shot.Has(Field<Rectangle>(Output, "exit_ok"), Blend(ColourOf("graphics/talk/ok_sign"), sign, 0.65f)), "OK");
			Assert.True(shot.Has(Field<Rectangle>(Output, "exit_cancel"), Blend(ColourOf("graphics/talk/cancel_sign"), sign, 0.65f)), "cancel");

			int mark = Mark();
			Tap(Field<Rectangle>(Output, "exit_ok"));
			Until(() => State == GamePage.GAMESTATE_APPSTARTED, 20);
			Until(() =>
			{
				// The log is read under its lock; a line ending " closed" after the mark shows the
				// connection was closed.
				lock (ServerLog)
					return ServerLog.Skip(mark).Any(l => l.EndsWith(" closed"));
			});
		}

		[Fact]
		public void TheMonsterKillsAPeasantAndOkReturnsToTheTitle()
		{
			// Occupation 3 is weak enough that the rat near (23,23) kills it while it stands
			// there.
			NewPlayer(3);
			WalkTo(20, 20);
			WalkTo(23, 23);
			Until(() => State == GamePage.GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED, 90);
			Assert.Contains("rat", Player.getKillReason().ToLower());
			Shot shot = new Shot();
			Assert.True(shot.Has(new Rectangle(620, 540, 40, 20), Tint(ColourOf("graphics/talk/sign_oil"), Color.Gray)), "the game over sign");
			Assert.True(shot.Has(new Rectangle(60, 700, 600, 200), ColourOf("graphics/paintings/died")), "the painting");

			Tap(Field<Rectangle>(Output, "died_ok"));
			Until(() => State == GamePage.GAMESTATE_APPSTARTED, 20);
			// After this death, OK returns to the title without autostart.
			Assert.False(App.Game1.autostart);
		}

		[Fact]
		public void AfterTheTutorialOkStartsANewGame()
		{
			NewPlayer(4);
			WalkTo(20, 20);
			WalkTo(22, 22);
			TapIcon(3);
			Until(() => Field<int>(Output, "selecteditem") == TelvirioGameOutput.SELECTED_ITEM_ATTACK);
			Until(() =>
			{
				// The rat is tapped again on each poll while it is next to the player, until the
				// player has died.
				Point? rat = Find(110);
				if (rat != null && Math.Abs(rat.Value.X - Where().X) <= 1 && Math.Abs(rat.Value.Y - Where().Y) <= 1)
					TapTile(rat.Value.X, rat.Value.Y);
				return State == GamePage.GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED;
			}, 90);
			Assert.True(Player.tutorialfinished);

			Tap(Field<Rectangle>(Output, "died_ok"));
			// After the tutorial, OK sets autostart, so the next touch on the title starts a new
			// game.
			Until(() => State == GamePage.GAMESTATE_APPSTARTED && App.Game1.autostart, 20);
			// the next touch anywhere plays on
			Tap(100, 1000);
			Until(() => State == GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER, 30);
		}

		[Fact]
		public void ASilentServerShowsTheSlowIconAndALostOneGoesToTheTitle()
		{
			NewPlayer();
			try
			{
				// SIGSTOP freezes the server with its socket still open, so the client sees no
				// answers instead of a closed connection.
				Process.Start("kill", "-STOP " + fixture.Server.Id).WaitForExit();
				Until(() => Output.slowconnection);
				Assert.True(new Shot().Has(new Rectangle(Output.screenwidth - 60, 100, 50, 50), ColourOf("graphics/icons/connection_problem")), "the slow connection icon");
			}
			finally
			{
				// Resumed even if the assertion fails, so the server does not stay frozen for the
				// later tests.
				Process.Start("kill", "-CONT " + fixture.Server.Id).WaitForExit();
			}
			Until(() => !Output.slowconnection);

			fixture.Server.Kill();
			Until(() => ConsoleText.ToString().Contains("Your connection to Talaria was lost!"));
			Until(() => State == GamePage.GAMESTATE_APPSTARTED, 20);
			// A new server is started for the later tests in the collection.
			fixture.StartServer();
		}
	}
}
