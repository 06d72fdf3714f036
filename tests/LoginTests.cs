using System;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using JalsaTor;
using Microsoft.Xna.Framework;
using Xunit;
using static TelvirioTests.GameFixture;
using static TelvirioTests.Play;

namespace TelvirioTests
{
	// Logging in (server list or manual server), creating a character, choosing a player
	[Collection("game")]
	public class LoginTests
	{
		[Fact]
		public void PlayFindsTheServerInTheListAndCreatesAnAccountItHasNot()
		{
			ToTitle();
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
			App.Game1.manualseikkaserver = false;
			// The port starts as "1" so that reading Port afterwards shows the game took the port
			// from the list instead of keeping its own.
			GamePage.port = "1";
			App.Game1.accountname = "";
			int mark = Mark();
			try
			{
				TapPlay();
				Until(() => State == GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER, 30);
			}
			finally
			{
				App.Game1.manualseikkaserver = true;
			}
			Assert.Equal("" + Port, GamePage.port);
			ServerGot(mark, "ac0");
			Assert.NotEqual("", App.Game1.accountname);
			Assert.Equal(5, Player.characters.Count);

			Shot shot = new Shot();
			// Screenshot checks: each area must show a colour taken from the named graphic.
			Assert.True(shot.Has(new Rectangle(45, 1000, 20, 200), ColourOf("graphics/talk/sign_oil")), "the character sign");
			Assert.True(shot.Has(new Rectangle(110, 450, 100, 130), ColourOf("graphics/characters/knight_small")), "the knight");
		}

		[Fact]
		public void TappingACharacterCreatesThePlayer()
		{
			NewPlayer(2);
			Assert.Equal("Barbarian", Me.occupation);
			Assert.Equal(App.Game1.playername, Me.personname);
		}

		[Fact]
		public void NoServerAlertsAndReturnsToTheTitle()
		{
			ToTitle();
			// Nothing listens on Port + 1, so the connection fails; finally puts the port back for
			// the next tests.
			GamePage.port = "" + (Port + 1);
			try
			{
				TapPlay();
				Until(() => ConsoleText.ToString().Contains("No connection to Talaria!"), 20);
				Until(() => State == GamePage.GAMESTATE_APPSTARTED, 20);
			}
			finally
			{
				GamePage.port = "" + Port;
			}
		}

		[Fact]
		public void ASecondPlayerIsChosenOnTheSelectScreen()
		{
			ToTitle();
			// The tick count makes the account name unlikely to clash with one made earlier in the
			// same server run.
			string account = "two" + Environment.TickCount64;
			CreateAccount(account, "secret", "Alvar", "Birger");
			App.Game1.accountname = account;
			App.Game1.accountpassword = "secret";
			int mark = Mark();
			TapPlay();
			Until(() => State == GamePage.GAMESTATE_LISTINGPLAYERSOK_SELECTPLAYER, 30);

			// The tap must choose Birger, the second player made, as the pl0 message the server
			// must get shows.
			Tap(200, 180 + 83 + 30);
			ServerGot(mark, "pl0  6Birger");
			Until(() => State == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING && Me.personname == "Birger", 30);
		}

		/// <summary>
		/// An account with players, made through the server's own protocol as the game makes them,
		/// its challenge answered by the game's own solver
		/// </summary>
		static void CreateAccount(string account, string password, params string[] players)
		{
			using (TcpClient c = new TcpClient("127.0.0.1", Port))
			{
				NetworkStream s = c.GetStream();
				// Messages go out as Latin-1 text, each ending with a carriage return.
				Action<string> send = m => s.Write(Encoding.Latin1.GetBytes(m + "\r"));
				StringBuilder input = new StringBuilder();
				// reply reads until it finds a whole line that starts with the given text,
				// skipping the lines before it; input keeps whatever was read past that line for
				// the next call.
				Func<string, string> reply = start =>
				{
					while (true)
					{
						string all = input.ToString();
						int end;
						while ((end = all.IndexOf('\r')) >= 0)
						{
							string line = all.Substring(0, end);
							all = all.Substring(end + 1);
							input.Clear().Append(all);
							if (line.StartsWith(start))
								return line;
						}
						byte[] b = new byte[4096];
						input.Append(Encoding.Latin1.GetString(b, 0, s.Read(b)));
					}
				};
				send("ve  6client " + GamePage.CLIENTVERSION);
				// The challenge key is taken from after the reply's first six characters.
				string key = reply("ca0").Substring(6);
				// The game's private solver is called by reflection on the running game, so the
				// answer is the one the game itself would send.
				string answer = (string)typeof(GamePage).GetMethod("solveChallenge", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Game1, new object[] { key });
				send("ca0" + GamePage.enstr(answer.ToUpper()));
				reply("ok0");
				send("ac0" + GamePage.enstr(account) + GamePage.enstr(password));
				reply("ac0");
				foreach (string player in players)
				{
					// Each player gets the knight character file and three zero numbers.
					send("pc0" + GamePage.enstr(player) + GamePage.enstr("knight.chr") + GamePage.enstr("") + GamePage.enlong(0) + GamePage.enlong(0) + GamePage.enlong(0));
					reply("pc0");
				}
				// qu0 ends the session before the socket is closed.
				send("qu0");
			}
		}
	}
}
