using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.App;
using JalsaTor;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelvirioTests
{
	/// <summary>
	/// Every class in the "game" collection shares this one fixture, so the server and the game
	/// start once for the run. The tests also run one at a time, because the game and its state are
	/// one per process.
	/// </summary>
	[CollectionDefinition("game")]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
	}

	/// <summary>
	/// The stand-in game server as its own process and the game started as Android starts it, in this
	/// process; the tests tap its window with xdotool, as a finger (the mouse) would.
	/// </summary>
	public class GameFixture : IDisposable
	{
		public const int Port = 2071;
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
		/// <summary>the build's configuration (Debug or Release), that of the game and the stand-in server too</summary>
		public static readonly string Configuration = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "..")).Name;
		public Process Server;
		/// <summary>the game's state and Wixomil's first text right after the start</summary>
		public static int StartState;
		public static string StartGuide;
		/// <summary>what the stand-in server logged (GAMESERVER_LOG: each message both ways)</summary>
		public static readonly List<string> ServerLog = new List<string>();
		/// <summary>what the game wrote to the console, where the Android stand-in shows its dialogs</summary>
		public static readonly StringWriter ConsoleText = new StringWriter();

		public GameFixture()
		{
			// The game thread and the test thread both write to the console, so the writer is
			// synchronized.
			Console.SetOut(TextWriter.Synchronized(ConsoleText));
			StartServer();
			IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
			// With no account file, the game starts as on a fresh install.
			if (storage.FileExists(GamePage.ACCOUNTFILENAME))
				storage.DeleteFile(GamePage.ACCOUNTFILENAME);
			Thread game = new Thread(() => Launcher.Run(Launcher.MainActivity()));
			game.IsBackground = true;
			game.Start();
			// Waits until the game is set up and 720 pixels wide, the width that every fixed tap
			// position in the tests is worked out for.
			Until(() => App._game != null && App._game.initialized && App._game.screenwidth == 720, 60);
			StartState = App.Game1.getGameState();
			StartGuide = string.Join(" ", GamePage.gameGuide.getCurrenItem().texts);
			// ABOUT: the manual server is the stand-in server on this machine
			About("y", "127.0.0.1", "" + Port, "", "", "");
		}

		/// <summary>
		/// Taps ABOUT's answers into the console, as a player types them
		/// </summary>
		public static void About(params string[] answers)
		{
			// Counts the OK boxes shown so far, so the wait below ends only at a new one. The
			// answers are queued as input before ABOUT reads them.
			int shown = ConsoleText.ToString().Split("+--- [OK]").Length;
			Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
			App._App.showAbout();
			Until(() => ConsoleText.ToString().Split("+--- [OK]").Length > shown);
		}

		public void StartServer()
		{
			string dir = Path.Combine(Root, "stubs/GameServer/bin", Configuration, "net10.0");
			// Account files left by an earlier run are removed, so the server starts without
			// accounts.
			foreach (string old in Directory.GetFiles(dir, "accounts*"))
				File.Delete(old);
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "GameServer.dll " + Port) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
			start.Environment["GAMESERVER_LOG"] = "1";
			Server = Process.Start(start);
			Server.OutputDataReceived += (s, e) =>
			{
				// Lines ending in "-> fl0" are not kept, so the 30 lines that ServerGot lists on
				// failure show other messages.
				if (e.Data != null && !e.Data.EndsWith("-> fl0"))
					lock (ServerLog)
						ServerLog.Add(e.Data);
			};
			Server.BeginOutputReadLine();
			// Standard error is redirected too, so it is read as well; otherwise a full pipe could
			// stall the server.
			Server.BeginErrorReadLine();
			Until(() =>
			{
				try
				{
					using (TcpClient c = new TcpClient("127.0.0.1", Port))
						return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}, 30);
			// A connection can succeed through another listener on the port even though the server
			// itself quit, so the process is checked as well.
			if (Server.HasExited)
				throw new InvalidOperationException("the stand-in server did not start: is port " + Port + " in use?");
		}

		public void Dispose()
		{
			if (!Server.HasExited)
				Server.Kill();
			App._game.Exit();
		}

		/// <summary>
		/// Waits until the stand-in server got a message from the game that starts so, after the mark (a count of ServerLog)
		/// </summary>
		public static void ServerGot(int mark, string start)
		{
			try
			{
				Until(() =>
				{
					lock (ServerLog)
						return ServerLog.Skip(mark).Any(l => l.Contains(" <- " + start));
				});
			}
			catch (TimeoutException)
			{
				lock (ServerLog)
					throw new TimeoutException("the server got no " + start + "; it got:\n" + string.Join("\n", ServerLog.Skip(mark).TakeLast(30)));
			}
		}

		public static int Mark()
		{
			lock (ServerLog)
				return ServerLog.Count;
		}

		public static void Until(Func<bool> condition, double seconds = 15)
		{
			if (!Within(condition, seconds))
				throw new TimeoutException("waited " + seconds + " s in vain");
		}

		/// <summary>
		/// Whether the condition comes true within the time
		/// </summary>
		static bool Within(Func<bool> condition, double seconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > seconds)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>
		/// A private field of the game, such as a button's rectangle that the last frame drew
		/// </summary>
		public static T Field<T>(object o, string name)
		{
			// A name that the object's type does not declare gives null from GetField, and so a
			// NullReferenceException here.
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(o);
		}

		public static void Xdo(string commands)
		{
			using (Process p = Process.Start(new ProcessStartInfo("xdotool", commands) { UseShellExecute = false }))
				p.WaitForExit();
		}

		public static void Tap(int x, int y)
		{
			// The 0.25 s press outlasts at least one frame, so the launcher sees it.
			Xdo("mousemove " + x + " " + y + " mousedown 1 sleep 0.25 mouseup 1 sleep 0.3");
		}

		/// <summary>
		/// Taps again while the screen has not changed, as a player does when a tap got no answer: the launcher reads
		/// the mouse once a frame, and a press that begins and ends between two slow frames is not seen at all
		/// </summary>
		public static void Tap(int x, int y, Func<bool> changed)
		{
			// At most five taps, each waiting 2 s for the change.
			for (int i = 0; i < 5; i++)
			{
				Tap(x, y);
				if (Within(changed, 2))
					return;
			}
			throw new TimeoutException("tapped " + x + ", " + y + " five times in vain");
		}

		public static void Tap(Rectangle r)
		{
			Tap(r.Center.X, r.Center.Y);
		}

		public static void Hold(int x, int y)
		{
			// A long press: held 1.6 s against a tap's 0.25 s.
			Xdo("mousemove " + x + " " + y + " mousedown 1 sleep 1.6 mouseup 1 sleep 0.3");
		}

		public static void Drag(int x1, int y1, int x2, int y2)
		{
			// the drag starts where the finger has moved past the tap's jitter (35 pixels): still on the thing
			Xdo("mousemove " + x1 + " " + y1 + " mousedown 1 sleep 0.2 mousemove " + (x1 + 25) + " " + (y1 + 25) + " sleep 0.2 mousemove " + (x1 + x2) / 2 + " " + (y1 + y2) / 2 + " sleep 0.2 mousemove " + x2 + " " + y2 + " sleep 0.3 mouseup 1 sleep 0.3");
		}

		public static void Key(string key)
		{
			// The pointer is first put over x 360, the middle of the 720-wide window.
			Xdo("mousemove 360 640 key " + key + " sleep 0.3");
		}
	}
}
