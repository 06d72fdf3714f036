using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JalsaTor;
using Microsoft.Xna.Framework;
using static TelvirioTests.GameFixture;

namespace TelvirioTests
{
	/// <summary>
	/// What a player does with the running game, through its window, and what the screen shows
	/// </summary>
	public static class Play
	{
		public static TelvirioGameOutput Output => App._game;
		public static int State => App.Game1.getGameState();
		public static Player Me => App.Game1.player;

		public static void ToTitle()
		{
			// A dead player has its own OK box instead of the exit box.
			if (State == GamePage.GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED)
				Tap(Field<Rectangle>(Output, "died_ok"));
			else if (State != GamePage.GAMESTATE_APPSTARTED)
			{
				// back closes the command menu, the pages and the inventory first
				for (int i = 0; i < 5 && !Output.exitshown; i++)
					Key("Escape");
				Tap(Field<Rectangle>(Output, "exit_ok"));
			}
			Until(() => State == GamePage.GAMESTATE_APPSTARTED && !Output.exitshown, 20);
		}

		/// <summary>
		/// A new account (a fresh install's) with a new player of the occupation (its row on "Choose your character")
		/// in a fresh world, the help page tapped away
		/// </summary>
		public static void NewPlayer(int occupation = 1)
		{
			ToTitle();
			// as on a fresh install: no seen tiles kept from before, no account
			System.IO.IsolatedStorage.IsolatedStorageFile storage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
			// Seen tiles are kept per area in files named visual_*.
			foreach (string seen in storage.GetFileNames("visual_*"))
				storage.DeleteFile(seen);
			App.Game1.accountname = "";
			TapPlay(() => State != GamePage.GAMESTATE_APPSTARTED);
			Until(() => State == GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER, 30);
			// the list on its sign is seen before a row is tapped, and Wixomil's text, which shows at once over its bottom, while it shows
			Color sign = ColourOf("graphics/talk/sign_oil");
			Until(() =>
			{
				Shot shot = new Shot();
				// Wixomil's box is drawn at 0.85 alpha over the sign, so it shows as that blend.
				return shot.Has(new Rectangle(45, 1000, 20, 200), sign) && (!GamePage.gameGuide.guideTextShown() || shot.Has(Field<Rectangle>(Output, "guiderectangle"), Blend(GameGuide.TYPE_INFO, sign, 0.85f)));
			});
			// Row centres are 240 pixels apart; occupation 2 gives y 790.
			Tap(360, 210 + occupation * 240 + 100, () => State != GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER);
			Until(() => State == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING && Me.exists && Output.mainarea != null && Output.mainarea.filename == "village" && Me.hp.Length > 0, 30);
			Settled();
			if (Output.getIsShowingtatusPage() != TelvirioGameOutput.InfoState.NONE)
			{
				Tap(360, 600, () => Output.getIsShowingtatusPage() == TelvirioGameOutput.InfoState.NONE);
			}
			GuideGone();
		}

		/// <summary>
		/// The view has scrolled to where the server put the screen's top left
		/// </summary>
		public static void Settled()
		{
			// The screen position is in pixels, the area's top left in tiles, hence the product.
			Until(() => TelvirioGameOutput.leftscreenpos == Field<int>(Output, "mainarealeft") * TelvirioGameOutput.spritesize && TelvirioGameOutput.topscreenpos == Field<int>(Output, "mainareatop") * TelvirioGameOutput.spritesize);
		}

		/// <summary>
		/// Taps PLAY, and again while the screen has not changed, if a change is given
		/// </summary>
		public static void TapPlay(Func<bool> changed = null)
		{
			// Without a change to wait for, the single tap counts as enough.
			Tap(360, (Field<int>(Output, "appstartedboxplaytop") + Field<int>(Output, "appstartedboxplaybottom")) / 2, changed ?? (() => true));
		}

		/// <summary>
		/// Wixomil's texts cover the bottom of the map and take its taps while they show
		/// </summary>
		public static void GuideGone()
		{
			Until(() => !GamePage.gameGuide.guideTextShown(), 40);
		}

		public static Point Where()
		{
			return Output.playerXY();
		}

		/// <summary>
		/// The screen position of the middle of an area tile
		/// </summary>
		public static Point OnScreen(int x, int y)
		{
			int s = TelvirioGameOutput.spritesize;
			// Wraps, so a tile across the area's seam from the top left still gets a position on
			// screen.
			int left = Output.mainarea.FixX(x - Field<int>(Output, "mainarealeft"));
			int top = Output.mainarea.FixY(y - Field<int>(Output, "mainareatop"));
			return new Point(left * s + s / 2, top * s + s / 2);
		}

		public static void TapTile(int x, int y)
		{
			Point p = OnScreen(x, y);
			Tap(p.X, p.Y);
		}

		public static void WalkTo(int x, int y)
		{
			GuideGone();
			TapTile(x, y);
			Until(() => Where() == new Point(x, y), 20);
			Settled();
		}

		/// <summary>
		/// Taps a thing on the map, which opens its command menu, and then the command's icon
		/// (its row in the menu from the bottom: 0 examine, 1 search, 2 sell, 3 buy, 4 talk, 5 use, 6 get or drop)
		/// </summary>
		public static void Command(int x, int y, int row)
		{
			GuideGone();
			TapTile(x, y);
			Until(() => Output.getCommandMenu() != 0 && Output.getCommandObjectName() != "");
			TapCommand(row);
		}

		public static void TapCommand(int row)
		{
			int iconsypos = Field<int>(Output, "iconsypos");
			float height = Field<Microsoft.Xna.Framework.Graphics.Texture2D>(Output, "shield_small").Height * 0.7f * Field<float>(Output, "leftmenuscale");
			// Rows count up from iconsypos: row 0 is half an icon height above it.
			Tap(60, (int)(iconsypos - (row + 0.5f) * height));
			Until(() => Output.getCommandMenu() == 0);
		}

		/// <summary>
		/// Taps one of the icons at the bottom (3 walk or attack, 4 inventory)
		/// </summary>
		public static void TapIcon(int index)
		{
			// On 720 pixels, index 4 taps at x 656.
			Tap(index * Output.screenwidth / 5 + 80, Field<int>(Output, "iconsypos") + 50);
		}

		/// <summary>
		/// Where a picture is on the map around the player, or null
		/// </summary>
		public static Point? Find(int picture)
		{
			Point me = Where();
			// Looks 5 tiles each way across and 9 up and down, and gives the first match from the
			// top.
			for (int dy = -9; dy <= 9; dy++)
				for (int dx = -5; dx <= 5; dx++)
					if (Output.mainarea.getTopItem(me.X + dx, me.Y + dy).picture == picture)
						return new Point(Output.mainarea.FixX(me.X + dx), Output.mainarea.FixY(me.Y + dy));
			return null;
		}

		/// <summary>
		/// The screen as the X server has it (xwd), read as colours
		/// </summary>
		public class Shot
		{
			readonly byte[] data;
			readonly int start;
			readonly int stride;

			public Shot()
			{
				// the frames since the change are drawn first
				System.Threading.Thread.Sleep(300);
				using (Process p = Process.Start(new ProcessStartInfo("xwd", "-root -silent") { RedirectStandardOutput = true }))
				{
					MemoryStream m = new MemoryStream();
					p.StandardOutput.BaseStream.CopyTo(m);
					p.WaitForExit();
					data = m.ToArray();
				}
				// xwd's header is big-endian 32-bit words. Word 0 is the header size, word 19 the
				// number of 12-byte colour entries that follow it, and word 12 the bytes per line.
				start = word(0) + word(19) * 12;
				stride = word(12);
			}

			int word(int i)
			{
				return data[i * 4] << 24 | data[i * 4 + 1] << 16 | data[i * 4 + 2] << 8 | data[i * 4 + 3];
			}

			public Color this[int x, int y]
			{
				get
				{
					int o = start + y * stride + x * 4;
					// Each pixel is 4 bytes, blue first.
					return new Color(data[o + 2], data[o + 1], data[o]);
				}
			}

			public bool Has(Rectangle area, Color c)
			{
				// Every second pixel both ways, so a patch one pixel wide can be missed.
				for (int y = area.Top; y < area.Bottom; y += 2)
					for (int x = area.Left; x < area.Right; x += 2)
						if (Near(this[x, y], c))
							return true;
				return false;
			}

			public static bool Near(Color a, Color b)
			{
				return Math.Abs(a.R - b.R) < 12 && Math.Abs(a.G - b.G) < 12 && Math.Abs(a.B - b.B) < 12;
			}
		}

		/// <summary>
		/// The colour of a placeholder picture (each is one plain colour): the first pixel of its PNG (8-bit RGBA)
		/// </summary>
		public static Color ColourOf(string asset)
		{
			byte[] png = File.ReadAllBytes(Path.Combine(Root, "src/Content", asset + ".png"));
			MemoryStream idat = new MemoryStream();
			// Chunks follow the 8-byte signature; each is length, type, data and CRC, so it takes
			// length + 12 bytes. All IDAT data is joined before inflating.
			for (int o = 8; o < png.Length; )
			{
				int length = png[o] << 24 | png[o + 1] << 16 | png[o + 2] << 8 | png[o + 3];
				if (png[o + 4] == 'I' && png[o + 5] == 'D' && png[o + 6] == 'A' && png[o + 7] == 'T')
					idat.Write(png, o + 8, length);
				o += length + 12;
			}
			idat.Position = 0;
			byte[] pixel = new byte[4];
			using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(idat, System.IO.Compression.CompressionMode.Decompress))
			{
				// Skips the first row's filter byte. With no pixel to its left or above, the first
				// pixel comes out unchanged under every filter type.
				z.ReadByte();
				z.ReadExactly(pixel, 0, 4);
			}
			return new Color(pixel[0], pixel[1], pixel[2]);
		}

		public static Color Tint(Color c, Color tint)
		{
			// Multiplies each channel; 200 tinted by 128 gives 100.
			return new Color(c.R * tint.R / 255, c.G * tint.G / 255, c.B * tint.B / 255);
		}

		/// <summary>
		/// A picture drawn at an alpha over another colour
		/// </summary>
		public static Color Blend(Color c, Color under, float alpha)
		{
			// For example, 255 over 0 at 0.85 gives 216.
			return new Color((int)(c.R * alpha + under.R * (1 - alpha)), (int)(c.G * alpha + under.G * (1 - alpha)), (int)(c.B * alpha + under.B * (1 - alpha)));
		}

		public static List<string> Echo()
		{
			List<string> echo = Field<List<string>>(Output, "echotexts");
			// The game adds to the list on its own thread, so it is copied under its lock.
			lock (echo)
				return new List<string>(echo);
		}
	}
}
