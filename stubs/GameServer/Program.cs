// Program.cs - start of the Telvirio stand-in game server: a plain stand-in for the game's server
// (not the real server), written from the client's protocol. Listens on 127.0.0.1 and ::1.
// Usage: GameServer [port (2051)] [picture.dat path] [host the server list names (127.0.0.1)]
using System.Net;
using System.Net.Sockets;

static class Program
{
	public static int Port = 2051;
	public static string ListedHost = "127.0.0.1";
	public static bool Verbose = Environment.GetEnvironmentVariable("GAMESERVER_LOG") == "1";

	static int Main(string[] args)
	{
		if (args.Length > 0) Port = int.Parse(args[0]);
		string pictures = args.Length > 1 ? args[1] : FindPictureDat();
		if (args.Length > 2) ListedHost = args[2];
		if (pictures == null || !File.Exists(pictures))
		{
			Console.Error.WriteLine("picture.dat not found (src/Content/picture.dat); give its path as the second argument");
			return 1;
		}
		World.LoadBlocking(pictures);
		World.Load(Path.Combine(AppContext.BaseDirectory, "world.txt"));
		Accounts.Load(Path.Combine(AppContext.BaseDirectory, "accounts.txt"));

		int listening = 0;
		foreach (IPAddress address in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
		{
			try
			{
				var listener = new TcpListener(address, Port);
				if (address.AddressFamily == AddressFamily.InterNetworkV6)
					listener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
				listener.Start();
				new Thread(() => Accept(listener)) { IsBackground = true }.Start();
				listening++;
				Console.WriteLine("Telvirio stand-in game server listening on " + listener.LocalEndpoint);
			}
			catch (SocketException e)
			{
				Console.Error.WriteLine("Cannot listen on " + address + " port " + Port + ": " + e.Message);
			}
		}
		if (listening == 0) return 1;
		Console.WriteLine("picture.dat: " + Path.GetFullPath(pictures) + "; accounts: " + Path.Combine(AppContext.BaseDirectory, "accounts.txt"));
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	static void Accept(TcpListener listener)
	{
		while (true)
		{
			Socket socket = listener.AcceptSocket();
			new Thread(() => new Session(socket).Run()) { IsBackground = true }.Start();
		}
	}

	/// <summary>../../src/Content/picture.dat from the working directory, else src/Content/picture.dat upward from the executable</summary>
	static string FindPictureDat()
	{
		string rel = Path.Combine("..", "..", "src", "Content", "picture.dat");
		if (File.Exists(rel)) return rel;
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
		{
			string p = Path.Combine(d.FullName, "src", "Content", "picture.dat");
			if (File.Exists(p)) return p;
		}
		string cwd = Path.Combine("src", "Content", "picture.dat");
		return File.Exists(cwd) ? cwd : null;
	}
}
