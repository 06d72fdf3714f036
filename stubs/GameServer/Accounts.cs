// Accounts.cs - the accounts and their players of the Telvirio stand-in game server, kept in a plain text
// file next to the executable (accounts.txt in AppContext.BaseDirectory), so they survive a restart.
// A plain stand-in for the game's server (not the real server), written from the client's protocol.
using System.Text;

class PlayerSave
{
	public string Name, Occ;
	public Dictionary<string, int> V = new Dictionary<string, int>();
	public int[] Inv;

	public int this[string k]
	{
		get => V.TryGetValue(k, out int v) ? v : 0;
		set => V[k] = value;
	}

	public PlayerSave Clone() => new PlayerSave { Name = Name, Occ = Occ, V = new Dictionary<string, int>(V), Inv = (int[])Inv.Clone() };
}

class Account
{
	public string Name, Password;
	public long Deaths, TotalExp, PlayTime;
	public List<PlayerSave> Players = new List<PlayerSave>();
}

static class Accounts
{
	public static readonly object Gate = new object();
	static string path;
	static readonly Dictionary<string, Account> all = new Dictionary<string, Account>();

	/// <summary>
	/// Lines, tab separated: "account name password deaths totalexp playtime" and
	/// "player account name occupation key=value;... inventory,pictures"
	/// </summary>
	public static void Load(string file)
	{
		path = file;
		if (!File.Exists(path)) return;
		foreach (string line in File.ReadAllLines(path, Encoding.Latin1))
		{
			string[] t = line.Split('\t');
			if (t[0] == "account" && t.Length == 6)
				all[t[1]] = new Account { Name = t[1], Password = t[2], Deaths = long.Parse(t[3]), TotalExp = long.Parse(t[4]), PlayTime = long.Parse(t[5]) };
			else if (t[0] == "player" && t.Length == 6 && all.TryGetValue(t[1], out Account a))
			{
				var p = new PlayerSave { Name = t[2], Occ = t[3] };
				foreach (string kv in t[4].Split(';', StringSplitOptions.RemoveEmptyEntries))
					p.V[kv.Split('=')[0]] = int.Parse(kv.Split('=')[1]);
				p.Inv = t[5].Split(',').Select(int.Parse).ToArray();
				a.Players.Add(p);
			}
		}
	}

	public static void Save()
	{
		lock (Gate)
		{
			var sb = new StringBuilder("# accounts of the Telvirio stand-in game server (a plain stand-in, not the real server)\n");
			foreach (Account a in all.Values)
			{
				sb.Append($"account\t{a.Name}\t{a.Password}\t{a.Deaths}\t{a.TotalExp}\t{a.PlayTime}\n");
				foreach (PlayerSave p in a.Players)
					sb.Append($"player\t{a.Name}\t{p.Name}\t{p.Occ}\t{string.Join(";", p.V.Select(kv => kv.Key + "=" + kv.Value))}\t{string.Join(",", p.Inv)}\n");
			}
			File.WriteAllText(path + ".tmp", sb.ToString(), Encoding.Latin1);
			File.Move(path + ".tmp", path, true);
		}
	}

	public static Account Find(string name)
	{
		lock (Gate) return all.TryGetValue(name, out Account a) ? a : null;
	}

	public static Account Create(string name, string password)
	{
		lock (Gate)
		{
			if (all.ContainsKey(name)) return null;
			var a = new Account { Name = name, Password = password };
			all[name] = a;
		}
		Save();
		return Find(name);
	}

	/// <summary>a name or password the file can keep: printable, no tab</summary>
	public static bool Valid(string s) => s.Length > 0 && s.Length <= 40 && s.All(c => c > ' ' && c < 127 && c != '\t');
}
