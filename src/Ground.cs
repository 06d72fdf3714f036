using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalsaTor
{
	/// <summary>
	/// The client's model of an area: the world map, the player's inventory or a chest.
	/// Areas wrap round: a coordinate past an edge is on the other side.
	/// </summary>
	public class Ground
	{
		public const char GROUNDTYPE_GAMEAREA = 'A';
		public const char GROUNDTYPE_PEINVENTORY = 'I';
		public const char GROUNDTYPE_CHESTINVENTORY = 'C';
		/// <summary>health of a text that does not move and has no health bar</summary>
		public const int NOMOVEMENT = -2;
		/// <summary>light type: what was seen stays as a dim trace</summary>
		public const int DimTraces = 1;
		const int DIMTRACE = 60;
		const string VISUALFILEPREFIX = "visual_";

		public class TPlayerTapData
		{
			public int picture;
			public int episode;
			public int episodenow;
		}

		int width;
		int height;

		public string identifier;
		public string filename;
		public string DisplayName;
		public string SurroundName;
		public int SurroundVisualDistance;
		public int SurroundLightType;
		public int GroundType;
		public char Screentype = GROUNDTYPE_GAMEAREA;

		public List<TPicture>[,] groundXY;
		public byte[] groundXYSeen;
		public int[,] visualXY;
		public bool fvisualinuse = false;
		public readonly object visuallock = new object();
		public int minseenx, maxseenx, minseeny, maxseeny;
		bool anyseen = false;

		/// <summary>the screen's top left in area coordinates</summary>
		public int GroundLeft;
		public int GroundTop;
		public int DisplayWidth;
		public int DisplayHeight;
		public bool Canresize = true;
		public bool topleftset = false;

		// inventory layout
		public int xposdelta;
		public int yposdelta;
		public int xposend;
		public int yposend;
		public int starty;

		bool hadlastcalc = false;
		int lastcalcx, lastcalcy, lastcalcdistance;

		readonly Dictionary<int, TPlayerTapData> tappoints = new Dictionary<int, TPlayerTapData>();
		readonly Dictionary<int, List<TNoteImage>> texts = new Dictionary<int, List<TNoteImage>>();

		public void SetGroundWidthHeight(int w, int h)
		{
			width = w;
			height = h;
		}

		public int getWidth()
		{
			return width;
		}

		public int getHeight()
		{
			return height;
		}

		public int FixX(int x)
		{
			if (width <= 0)
				return x;
			return ((x % width) + width) % width;
		}

		public int FixY(int y)
		{
			if (height <= 0)
				return y;
			return ((y % height) + height) % height;
		}

		public void setTopLeftSet(bool value)
		{
			topleftset = value;
		}

		/// <summary>
		/// A picture without mask is the tile's ground and starts the tile afresh; masked pictures stack on it
		/// </summary>
		public void AddDP(int x, int y, int picture, bool mask, bool trans, bool allways)
		{
			if (groundXY == null)
				return;
			TPicture p = new TPicture();
			p.picture = picture;
			p.mask = mask;
			p.trans = trans;
			p.allways = allways;
			x = FixX(x);
			y = FixY(y);
			if (!mask)
			{
				groundXY[x, y] = new List<TPicture> { p };
				return;
			}
			List<TPicture> list = getDP(x, y);
			lock (list)
			{
				list.Add(p);
			}
		}

		public void removeDP(int x, int y, int picture)
		{
			List<TPicture> list = getDP(x, y);
			lock (list)
			{
				int i = list.FindLastIndex(p => p.picture == picture);
				if (i >= 0)
					list.RemoveAt(i);
			}
		}

		/// <summary>
		/// The pictures of a tile, ground first; lock the list while reading it
		/// </summary>
		public List<TPicture> getDP(int x, int y)
		{
			if (groundXY == null)
				return new List<TPicture>();
			x = FixX(x);
			y = FixY(y);
			List<TPicture> list = groundXY[x, y];
			if (list == null)
			{
				lock (groundXY)
				{
					if (groundXY[x, y] == null)
						groundXY[x, y] = new List<TPicture>();
					list = groundXY[x, y];
				}
			}
			return list;
		}

		/// <summary>
		/// The top masked picture of a tile, or one with picture 0
		/// </summary>
		public TPicture getTopItem(int x, int y)
		{
			List<TPicture> list = getDP(x, y);
			lock (list)
			{
				for (int i = list.Count - 1; i >= 0; i--)
				{
					if (list[i].mask)
						return list[i];
				}
			}
			return new TPicture();
		}

		public int getVisualXY(int x, int y)
		{
			if (visualXY == null)
				return 0;
			return visualXY[FixX(x), FixY(y)];
		}

		/// <summary>
		/// Works out what the player at (x, y) sees within the visual distance: its light by the distance,
		/// and marks it seen. What left the view goes dark, or stays as a dim trace where the light type says so.
		/// </summary>
		public void DelayedCalcRound(int x, int y, int distance)
		{
			// nothing is seen before the server has said where the screen is
			if (visualXY == null || groundXYSeen == null || !topleftset)
				return;
			x = FixX(x);
			y = FixY(y);
			if (hadlastcalc && x == lastcalcx && y == lastcalcy && distance == lastcalcdistance)
				return;
			lock (visuallock)
			{
				if (hadlastcalc)
				{
					forRound(lastcalcx, lastcalcy, lastcalcdistance, (tx, ty, d) =>
					{
						visualXY[tx, ty] = SurroundLightType == DimTraces ? Math.Min(visualXY[tx, ty], DIMTRACE) : 0;
					});
				}
				forRound(x, y, distance, (tx, ty, d) =>
				{
					visualXY[tx, ty] = 255 - (int)(155 * d / Math.Max(distance, 1));
					markSeen(tx, ty);
				});
			}
			hadlastcalc = true;
			lastcalcx = x;
			lastcalcy = y;
			lastcalcdistance = distance;
		}

		void forRound(int x, int y, int distance, Action<int, int, double> action)
		{
			for (int dy = -distance; dy <= distance; dy++)
			{
				for (int dx = -distance; dx <= distance; dx++)
				{
					double d = Math.Sqrt(dx * dx + dy * dy);
					if (d <= distance)
						action(FixX(x + dx), FixY(y + dy), d);
				}
			}
		}

		void markSeen(int x, int y)
		{
			groundXYSeen[x + y * width] = 1;
			if (!anyseen)
			{
				minseenx = maxseenx = x;
				minseeny = maxseeny = y;
				anyseen = true;
			}
			minseenx = Math.Min(minseenx, x);
			maxseenx = Math.Max(maxseenx, x);
			minseeny = Math.Min(minseeny, y);
			maxseeny = Math.Max(maxseeny, y);
		}

		public void clearlastCalcRound()
		{
			hadlastcalc = false;
		}

		public void clearVisual()
		{
			if (visualXY == null)
				return;
			lock (visuallock)
			{
				Array.Clear(visualXY, 0, visualXY.Length);
			}
		}

		public void clearVisual(int x, int y, int radius)
		{
			if (visualXY == null)
				return;
			lock (visuallock)
			{
				forRound(FixX(x), FixY(y), radius, (tx, ty, d) => visualXY[tx, ty] = 0);
			}
		}

		static string visualFileName(string areafilename)
		{
			return VISUALFILEPREFIX + Uri.EscapeDataString(areafilename.ToLower()) + ".dat";
		}

		/// <summary>
		/// Keeps the area's seen tiles in the app's storage
		/// </summary>
		public void SaveVisual()
		{
			if (groundXYSeen == null || string.IsNullOrEmpty(filename))
				return;
			try
			{
				IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
				using (BinaryWriter w = new BinaryWriter(storage.CreateFile(visualFileName(filename))))
				{
					w.Write(width);
					w.Write(height);
					w.Write(groundXYSeen);
				}
			}
			catch (Exception e)
			{
				Console.Write(e.StackTrace);
			}
		}

		public void LoadVisual()
		{
			if (groundXYSeen == null || string.IsNullOrEmpty(filename))
				return;
			try
			{
				IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
				if (!storage.FileExists(visualFileName(filename)))
					return;
				using (BinaryReader r = new BinaryReader(storage.OpenFile(visualFileName(filename), FileMode.Open)))
				{
					if (r.ReadInt32() != width || r.ReadInt32() != height)
						return;
					byte[] seen = r.ReadBytes(width * height);
					for (int i = 0; i < seen.Length; i++)
					{
						if (seen[i] != 0)
							markSeen(i % width, i / width);
					}
				}
			}
			catch (Exception e)
			{
				Console.Write(e.StackTrace);
			}
		}

		/// <summary>
		/// Forgets the seen tiles of the player's home areas
		/// </summary>
		public static void deleteHome()
		{
			try
			{
				IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
				foreach (string name in storage.GetFileNames(VISUALFILEPREFIX + "*"))
				{
					string area = Uri.UnescapeDataString(name.Substring(VISUALFILEPREFIX.Length, name.Length - VISUALFILEPREFIX.Length - 4));
					if (area.EndsWith(" home"))
						storage.DeleteFile(name);
				}
			}
			catch (Exception e)
			{
				Console.Write(e.StackTrace);
			}
		}

		int key(int x, int y)
		{
			return FixX(x) + FixY(y) * Math.Max(width, 1);
		}

		public void AddPT(int x, int y, int picture, int episode, int episodenow)
		{
			TPlayerTapData pt = new TPlayerTapData();
			pt.picture = picture;
			pt.episode = episode;
			pt.episodenow = episodenow;
			lock (tappoints)
			{
				tappoints[key(x, y)] = pt;
			}
		}

		public void removePT(int x, int y)
		{
			lock (tappoints)
			{
				tappoints.Remove(key(x, y));
			}
		}

		public bool hasPT(int x, int y)
		{
			return getPT(x, y) != null;
		}

		public TPlayerTapData getPT(int x, int y)
		{
			lock (tappoints)
			{
				TPlayerTapData pt;
				tappoints.TryGetValue(key(x, y), out pt);
				return pt;
			}
		}

		public void clearPT()
		{
			lock (tappoints)
			{
				tappoints.Clear();
			}
		}

		/// <summary>
		/// Puts a text on a tile: a hover text stays until it is erased, the others rise from the tile for delay tenths of a second
		/// </summary>
		public void AddText(TNoteImage.Texttype type, int x, int y, string text, int health, Color colour, SpriteFont font, Dictionary<string, string> extras, int delay)
		{
			TNoteImage n = new TNoteImage();
			n.texttype = type;
			n.value = text;
			n.health = health;
			n.color = colour;
			n.font = font;
			n.scale = 1;
			n.anitime = DateTime.UtcNow.Ticks;
			if (type == TNoteImage.Texttype.HOVERTEXT)
			{
				float deltay;
				if (extras != null && extras.ContainsKey("textdeltay") && float.TryParse(extras["textdeltay"], out deltay))
					n.dy = deltay;
				n.deletetime = long.MaxValue;
				EraseText(x, y);
			}
			else
			{
				n.fade = true;
				n.deletetime = DateTime.UtcNow.Ticks + delay * 1000000L;
				n.enddeltay = -TelvirioGameOutput.spritesize * 1.5f;
			}
			lock (texts)
			{
				List<TNoteImage> list;
				if (!texts.TryGetValue(key(x, y), out list))
				{
					list = new List<TNoteImage>();
					texts[key(x, y)] = list;
				}
				lock (list)
				{
					list.Add(n);
				}
			}
		}

		public List<TNoteImage> getHP(int x, int y)
		{
			lock (texts)
			{
				List<TNoteImage> list;
				texts.TryGetValue(key(x, y), out list);
				return list;
			}
		}

		/// <summary>
		/// Moves the texts on and drops each whose time is over
		/// </summary>
		public void processText()
		{
			long now = DateTime.UtcNow.Ticks;
			lock (texts)
			{
				List<int> empty = new List<int>();
				foreach (KeyValuePair<int, List<TNoteImage>> tile in texts)
				{
					lock (tile.Value)
					{
						tile.Value.RemoveAll(n => n.deletetime <= now);
						foreach (TNoteImage n in tile.Value)
						{
							if (n.health != NOMOVEMENT)
							{
								float part = (float)(now - n.anitime) / (n.deletetime - n.anitime);
								n.dx = n.enddeltax * part;
								n.dy = n.enddeltay * part;
							}
						}
						if (tile.Value.Count == 0)
							empty.Add(tile.Key);
					}
				}
				foreach (int k in empty)
					texts.Remove(k);
			}
		}

		/// <summary>
		/// Removes the hover text of a tile
		/// </summary>
		public void EraseText(int x, int y)
		{
			List<TNoteImage> list = getHP(x, y);
			if (list != null)
			{
				lock (list)
				{
					list.RemoveAll(n => n.texttype == TNoteImage.Texttype.HOVERTEXT);
				}
			}
		}

		/// <summary>
		/// Loads a world that ships with the game (the title screen's background): one row of tiles a line,
		/// each tile its ground picture and the masked pictures on it joined with '+'
		/// </summary>
		public void LoadArea(string name)
		{
			List<string[]> rows = new List<string[]>();
			using (StreamReader r = new StreamReader(TitleContainer.OpenStream("Content/" + name + ".txt")))
			{
				string line;
				while ((line = r.ReadLine()) != null)
				{
					if (line.Trim().Length > 0 && !line.StartsWith("#"))
						rows.Add(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				}
			}
			SetGroundWidthHeight(rows[0].Length, rows.Count);
			filename = name;
			groundXY = new List<TPicture>[width, height];
			groundXYSeen = new byte[width * height];
			visualXY = new int[width, height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					string[] pictures = rows[y][x].Split('+');
					for (int i = 0; i < pictures.Length; i++)
						AddDP(x, y, int.Parse(pictures[i]), i > 0, false, true);
				}
			}
		}
	}
}
