// Session.cs - one client connection of the Telvirio stand-in game server: the server-list HTTP request,
// the version and challenge, accounts, players, the occupations download, and then the game (Game.cs).
// A plain stand-in for the game's server (not the real server), written from the client's protocol.
using System.Net.Sockets;
using System.Text;

partial class Session
{
	/// <summary>GamePage.random100, the salt of the challenge</summary>
	const string Salt = "CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_";
	const int ClientVersion = 20160526;

	readonly Socket socket;
	readonly List<string> output = new List<string>();
	readonly Random rnd = new Random();
	string who;
	long challenge = -1;
	bool verified, closing;
	long lastSent;
	Account account;

	public Session(Socket s)
	{
		socket = s;
		who = s.RemoteEndPoint?.ToString();
	}

	void Send(string message) => output.Add(message);

	void Flush()
	{
		if (output.Count == 0) return;
		var sb = new StringBuilder();
		foreach (string m in output)
		{
			if (Program.Verbose) Console.WriteLine(who + " -> " + Show(m));
			sb.Append(m).Append('\r');
		}
		output.Clear();
		socket.Send(Encoding.Latin1.GetBytes(sb.ToString()));
	}

	static string Show(string m) => new string(m.Select(c => c < ' ' || c > '~' ? '.' : c).ToArray());

	public void Run()
	{
		Console.WriteLine(who + " connected");
		var input = new StringBuilder();
		var buffer = new byte[8192];
		long nextTick = Environment.TickCount64 + 1000;
		bool first = true;
		try
		{
			socket.NoDelay = true;
			while (!closing)
			{
				if (socket.Poll(100000, SelectMode.SelectRead))
				{
					int n = socket.Receive(buffer);
					if (n <= 0) break;
					input.Append(Encoding.Latin1.GetString(buffer, 0, n));
					if (first)
					{
						string start = input.ToString();
						if (start.Length < 4 && "GET ".StartsWith(start, StringComparison.Ordinal)) continue;
						first = false;
						if (start.StartsWith("GET ", StringComparison.Ordinal)) { ServerList(input); return; }
					}
					string all = input.ToString();
					int i;
					while (!closing && (i = all.IndexOf('\r')) >= 0)
					{
						string message = all.Substring(0, i);
						all = all.Substring(i + 1);
						if (message.Length == 0) continue;
						if (Program.Verbose) Console.WriteLine(who + " <- " + Show(message));
						try { Handle(message); }
						catch (Exception e) when (!(e is SocketException))
						{
							Console.WriteLine(who + " bad message '" + Show(message) + "': " + e.GetType().Name + " " + e.Message);
						}
					}
					input.Clear().Append(all);
				}
				if (Environment.TickCount64 >= nextTick)
				{
					nextTick += 1000;
					if (playing) Tick();
				}
				// the client shows its slow-connection icon after half a second of silence while playing
				if (playing && output.Count == 0 && Environment.TickCount64 - lastSent > 250) Send("fl0");
				if (output.Count > 0) lastSent = Environment.TickCount64;
				Flush();
			}
			Flush();
		}
		catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is IOException)
		{
		}
		finally
		{
			Store(true);
			try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			socket.Close();
			Console.WriteLine(who + " closed");
		}
	}

	/// <summary>
	/// The server list GamePage.connectToGameServer asks over HTTP (through the proxy setting the request
	/// line holds an absolute URL): a header row "ip|port" and one server row
	/// </summary>
	void ServerList(StringBuilder request)
	{
		var buffer = new byte[4096];
		while (!request.ToString().Contains("\r\n\r\n") && request.Length < 16384 && socket.Poll(5000000, SelectMode.SelectRead))
		{
			int n = socket.Receive(buffer);
			if (n <= 0) break;
			request.Append(Encoding.Latin1.GetString(buffer, 0, n));
		}
		string line = request.ToString().Split('\n')[0].Trim();
		string target = line.Split(' ').Length > 1 ? line.Split(' ')[1] : "";
		bool list = target.Contains("GameServlet") && target.Contains("operation=list");
		string body = list ? "ip|port\n" + Program.ListedHost + "|" + Program.Port : "not found\n";
		string head = (list ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: text/plain; charset=iso-8859-1\r\nContent-Length: " +
			Encoding.Latin1.GetByteCount(body) + "\r\nConnection: close\r\n\r\n";
		socket.Send(Encoding.Latin1.GetBytes(head + body));
		Console.WriteLine(who + " HTTP " + line + (list ? " -> server list" : " -> 404"));
	}

	void Handle(string m)
	{
		if (m.StartsWith("ve"))
		{
			string[] t = m.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (!int.TryParse(t[t.Length - 1], out int version) || version < ClientVersion)
			{
				Send("ve1");
				closing = true;
				return;
			}
			challenge = rnd.Next(100000, int.MaxValue);
			Send("ca0" + P.S(challenge.ToString()));
		}
		else if (m.StartsWith("ca0"))
		{
			string answer = new Rd(m, 3).Str();
			string key = challenge.ToString();
			string expected = challenge < 0 ? null : P.Md5(key + Salt.Substring((int)(challenge % 100), 10) + P.Md5(key).ToUpperInvariant());
			if (expected == null || !string.Equals(answer, expected, StringComparison.OrdinalIgnoreCase))
			{
				Console.WriteLine(who + " wrong challenge answer");
				closing = true;
				return;
			}
			verified = true;
			Send("ok0");
		}
		else if (!verified)
		{
			// nothing but the version and the challenge before the challenge is met (no0 keep-alives may come)
		}
		else if (m.StartsWith("aa0") || m.StartsWith("ac0"))
		{
			var r = new Rd(m, 3);
			string name = r.Str(), password = r.Str();
			Account a = Accounts.Find(name);
			if (m.StartsWith("ac0"))
			{
				a = Accounts.Valid(name) && Accounts.Valid(password) ? Accounts.Create(name, password) : null;
				if (a == null) { Send("ac1" + P.S("Sorry, the account can not be created")); return; }
				account = a;
				Send("ac0" + P.S(name));
			}
			else if (a == null) Send("aa1" + P.S("Login failed: account do not exist"));
			else if (a.Password != password) Send("aa1" + P.S("Login failed: the password is wrong"));
			else { account = a; Send("aa0"); }
		}
		else if (m.StartsWith("se0") || m.StartsWith("no0"))
		{
		}
		else if (m.StartsWith("qu0"))
		{
			closing = true;
		}
		else if (m.StartsWith("do1"))
		{
			Download(m.Substring(3));
		}
		else if (account == null)
		{
			if (m.StartsWith("lp0")) Send("lp1");
			else if (m.StartsWith("pl0")) Send("pl1");
			else if (m.StartsWith("pc0")) Send("pc1" + P.S("Not logged in"));
		}
		else if (m.StartsWith("lp0"))
		{
			lock (Accounts.Gate) Send("lp0" + string.Concat(account.Players.Select(p => P.S(p.Name))));
		}
		else if (m.StartsWith("pc0"))
		{
			CreatePlayer(new Rd(m, 3));
		}
		else if (m.StartsWith("pl0"))
		{
			string name = new Rd(m, 3).Str();
			PlayerSave p;
			lock (Accounts.Gate) p = account.Players.FirstOrDefault(x => x.Name == name);
			if (p == null || playing || dead) Send("pl1");
			else StartGame(p);
		}
		else if (playing)
		{
			Play(m);
		}
	}

	/// <summary>do1 file: ds0 size, db0 escaped text lines, de (GamePage.Downloadfile); only the occupations file is served</summary>
	void Download(string name)
	{
		string file = name.Replace('\\', '/').Split('/').Last().ToLowerInvariant();
		string path = Path.Combine(AppContext.BaseDirectory, file);
		if (file != "occupat.txt" || !File.Exists(path)) { Send("dc1"); return; }
		string text = File.ReadAllText(path, Encoding.Latin1).Replace("\r\n", "\n");
		Send("ds0" + Encoding.Latin1.GetByteCount(text));
		for (int i = 0; i < text.Length; i += 200)
			Send("db0" + P.Escape(text.Substring(i, Math.Min(200, text.Length - i))));
		Send("de");
	}

	/// <summary>pc0 name, character dir ("mage.chr"), modify, deaths, total experience, play time</summary>
	void CreatePlayer(Rd r)
	{
		string name = r.Str(), dir = r.Str();
		r.Str();
		long deaths = r.Long(), totalexp = r.Long(), playtime = r.Long();
		string occ = dir.Split('.')[0].ToLowerInvariant();
		if (!Accounts.Valid(name) || !World.Occupations.TryGetValue(occ, out Occupation o)) { Send("pc1" + P.S("No such character")); return; }
		lock (Accounts.Gate)
		{
			if (account.Players.Any(x => x.Name == name)) { Send("pc1" + P.S("The name is taken")); return; }
			var p = new PlayerSave { Name = name, Occ = occ, Inv = new int[World.InvW * World.InvH] };
			foreach (var kv in o.V) p[kv.Key] = kv.Value;
			p["hpmax"] = p["hp"]; p["mpmax"] = p["mp"];
			p["x"] = World.StartX; p["y"] = World.StartY; p["food"] = 100; p["level"] = 1;
			foreach (int item in o.Items)
			{
				int slot = FreeSlot(p.Inv, World.InvW);
				if (slot >= 0) p.Inv[slot] = item;
			}
			account.Players.Add(p);
			account.Deaths = Math.Max(account.Deaths, deaths);
			account.TotalExp = Math.Max(account.TotalExp, totalexp);
			account.PlayTime = Math.Max(account.PlayTime, playtime);
		}
		Accounts.Save();
		Send("pc0" + P.S(name));
	}
}
