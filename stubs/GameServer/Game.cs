// Game.cs - the game of a session of the Telvirio stand-in game server: the player in the world of world.txt,
// the client's commands, the monster's tick, and what the client is sent after each (worked out by comparing
// the state with what the client was last sent).
// A plain stand-in for the game's server (not the real server), written from the client's protocol.

partial class Session
{
	const int White = 0xFFFFFF, Gold = 0x00D7FF, Green = 0x00FF00, Blue = 0x800000; // 0xBBGGRR

	bool playing, dead;
	PlayerSave saved, me;
	List<int>[,] things;
	int[] chest;
	bool chestLocked, chestOpen;
	int mx, my, mhp;
	bool malive;
	long respawnAt, ticks, oldPlayTime;
	DateTime started;

	// what the client has been sent
	int scrW, scrH, tlX, tlY, ppX, ppY, sentVd;
	bool tlSent, ptSent;
	string proc;
	readonly Dictionary<string, Dictionary<int, string>> mirror = new Dictionary<string, Dictionary<int, string>>();
	readonly Dictionary<int, string> hoverSent = new Dictionary<int, string>();
	readonly Dictionary<int, string> stSent = new Dictionary<int, string>();
	readonly HashSet<string> options = new HashSet<string>();

	string talk, shop;
	bool talkFirst;
	readonly List<(int slot, int pic)> sellRows = new List<(int, int)>();
	int pendingUse = -1;

	int px { get => me["x"]; set => me["x"] = value; }
	int py { get => me["y"]; set => me["y"] = value; }
	string A => World.AreaId;
	string I => World.InvId;
	string Ch => World.ChestId;

	void StartGame(PlayerSave p)
	{
		saved = p;
		lock (Accounts.Gate) me = p.Clone();
		things = new List<int>[World.W, World.H];
		for (int x = 0; x < World.W; x++)
			for (int y = 0; y < World.H; y++)
				things[x, y] = new List<int>(World.Things[x, y]);
		chest = new int[World.ChestW * World.ChestH];
		int[] content = World.Chest.List("items");
		Array.Copy(content, chest, Math.Min(content.Length, chest.Length));
		chestLocked = World.Chest.Int("locked") != 0;
		mx = World.Monster.X; my = World.Monster.Y; mhp = World.Monster.Int("hp"); malive = true;
		lock (Accounts.Gate) oldPlayTime = account.PlayTime;
		started = DateTime.UtcNow;
		sentVd = World.Visual;
		playing = true;
		Send("pl0");
		Echo("Welcome to the " + World.DisplayName + ", " + me.Name + "!");
		Guide("Welcome to " + World.DisplayName + ". " + World.Person.Name + " on the village square may have work for you.", "I");
		Refresh();
	}

	void Play(string m)
	{
		if (dead) return;
		if (m.StartsWith("wh"))
		{
			int w = int.Parse(m.Substring(2, 3).Trim()), h = int.Parse(m.Substring(5, 3).Trim());
			if (w > 0 && h > 0 && w < 200 && h < 200) { scrW = w; scrH = h; }
		}
		else if (m.StartsWith("re"))
		{
			string id = new Rd(m, 2).Str();
			mirror.Remove(id);
			if (id == A) WholeArea();
		}
		else if (m.StartsWith("op0")) options.Add(new Rd(m, 3).Str());
		else if (m.Length == 3 && m.StartsWith("ke")) Key(m[2]);
		else if (m.StartsWith("ke") || m.StartsWith("KE")) Command(m);
		else if (m.StartsWith("lc ") || m.StartsWith("pt ") || m.StartsWith("gc0 "))
		{
			var r = new Rd(m, m.StartsWith("gc0") ? 4 : 3);
			int x = r.Int3(), y = r.Int3();
			string id = r.Str();
			if (!Valid(id, x, y)) return;
			if (m.StartsWith("lc")) Look(id, x, y);
			else if (m.StartsWith("pt")) Tap(x, y);
			else Target(id, x, y);
		}
		else if (m.StartsWith("ti ")) Answer(m.Substring(3).Replace(")", "").Trim());
		else if (m.StartsWith("tq")) talk = null;
		else if (m.StartsWith("sB ")) Buy(int.Parse(m.Substring(3).Trim()));
		else if (m.StartsWith("sS ")) Sell(int.Parse(m.Substring(3).Trim()));
		else if (m.StartsWith("sE")) { shop = null; Send("se"); }
		Refresh();
	}

	// ---- what the client is sent ----

	void Echo(string text) => Send("ec_" + P.Clean(text) + "\u000E");
	void Guide(string text, string type) => Send("gg_" + P.S(text) + P.S(type));
	void Sound(string name) => Send("wa_" + P.S(name) + P.I(0) + P.I(-500));
	int RelX(int x) => World.FixX(x - tlX);
	int RelY(int y) => World.FixY(y - tlY);

	/// <summary>a floating text over a tile; tx is placed relative to the processing area, so the game area is made it first</summary>
	void Tx(int x, int y, string text, int colour)
	{
		Use(A);
		Send("tx" + P.C(RelX(x)) + P.C(RelY(y)) + P.S(text) + P.I(colour) + P.K(15));
	}

	/// <summary>health bar and damage at a tile, relative to the main area's top-left</summary>
	void Hit(int x, int y, int damage, int percent) =>
		Send(";" + P.C(RelX(x)) + P.C(RelY(y)) + P.C(Math.Min(damage, 240)) + P.C(Math.Clamp(percent, 0, 100)));

	/// <summary>makes an area the client's processing area (the last one named by ar0)</summary>
	void Use(string id)
	{
		if (proc == id) return;
		proc = id;
		if (id == A)
			Send("ar0" + A[0] + A + P.I(World.W) + P.I(World.H) + P.S(World.FileName) + P.S(World.DisplayName) + P.S(World.Surround) +
				P.I(World.Visual) + P.I(World.Light) + P.I(0));
		else if (id == I)
			Send("ar0" + I[0] + I + P.I(World.InvW) + P.I(World.InvH) + P.S("inventory") + P.S(me.Name) + P.S("") + P.I(0) + P.I(0) + P.I(0));
		else
			Send("ar0" + Ch[0] + Ch + P.I(World.ChestW) + P.I(World.ChestH) + P.S("chest") + P.S(World.Chest.Name) + P.S("") + P.I(0) + P.I(0) + P.I(0));
	}

	Dictionary<int, string> Mirror(string id)
	{
		if (!mirror.TryGetValue(id, out var d)) mirror[id] = d = new Dictionary<int, string>();
		return d;
	}

	/// <summary>the pictures of a game tile as DP picture chars: the ground (no mask) first, then what is on it</summary>
	string Tile(int x, int y)
	{
		string s = P.Pic(World.Ground[x, y], false);
		foreach (int p in things[x, y]) s += P.Pic(p, true);
		if (malive && mx == x && my == y) s += P.Pic(World.Monster.Pic, true);
		if (px == x && py == y) s += P.Pic(100, true);
		return s;
	}

	/// <summary>adds the records of a tile that differs from what the client has; rx, ry relative to the processing area's top-left</summary>
	void Diff(string id, int key, string tile, int rx, int ry, List<string> records)
	{
		var d = Mirror(id);
		if (d.TryGetValue(key, out string had) && had == tile) return;
		d[key] = tile;
		for (int i = 0; i < tile.Length; i += 2)
			records.Add("" + P.C(rx) + P.C(ry) + tile.Substring(i, 2));
	}

	void SendDP(List<string> records)
	{
		for (int i = 0; i < records.Count; i += 60)
			Send("DP_" + P.Escape(string.Concat(records.Skip(i).Take(60))));
	}

	/// <summary>an inventory's slots: ground 651, the item on it masked; GroundLeft/Top stay 0, so records are area coordinates</summary>
	void SyncSlots(string id, int w, int h, int[] slots)
	{
		var records = new List<string>();
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
			{
				int pic = slots[y * w + x];
				Diff(id, y * 1000 + x, P.Pic(651, false) + (pic != 0 ? P.Pic(pic, true) : ""), x, y, records);
			}
		if (records.Count == 0) return;
		Use(id);
		SendDP(records);
	}

	/// <summary>re of the game area: all its tiles</summary>
	void WholeArea()
	{
		Use(A);
		if (scrW > 0) TopLeft();
		var records = new List<string>();
		for (int y = 0; y < World.H; y++)
			for (int x = 0; x < World.W; x++)
				Diff(A, y * 1000 + x, Tile(x, y), RelX(x), RelY(y), records);
		SendDP(records);
	}

	/// <summary>the player in the middle of the screen: tl the screen's top-left, then pp the player's tile on the screen
	/// (the client takes the area's position as known at either, so the top-left goes first)</summary>
	void TopLeft()
	{
		int ppx = Math.Max(1, scrW / 2), ppy = Math.Max(1, scrH / 2);
		int x = World.FixX(px - ppx), y = World.FixY(py - ppy);
		if (!tlSent || x != tlX || y != tlY) { Send("tl_" + P.K(y) + P.K(x)); tlX = x; tlY = y; tlSent = true; }
		if (ppx != ppX || ppy != ppY) { Send("pp_" + P.K(ppx) + P.K(ppy)); ppX = ppx; ppY = ppy; }
	}

	void Refresh()
	{
		if (!playing || dead) return;
		Statuses();
		SyncSlots(I, World.InvW, World.InvH, me.Inv);
		if (chestOpen) SyncSlots(Ch, World.ChestW, World.ChestH, chest);
		Use(A);
		if (scrW == 0) return; // the view waits for the client's screen size (wh)
		TopLeft();
		var records = new List<string>();
		for (int y = -1; y <= scrH; y++)
			for (int x = -1; x <= scrW; x++)
			{
				int ax = World.FixX(tlX + x), ay = World.FixY(tlY + y);
				Diff(A, ay * 1000 + ax, Tile(ax, ay), x, y, records);
			}
		SendDP(records);
		if (!ptSent)
		{
			foreach (Placed t in World.Placed.Where(t => t.Kind == "tap"))
				Send("pt_" + P.K(t.X) + P.K(t.Y) + P.I(t.Pic) + P.B(1) + P.K(0) + P.K(0));
			ptSent = true;
		}
		Hovers();
		int vd = World.Visual + Worn(it => it.Light);
		if (vd != sentVd) { Send("vd__" + P.I(vd - 2)); sentVd = vd; }
	}

	/// <summary>hover texts over the people and the monster (absolute coordinates)</summary>
	void Hovers()
	{
		var want = new Dictionary<int, string>();
		foreach (Placed p in new[] { World.Person, World.Shop })
			want[p.Y * 1000 + p.X] = p.Name + "\t" + "type=" + p.Kind;
		if (malive)
			want[my * 1000 + mx] = World.Monster.Name + "\t" + "type=monster|hp=" + mhp + "/" + World.Monster.Int("hp");
		foreach (int k in hoverSent.Keys.Where(k => !want.ContainsKey(k)).ToList())
		{
			Send("et_" + P.K(k % 1000) + P.K(k / 1000));
			hoverSent.Remove(k);
		}
		foreach (var kv in want)
			if (!hoverSent.TryGetValue(kv.Key, out string had) || had != kv.Value)
			{
				string[] t = kv.Value.Split('\t');
				Send("dt_" + P.K(kv.Key % 1000) + P.K(kv.Key / 1000) + P.S(t[0]) + P.S(t[1]));
				hoverSent[kv.Key] = kv.Value;
			}
	}

	int Worn(Func<Item, int> value)
	{
		int sum = 0;
		for (int i = 0; i < World.InvW; i++)
			if (me.Inv[i] != 0) sum += value(World.Items[me.Inv[i]]);
		return sum;
	}

	int Level => Math.Min(99, 1 + me["exp"] / 50);

	/// <summary>the status values (Player.V_* codes); only those that changed are sent</summary>
	void Statuses()
	{
		long minutes = 8 * 60 + ticks;
		int level = me["level"];
		string rank = level < 3 ? "novice" : level < 6 ? "skilled" : "master";
		var st = new Dictionary<int, string>
		{
			{ 1, me["hp"] + "/" + me["hpmax"] }, { 2, "3" }, { 4, me["exp"].ToString() }, { 6, me["food"].ToString() },
			{ 7, me["str"].ToString() }, { 8, me["dex"].ToString() }, { 9, me["int"].ToString() }, { 10, me["con"].ToString() },
			{ 11, me["cha"].ToString() }, { 12, me["mp"] + "/" + me["mpmax"] }, { 19, me["wis"].ToString() }, { 22, me.Name },
			{ 23, char.ToUpper(me.Occ[0]) + me.Occ.Substring(1) }, { 24, me["money"].ToString() },
			{ 50, "Day " + (1 + minutes / 1440) + ", " + (minutes / 60 % 24).ToString("D2") + ":00" },
			{ 29, Worn(it => it.Ac).ToString() }, { 30, level.ToString() }, { 31, rank + " " + me.Occ }, { 51, World.Surround },
		};
		foreach (var kv in st)
			if (!stSent.TryGetValue(kv.Key, out string had) || had != kv.Value)
			{
				Send("st" + kv.Key.ToString("D2") + P.Clean(kv.Value));
				stSent[kv.Key] = kv.Value;
			}
	}

	void GainExp(int n)
	{
		me["exp"] += n;
		while (Level > me["level"])
		{
			me["level"]++;
			me["hpmax"] += 4;
			me["hp"] = me["hpmax"];
			Guide("You reached level " + me["level"] + "!", "G");
			Echo("You feel stronger: level " + me["level"] + ".");
		}
	}

	// ---- the world ----

	bool Blocked(int x, int y)
	{
		if (World.Blocking.Contains(World.Ground[x, y])) return true;
		if (things[x, y].Any(World.Blocking.Contains)) return true;
		return malive && mx == x && my == y && World.Blocking.Contains(World.Monster.Pic);
	}

	bool Valid(string id, int x, int y)
	{
		if (id == A) return x >= 0 && y >= 0 && x < 1000 && y < 1000;
		if (id == I) return x >= 0 && y >= 0 && x < World.InvW && y < World.InvH;
		return id == Ch && chestOpen && x >= 0 && y >= 0 && x < World.ChestW && y < World.ChestH;
	}

	/// <summary>the first free slot from a slot on; the inventory fills its first column first, which the client's mini inventory shows</summary>
	int FreeSlot(int[] slots, int from)
	{
		int width = from == World.InvW ? World.InvW : slots.Length;
		for (int x = 0; x < width; x++)
			for (int i = from + x; i < slots.Length; i += width)
				if (slots[i] == 0) return i;
		return -1;
	}

	void Key(char c)
	{
		if (c == '\x1B')
		{
			if (pendingUse >= 0) { pendingUse = -1; Echo("You put the key away."); }
			else if (chestOpen) CloseChest("You close the chest.");
			else Send("hi");
			return;
		}
		int i = "!'\"(#%$&".IndexOf(c);
		if (i < 0) return;
		int nx = World.FixX(px + new[] { 1, 1, 1, 0, -1, -1, -1, 0 }[i]);
		int ny = World.FixY(py + new[] { -1, 0, 1, 1, 1, 0, -1, -1 }[i]);
		if (malive && mx == nx && my == ny)
		{
			if (options.Contains("autoattack")) Attack(nx, ny);
			return;
		}
		if (Blocked(nx, ny)) return;
		px = nx;
		py = ny;
		if (chestOpen && World.Dist(px, py, World.Chest.X, World.Chest.Y) > 2) CloseChest("You leave the chest.");
	}

	/// <summary>ke/KE + command letter + " " + x + y [+ area] [+ x2 + y2 [+ area2]]</summary>
	void Command(string m)
	{
		char c = m[2];
		var r = new Rd(m, 4);
		int x = r.Int3(), y = r.Int3();
		string id = r.More ? r.Str() : A;
		int x2 = -1, y2 = -1;
		string id2 = null;
		if (r.More) { x2 = r.Int3(); y2 = r.Int3(); id2 = r.More ? r.Str() : id; }
		if (!Valid(id, x, y)) return;
		if (id == A) { x = World.FixX(x); y = World.FixY(y); }
		if (id2 == A) { x2 = World.FixX(x2); y2 = World.FixY(y2); }
		switch (c)
		{
			case 'M': if (id2 != null && Valid(id2, x2, y2)) Move(id, x, y, id2, x2, y2); break;
			case 'A': if (id == A) Attack(x, y); break;
			case 'E': Echo(Describe(id, x, y)); break;
			case 'X': Search(id, x, y); break;
			case 'U': UseAt(id, x, y); break;
			case 'G': if (id == I) Echo("You carry it already."); else Move(id, x, y, I, -1, -1); break;
			case 'D': if (id == A) Echo("You do not carry that."); else Move(id, x, y, A, px, py); break;
			case 'B': case 'S': if (Near(id, x, y, World.Shop, "Only a trader buys and sells.")) { if (c == 'B') BuyList(); else SellList(); } break;
			case 'T': Talk(id, x, y); break;
			case 'J': Echo("Nobody here wants to join you yet."); break;
		}
	}

	/// <summary>is (x, y) the given thing, and the player near enough to it</summary>
	bool Near(string id, int x, int y, Placed thing, string otherwise)
	{
		if (id != A || thing.X != x || thing.Y != y) { Echo(otherwise); return false; }
		if (World.Dist(px, py, x, y) > 2) { Echo("You are too far away from the " + World.NameOf(thing.Pic).ToLower() + "."); return false; }
		return true;
	}

	int ItemIndex(int x, int y) => things[x, y].FindLastIndex(World.Items.ContainsKey);

	/// <summary>lc: the object's commands (E examine, X search, U use, G get/drop, T talk, B buy, S sell) and name</summary>
	void Look(string id, int x, int y)
	{
		string cmds = "E", name;
		if (id != A)
		{
			int pic = id == I ? me.Inv[y * World.InvW + x] : chest[y * World.ChestW + x];
			cmds = pic == 0 ? "" : id == I ? "EUG" : "EG";
			name = World.NameOf(pic == 0 ? 651 : pic);
		}
		else
		{
			x = World.FixX(x); y = World.FixY(y);
			Placed pl = World.At(x, y);
			int item = ItemIndex(x, y);
			if (malive && mx == x && my == y) name = World.Monster.Name;
			else if (pl != null && pl.Kind != "tap")
			{
				name = pl.Kind == "sign" ? "Sign" : pl.Name;
				cmds = pl.Kind == "person" ? "ET" : pl.Kind == "shopkeeper" ? "ETBS" : pl.Kind == "sign" ? "ETU" : pl.Kind == "chest" ? "EXU" : "E";
			}
			else if (item >= 0) { name = World.NameOf(things[x, y][item]); cmds = "EG"; }
			else if (px == x && py == y) name = me.Name;
			else name = World.NameOf(things[x, y].Count > 0 ? things[x, y].Last() : World.Ground[x, y]);
		}
		Send("lc0" + P.K(x) + P.K(y) + P.S(cmds) + P.S(name));
	}

	string Describe(string id, int x, int y)
	{
		int pic;
		if (id != A) pic = id == I ? me.Inv[y * World.InvW + x] : chest[y * World.ChestW + x];
		else if (malive && mx == x && my == y)
			return "A " + World.Monster.Name.ToLower() + ", " + mhp + " of " + World.Monster.Int("hp") + " health. Attack it in attack mode.";
		else
		{
			Placed pl = World.At(x, y);
			if (pl != null && pl.Kind == "person") return pl.Name + ", an old villager of Talar.";
			if (pl != null && pl.Kind == "shopkeeper") return pl.Name + ". She buys and sells.";
			if (pl != null && pl.Kind == "sign") return "A sign. Read it with talk or use.";
			if (pl != null && pl.Kind == "chest") return pl.Name + ". It is " + (chestLocked ? "locked." : chestOpen ? "open." : "closed.");
			if (pl != null && pl.Kind == "tap") return "A magic circle. Tap and hold it to travel.";
			int item = ItemIndex(x, y);
			if (item < 0 && px == x && py == y) return "You, " + me.Name + " the " + me.Occ + ", level " + me["level"] + ".";
			pic = item >= 0 ? things[x, y][item] : things[x, y].Count > 0 ? things[x, y].Last() : World.Ground[x, y];
		}
		if (pic == 0) return "An empty slot.";
		if (!World.Items.TryGetValue(pic, out Item it)) return World.NameOf(pic) + ".";
		string s = it.Name + ":";
		if (it.Damage > 0) s += " damage " + it.Damage + ",";
		if (it.Ac > 0) s += " armour " + it.Ac + ",";
		if (it.Heal > 0) s += " heals " + it.Heal + ",";
		if (it.Light > 0) s += " gives light,";
		if (it.Unlock > 0) s += " opens a lock,";
		return s + (it.Money > 0 ? " " + it.Money + " coins." : " worth " + it.Price + " coins.");
	}

	void Search(string id, int x, int y)
	{
		if (id == A && World.Chest.X == x && World.Chest.Y == y) OpenChest();
		else Echo("You search but find nothing special.");
	}

	void UseAt(string id, int x, int y)
	{
		if (id == Ch) { Echo("Take it out of the chest first."); return; }
		if (id == I)
		{
			int slot = y * World.InvW + x, pic = me.Inv[slot];
			if (pic == 0) return;
			Item it = World.Items[pic];
			if (y == 0) Move(I, x, y, I, -1, -1);
			else if (it.Slot >= 0) Move(I, x, y, I, it.Slot, 0);
			else if (it.Heal > 0 || it.Food > 0)
			{
				me.Inv[slot] = 0;
				me["hp"] = Math.Min(me["hpmax"], me["hp"] + it.Heal);
				me["food"] = Math.Min(100, me["food"] + it.Food);
				Echo("You use the " + it.Name.ToLower() + ".");
				if (it.Heal > 0) Tx(px, py, "+" + it.Heal + " hp", Green);
			}
			else if (it.Unlock > 0)
			{
				pendingUse = slot;
				Send("gc0");
				Guide("Tap what you want to open with the " + it.Name.ToLower() + ".", "I");
			}
			else Echo("You can not use the " + it.Name.ToLower() + ".");
			return;
		}
		Placed pl = World.At(x, y);
		if (pl != null && pl.Kind == "chest") OpenChest();
		else if (pl != null && pl.Kind == "tap") Tap(x, y);
		else if (pl != null) Talk(id, x, y);
		else if (ItemIndex(x, y) >= 0) Echo("Pick it up first.");
		else if (things[x, y].Contains(30)) Echo("The door stands open.");
		else Echo("Nothing happens.");
	}

	// ---- moving things: the map (near the player), the inventory (row 0 worn), the open chest ----

	int[] Slots(string id) => id == I ? me.Inv : chest;
	int Width(string id) => id == I ? World.InvW : World.ChestW;

	void Move(string from, int x, int y, string to, int x2, int y2)
	{
		if (from == to && x == x2 && y == y2) return;
		int pic;
		if (from == A)
		{
			if (World.Dist(px, py, x, y) > 1) { Echo("You must stand next to it."); return; }
			int i = ItemIndex(x, y);
			if (i < 0) { Echo(things[x, y].Count > 0 ? "You can not take that." : "There is nothing to take."); return; }
			pic = things[x, y][i];
		}
		else pic = Slots(from)[y * Width(from) + x];
		if (pic == 0) return;
		Item it = World.Items[pic];
		string name = it.Name.ToLower();

		if (to == A)
		{
			if (World.Dist(px, py, x2, y2) > 1 || (Blocked(x2, y2) && !(x2 == px && y2 == py))) { Echo("You can not put it there."); return; }
			things[x2, y2].Add(pic);
			Echo((from == A ? "You move the " : "You drop the ") + name + ".");
		}
		else if (from == to)
		{
			int[] slots = Slots(from);
			int a = y * Width(from) + x, b = y2 < 0 ? FreeSlot(slots, to == I ? World.InvW : 0) : y2 * Width(to) + x2;
			if (to == I && y2 == 0)
			{
				if (it.Slot < 0) { Echo("You can not wear the " + name + "."); return; }
				b = it.Slot;
			}
			if (b < 0) { Echo("There is no room."); return; }
			if (slots[b] != 0 && to == I && y == 0 && World.Items[slots[b]].Slot != x) b = FreeSlot(slots, World.InvW);
			if (b < 0) { Echo("There is no room."); return; }
			if (a == b) return;
			slots[a] = slots[b];
			slots[b] = pic;
			if (to == I && b < World.InvW) { Echo("You wear the " + name + "."); Sound("wearsword"); }
			else if (to == I && a < World.InvW) Echo("You take off the " + name + ".");
			return;
		}
		else if (to == I && it.Money > 0)
		{
			me["money"] += it.Money;
			Echo("You pick up " + it.Money + " coins.");
			Tx(px, py, "+" + it.Money + " coins", Gold);
		}
		else
		{
			int[] slots = Slots(to);
			int b = y2 >= (to == I ? 1 : 0) && x2 >= 0 ? y2 * Width(to) + x2 : -1;
			if (to == I && y2 == 0 && it.Slot >= 0 && slots[it.Slot] == 0) b = it.Slot;
			if (b < 0 || slots[b] != 0) b = FreeSlot(slots, to == I ? World.InvW : 0);
			if (b < 0) { Echo(to == I ? "You can not carry more." : "The chest is full."); return; }
			slots[b] = pic;
			Echo(to == I ? (from == A ? "You pick up the " : "You take the ") + name + "." : "You put the " + name + " in the chest.");
		}
		if (to == I) { Send("si_" + P.I(pic) + P.S(it.Name)); Sound("naks"); }
		if (from == A) things[x, y].RemoveAt(ItemIndex(x, y));
		else Slots(from)[y * Width(from) + x] = 0;
	}

	void OpenChest()
	{
		if (World.Dist(px, py, World.Chest.X, World.Chest.Y) > 2) { Echo("You are too far away from the chest."); return; }
		if (chestLocked)
		{
			Echo("The " + World.Chest.Name.ToLower() + " is locked.");
			Guide("Find a key and use it on the chest.", "I");
			return;
		}
		if (chestOpen) return;
		chestOpen = true;
		mirror.Remove(Ch);
		Echo("You open the " + World.Chest.Name.ToLower() + ".");
	}

	/// <summary>er_ frees the chest inventory and makes the game area the processing area again</summary>
	void CloseChest(string text)
	{
		chestOpen = false;
		mirror.Remove(Ch);
		Send("er_" + Ch + "_" + A);
		proc = A;
		Echo(text);
	}

	/// <summary>gc0 x y area: the target asked for with gc0 (the key)</summary>
	void Target(string id, int x, int y)
	{
		int slot = pendingUse;
		pendingUse = -1;
		if (slot < 0 || me.Inv[slot] == 0) return;
		if (id != A || World.FixX(x) != World.Chest.X || World.FixY(y) != World.Chest.Y) Echo("There is nothing to open there.");
		else if (World.Dist(px, py, x, y) > 2) Echo("You must stand next to the chest.");
		else if (!chestLocked) Echo("The chest is not locked.");
		else { chestLocked = false; Echo("You unlock the " + World.Chest.Name.ToLower() + "."); Sound("naks"); }
	}

	/// <summary>pt x y area: a tap point takes the player to where world.txt says</summary>
	void Tap(int x, int y)
	{
		Placed t = World.Placed.FirstOrDefault(p => p.Kind == "tap" && p.X == x && p.Y == y);
		if (t == null) { Echo("Nothing happens."); return; }
		if (World.Dist(px, py, x, y) > 3) { Echo("You are too far away from the magic circle."); return; }
		int[] to = t.P["to"].Split(',').Select(int.Parse).ToArray();
		if (Blocked(to[0], to[1])) { Echo("Something blocks the way."); return; }
		px = to[0];
		py = to[1];
		Sound("slowdown");
		Echo("The magic circle takes you away.");
		if (chestOpen) CloseChest("You leave the chest.");
	}

	// ---- fighting ----

	void Attack(int x, int y)
	{
		Placed m = World.Monster;
		if (!malive || mx != x || my != y)
		{
			Placed pl = World.At(x, y);
			Echo(pl != null && (pl.Kind == "person" || pl.Kind == "shopkeeper") ? pl.Name + " does not want to fight." : "There is nothing to attack there.");
			return;
		}
		if (World.Dist(px, py, x, y) > 1) { Echo("The " + m.Name.ToLower() + " is too far away."); return; }
		Sound("wearsword");
		if (rnd.Next(100) < 15) { Tx(x, y, "miss", White); return; }
		int damage = 1 + rnd.Next(Math.Max(1, Worn(it => it.Damage)) + me["str"] / 5);
		mhp = Math.Max(0, mhp - damage);
		Hit(x, y, damage, mhp * 100 / m.Int("hp"));
		if (mhp > 0) return;
		malive = false;
		respawnAt = ticks + m.Int("respawn", 30);
		if (m.Int("drop") > 0) things[x, y].Add(m.Int("drop"));
		me["money"] += m.Int("money");
		Echo("You kill the " + m.Name.ToLower() + "! You get " + m.Int("exp") + " experience and " + m.Int("money") + " coins.");
		Tx(px, py, "+" + m.Int("exp") + " exp", Gold);
		GainExp(m.Int("exp"));
		Send("ed_" + P.I(m.Int("respawn", 30)) + P.S("The " + m.Name.ToLower() + " returns"));
		Guide("You killed the " + m.Name.ToLower() + "!", "G");
		// the tutorial's player has learnt to fight: the tutorial ends as a death does, with its own reason
		if (me.Occ == "tutorial") { Die("Tutorial finished: the " + m.Name.ToLower() + " is dead"); return; }
		if (me["quest"] == 1)
		{
			me["quest"] = 2;
			Send("cd_" + P.S("Return to " + World.Person.Name + " " + Route(World.Person, "Return to " + World.Person.Name, World.Person.Name + " waits on the square")));
		}
	}

	/// <summary>a quest route as GameGuide.getRoute reads it</summary>
	static string Route(Placed to, string caption, string text) =>
		"[caption=" + caption + ";area=" + World.FileName + ";x=" + to.X + ";y=" + to.Y + ";text=" + text + "]";

	void Tick()
	{
		if (dead) return;
		ticks++;
		Placed m = World.Monster;
		if (!malive)
		{
			if (ticks >= respawnAt && !(px == m.X && py == m.Y))
			{
				malive = true; mx = m.X; my = m.Y; mhp = m.Int("hp");
				Send("ed_" + P.I(0));
				Echo("You hear a squeak: the " + m.Name.ToLower() + " is back.");
			}
		}
		else if (World.Dist(px, py, mx, my) <= 1) Bite();
		else if (World.Dist(px, py, mx, my) <= m.Int("near", 6))
		{
			int bx = mx, by = my, best = World.Dist(px, py, mx, my) * 100;
			for (int dx = -1; dx <= 1; dx++)
				for (int dy = -1; dy <= 1; dy++)
				{
					int nx = World.FixX(mx + dx), ny = World.FixY(my + dy);
					if ((nx == px && ny == py) || (dx == 0 && dy == 0) || Blocked(nx, ny)) continue;
					int score = World.Dist(px, py, nx, ny) * 100 + Math.Abs(World.FixX(px - nx + World.W / 2) - World.W / 2) + Math.Abs(World.FixY(py - ny + World.H / 2) - World.H / 2);
					if (score < best) { best = score; bx = nx; by = ny; }
				}
			mx = bx; my = by;
		}
		if (dead) return;
		bool fighting = malive && World.Dist(px, py, mx, my) <= 1;
		if (!fighting && ticks % 8 == 0 && me["hp"] < me["hpmax"]) me["hp"]++;
		if (ticks % 5 == 0 && me["mp"] < me["mpmax"]) me["mp"]++;
		if (ticks % 30 == 0)
		{
			if (me["food"] > 0) me["food"]--;
			else
			{
				me["hp"]--;
				Echo("You are starving! Eat something.");
				if (me["hp"] <= 0) { Die("Starved to death"); return; }
			}
			Store(false);
		}
		Refresh();
	}

	void Bite()
	{
		Placed m = World.Monster;
		if (rnd.Next(100) < 25) { Tx(px, py, "miss", White); return; }
		int damage = Math.Max(1, 1 + rnd.Next(m.Int("damage")) - Worn(it => it.Ac) / 3);
		me["hp"] = Math.Max(0, me["hp"] - damage);
		Hit(px, py, damage, me["hp"] * 100 / me["hpmax"]);
		Echo("The " + m.Name.ToLower() + " bites you.");
		if (me["hp"] == 0) Die("Killed by a " + m.Name.ToLower());
	}

	/// <summary>ov: the player is gone from the account (a later login creates a new one); the client closes the connection</summary>
	void Die(string killer)
	{
		Statuses();
		long deaths, total, play;
		lock (Accounts.Gate)
		{
			account.Deaths++;
			account.TotalExp += me["exp"];
			account.PlayTime = oldPlayTime + (long)(DateTime.UtcNow - started).TotalSeconds;
			account.Players.Remove(saved);
			deaths = account.Deaths; total = account.TotalExp; play = account.PlayTime;
		}
		Accounts.Save();
		dead = true;
		playing = false;
		Send("ov " + P.L(deaths) + P.L(total) + P.L(oldPlayTime) + P.L(0) + P.L(play) + P.S(killer));
		Console.WriteLine(who + " " + me.Name + ": " + killer);
	}

	/// <summary>keeps the player (and the account's play time) in the accounts file</summary>
	void Store(bool final)
	{
		if (!playing || dead || account == null) return;
		lock (Accounts.Gate)
		{
			saved.V = new Dictionary<string, int>(me.V);
			saved.Inv = (int[])me.Inv.Clone();
			account.PlayTime = oldPlayTime + (long)(DateTime.UtcNow - started).TotalSeconds;
		}
		Accounts.Save();
		if (final) playing = false;
	}

	// ---- talk and shop ----

	void TalkStart(string caption, bool sign)
	{
		Send("ts_" + P.S(caption) + (sign ? P.I(1) : ""));
		talkFirst = true;
	}

	/// <summary>a talk line; "N)" at its start makes it an answer (TalkData.addTextLine)</summary>
	void Say(string text, int colour = 0)
	{
		if (!talkFirst) Send("tn");
		Send("ta_" + P.S(text) + P.I(colour));
		talkFirst = false;
	}

	void Talk(string id, int x, int y)
	{
		Placed pl = id == A ? World.At(x, y) : null;
		if (pl == null || pl.Kind == "tap" || pl.Kind == "chest")
		{
			Echo(id == A && malive && mx == x && my == y ? "The " + World.Monster.Name.ToLower() + " only squeaks." : "There is nobody to talk to.");
			return;
		}
		if (World.Dist(px, py, x, y) > 2) { Echo("Come closer to talk."); return; }
		if (pl.Kind == "sign")
		{
			TalkStart("Sign", true);
			foreach (string line in pl.Name.Split('|')) Say(line);
			Send("tt");
			return;
		}
		talk = pl.Kind;
		TalkStart(pl.Name, false);
		Answer(null);
	}

	/// <summary>ti: the answer chosen (the word before ')')</summary>
	void Answer(string a)
	{
		if (talk == "shopkeeper")
		{
			if (a == null) Say("Welcome to my shop, " + me.Name + "! Buy and sell to trade with me.");
			else { Send("tc"); talkFirst = true; }
			if (a == "1") foreach (int pic in World.Shop.List("stock")) Say(World.Items[pic].Name + " for " + World.Items[pic].Price + " coins");
			else if (a == "2") { Say("Come again!"); Send("tt"); talk = null; return; }
			else if (a != null) Say("Pardon?");
			Say("1) What do you sell?", Blue);
			Say("2) Farewell.", Blue);
			Send("tr");
			return;
		}
		if (talk != "person") return;
		int q = me["quest"];
		Placed rat = World.Monster;
		if (a == null) Say(q == 2 ? "You are back, " + me.Name + "! What news?" : "Greetings, traveller! Welcome to Talar.");
		else { Send("tc"); talkFirst = true; }
		if (a == "1") Say("I am " + World.Person.Name + ". I have farmed the fields of Talar for fifty years.");
		else if (a == "2" && q == 0)
		{
			// the guide's note first: a quest note shown at once empties the guide's queue, the route's question with it
			Guide("New quest: kill the " + rat.Name.ToLower() + ".", "Q");
			Say("A " + rat.Name.ToLower() + " eats our grain in the southern field. Kill it and I will give you 30 coins. " +
				Route(rat, "Kill the " + rat.Name.ToLower(), "The " + rat.Name.ToLower() + " lives in the southern field"));
			me["quest"] = q = 1;
		}
		else if (a == "2" && q == 1)
			Say("The " + rat.Name.ToLower() + " still lives in the southern field. " +
				Route(rat, "Kill the " + rat.Name.ToLower(), "The " + rat.Name.ToLower() + " lives in the southern field"));
		else if (a == "2" && q == 2)
		{
			me["quest"] = q = 3;
			me["money"] += 30;
			GainExp(20);
			Say("You killed it! Here are your 30 coins. Thank you, " + me.Name + ".");
			Tx(px, py, "+30 coins", Gold);
			Guide("Quest done: the " + rat.Name.ToLower() + ".", "G");
			Send("ch");
		}
		else if (a == "2") Say("There is no more work for now. Rest, hero.");
		else if (a == "3") { Say("Farewell, traveller."); Send("tt"); talk = null; return; }
		else if (a != null) Say(World.Person.Name + " does not understand you.");
		Say("1) Who are you?", Blue);
		Say(q == 2 ? "2) The rat is dead." : q == 3 ? "2) Is there more work?" : "2) Is there work for me?", Blue);
		Say("3) Farewell.", Blue);
		Send("tr");
	}

	void BuyList()
	{
		shop = "buy";
		Send("s1_" + P.S(World.Shop.Name) + P.S(me["money"].ToString()));
		foreach (int pic in World.Shop.List("stock"))
			Send("sa_" + P.S(World.Items[pic].Name) + P.I(World.Items[pic].Price) + P.I(pic));
		Send("sb");
	}

	void SellList()
	{
		shop = "sell";
		sellRows.Clear();
		Send("s1_" + P.S(World.Shop.Name) + P.S(me["money"].ToString()));
		for (int i = World.InvW; i < me.Inv.Length; i++)
			if (me.Inv[i] != 0 && World.Items[me.Inv[i]].Price > 0)
			{
				sellRows.Add((i, me.Inv[i]));
				Send("sa_" + P.S(World.Items[me.Inv[i]].Name) + P.I(World.Items[me.Inv[i]].Price / 2) + P.I(me.Inv[i]));
			}
		Send("ss");
	}

	void Buy(int row)
	{
		int[] stock = World.Shop.List("stock");
		if (shop != "buy" || row < 0 || row >= stock.Length) return;
		Item it = World.Items[stock[row]];
		int slot = FreeSlot(me.Inv, World.InvW);
		if (me["money"] < it.Price) { Echo("You can not afford the " + it.Name.ToLower() + "."); Guide("Not enough money for the " + it.Name.ToLower() + ".", "B"); return; }
		if (slot < 0) { Echo("You can not carry more."); return; }
		me["money"] -= it.Price;
		me.Inv[slot] = it.Pic;
		Send("pm_" + P.I(me["money"]));
		Send("si_" + P.I(it.Pic) + P.S(it.Name));
		Sound("naks");
		Echo("You buy the " + it.Name.ToLower() + " for " + it.Price + " coins.");
	}

	void Sell(int row)
	{
		if (shop != "sell" || row < 0 || row >= sellRows.Count) return;
		var (slot, pic) = sellRows[row];
		sellRows.RemoveAt(row);
		Send("sd_" + P.I(row));
		if (me.Inv[slot] != pic) { Echo("You no longer have it."); return; }
		Item it = World.Items[pic];
		me.Inv[slot] = 0;
		me["money"] += it.Price / 2;
		Send("pm_" + P.I(me["money"]));
		Echo("You sell the " + it.Name.ToLower() + " for " + it.Price / 2 + " coins.");
	}
}
