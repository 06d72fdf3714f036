// World.cs - the world of the Telvirio stand-in game server, read from world.txt, and the blocking
// pictures, read from the client's picture.dat.
// A plain stand-in for the game's server (not the real server), written from the client's protocol.

class Item
{
	public int Pic, Price, Slot = -1, Damage, Ac, Money, Heal, Food, Light, Unlock;
	public string Name;
}

class Occupation
{
	public string Name;
	public Dictionary<string, int> V = new Dictionary<string, int>();
	public int[] Items = new int[0];
}

/// <summary>A thing placed by world.txt: kind x y picture [key=value ...] [name or text]</summary>
class Placed
{
	public string Kind, Name = "";
	public int X, Y, Pic;
	public Dictionary<string, string> P = new Dictionary<string, string>();
	public int Int(string k, int d = 0) => P.TryGetValue(k, out var v) ? int.Parse(v) : d;
	public int[] List(string k) => P.TryGetValue(k, out var v) ? v.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray() : new int[0];
}

static class World
{
	public static HashSet<int> Blocking = new HashSet<int>();
	public static string AreaId, FileName, DisplayName, Surround, InvId, ChestId;
	public static int Visual, Light, StartX, StartY, W, H, InvW, InvH, ChestW, ChestH;
	public static int[,] Ground;
	public static List<int>[,] Things;
	public static Dictionary<int, Item> Items = new Dictionary<int, Item>();
	public static Dictionary<int, string> Names = new Dictionary<int, string>();
	public static Dictionary<string, Occupation> Occupations = new Dictionary<string, Occupation>();
	public static List<Placed> Placed = new List<Placed>();
	public static Placed Sign, Person, Shop, Chest, Monster;

	/// <summary>picture.dat: lines "picture FysicalAllow", '#' starts a comment; not 0 blocks</summary>
	public static void LoadBlocking(string path)
	{
		foreach (string line in File.ReadAllLines(path))
		{
			string[] parts = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 2 && int.Parse(parts[1]) != 0)
				Blocking.Add(int.Parse(parts[0]));
		}
	}

	public static void Load(string path)
	{
		var legend = new Dictionary<char, int[]>();
		var rows = new List<string>();
		bool inMap = false;
		foreach (string raw in File.ReadAllLines(path))
		{
			if (inMap) { if (raw.Trim().Length > 0) rows.Add(raw.TrimEnd()); continue; }
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			string[] t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			string rest = t.Length > 1 ? line.Substring(t[0].Length).Trim() : "";
			switch (t[0])
			{
				case "area": AreaId = t[1]; break;
				case "file": FileName = rest; break;
				case "name": DisplayName = rest; break;
				case "surround": Surround = rest; break;
				case "visual": Visual = int.Parse(t[1]); break;
				case "light": Light = int.Parse(t[1]); break;
				case "start": StartX = int.Parse(t[1]); StartY = int.Parse(t[2]); break;
				case "inventory": InvId = t[1]; InvW = int.Parse(t[2]); InvH = int.Parse(t[3]); break;
				case "chestarea": ChestId = t[1]; ChestW = int.Parse(t[2]); ChestH = int.Parse(t[3]); break;
				case "ground": legend[t[1][0]] = t.Skip(2).Select(CheckPic).ToArray(); break;
				case "picture": Names[CheckPic(t[1])] = string.Join(" ", t.Skip(2)); break;
				case "item":
				{
					var p = Props(t, 2, out string name);
					var it = new Item { Pic = CheckPic(t[1]), Name = name };
					it.Price = Get(p, "price"); it.Slot = Get(p, "slot", -1); it.Damage = Get(p, "damage"); it.Ac = Get(p, "ac");
					it.Money = Get(p, "money"); it.Heal = Get(p, "heal"); it.Food = Get(p, "food"); it.Light = Get(p, "light");
					it.Unlock = Get(p, "unlock");
					Items[it.Pic] = it;
					Names[it.Pic] = name;
					break;
				}
				case "occupation":
				{
					var p = Props(t, 2, out _);
					var o = new Occupation { Name = t[1] };
					foreach (var kv in p)
						if (kv.Key == "items") o.Items = kv.Value.Split(',').Select(int.Parse).ToArray();
						else o.V[kv.Key] = int.Parse(kv.Value);
					Occupations[o.Name] = o;
					break;
				}
				case "map": inMap = true; break;
				default:
				{
					var pl = new Placed { Kind = t[0], X = int.Parse(t[1]), Y = int.Parse(t[2]), Pic = CheckPic(t[3]) };
					pl.P = Props(t, 4, out pl.Name);
					if (pl.Name.Length == 0 && Items.ContainsKey(pl.Pic)) pl.Name = Items[pl.Pic].Name;
					Placed.Add(pl);
					if (pl.Kind == "sign") Sign = pl;
					if (pl.Kind == "person") Person = pl;
					if (pl.Kind == "shopkeeper") Shop = pl;
					if (pl.Kind == "chest") Chest = pl;
					if (pl.Kind == "monster") Monster = pl;
					if (pl.Kind != "monster" && pl.Kind != "tap" && pl.Name.Length > 0 && !Names.ContainsKey(pl.Pic))
						Names[pl.Pic] = pl.Kind == "sign" ? "Sign" : pl.Name;
					break;
				}
			}
		}
		W = rows[0].Length;
		H = rows.Count;
		Ground = new int[W, H];
		Things = new List<int>[W, H];
		for (int y = 0; y < H; y++)
		{
			if (rows[y].Length != W) throw new InvalidDataException("map row " + y + " is not " + W + " wide");
			for (int x = 0; x < W; x++)
			{
				int[] l = legend[rows[y][x]];
				Ground[x, y] = l[0];
				Things[x, y] = l.Skip(1).ToList();
			}
		}
		foreach (Placed pl in Placed)
			if (pl.Kind != "monster" && pl.Kind != "tap")
				Things[pl.X, pl.Y].Add(pl.Pic);
		if (Sign == null || Person == null || Shop == null || Chest == null || Monster == null)
			throw new InvalidDataException("world.txt needs a sign, person, shopkeeper, chest and monster");
	}

	static int CheckPic(string s)
	{
		int p = int.Parse(s);
		if (p < 0 || p > 1100) throw new InvalidDataException("picture " + p + " is above 1100");
		return p;
	}

	static int Get(Dictionary<string, string> p, string k, int d = 0) => p.TryGetValue(k, out var v) ? int.Parse(v) : d;

	/// <summary>key=value tokens from index on; the first token without '=' starts the name, which runs to the end</summary>
	static Dictionary<string, string> Props(string[] t, int from, out string name)
	{
		var p = new Dictionary<string, string>();
		int i = from;
		for (; i < t.Length && t[i].Contains('='); i++)
		{
			int e = t[i].IndexOf('=');
			p[t[i].Substring(0, e)] = t[i].Substring(e + 1);
		}
		name = string.Join(" ", t.Skip(i));
		return p;
	}

	public static int FixX(int x) => ((x % W) + W) % W;
	public static int FixY(int y) => ((y % H) + H) % H;

	/// <summary>steps between two tiles, the area wrapping round (8 directions)</summary>
	public static int Dist(int ax, int ay, int bx, int by)
	{
		int dx = Math.Abs(FixX(ax - bx)); dx = Math.Min(dx, W - dx);
		int dy = Math.Abs(FixY(ay - by)); dy = Math.Min(dy, H - dy);
		return Math.Max(dx, dy);
	}

	public static string NameOf(int pic) => Names.TryGetValue(pic, out var n) ? n : "Something";

	public static Placed At(int x, int y, string kind = null) =>
		Placed.FirstOrDefault(p => p.X == x && p.Y == y && (kind == null || p.Kind == kind) && p.Kind != "thing" && p.Kind != "monster");
}
