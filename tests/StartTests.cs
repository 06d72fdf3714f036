/*
 * Tests of the title screen, the ABOUT settings, the remove-ads purchase and leaving the app, run
 * in the shared "game" collection and driven through the Play helpers. The settings and purchase
 * tests change what the account saves, so each puts the old values back in a finally block, and
 * the later tests in the collection start from them. The last test does not use the shared game:
 * it starts its own game process on a new Xvfb display and checks that repeated back presses end
 * it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using JalsaTor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;
using static TelvirioTests.GameFixture;
using static TelvirioTests.Play;

namespace TelvirioTests
{
	// The start, ABOUT, leaving the app (back on the title) and the remove-ads purchase
	[Collection("game")]
	public class StartTests
	{
		[Fact]
		public void StartShowsTheTitleWithWixomilsWelcome()
		{
			Assert.Equal(GamePage.GAMESTATE_APPSTARTED, StartState);
			Assert.StartsWith("Welcome to Telvirio. I'm Wixomil", StartGuide);
			// The flags are OR'd together, so the equality fails if any gesture is missing or any
			// extra one is enabled.
			Assert.Equal(GestureType.Tap | GestureType.Hold | GestureType.FreeDrag | GestureType.DragComplete | GestureType.Pinch | GestureType.PinchComplete, TouchPanel.EnabledGestures);

			ToTitle();
			Shot shot = new Shot();
			int top = Field<int>(Output, "appstartedboxplaytop"), bottom = Field<int>(Output, "appstartedboxplaybottom");
			// The sign and the logo are one-colour placeholder pictures, so finding that colour in
			// a strip just above the PLAY box's bottom, or 400 px below it, shows that each was
			// drawn.
			Assert.True(shot.Has(new Rectangle(300, bottom - 30, 120, 20), ColourOf("graphics/talk/sign_oil")), "the PLAY sign");
			Assert.True(shot.Has(new Rectangle(120, bottom + 400, 480, 40), ColourOf("graphics/logo")), "the logo");
		}

		[Fact]
		public void AboutKeepsTheSettingsInAccountTxt()
		{
			ToTitle();
			try
			{
				About("", "127.0.0.1", "" + Port, "50", "n", "n");
				// The in-memory values are overwritten after saving, so loadAccount can only bring
				// back the expected ones by reading what About saved; the volume "50" comes back
				// as 0.5f.
				App.Game1.musicVolume = 1;
				App.Game1.showhelp = true;
				App.Game1.disableusagestatistics = false;
				GamePage.port = "1";

				App.Game1.loadAccount();
				Assert.True(App.Game1.manualseikkaserver);
				Assert.Equal("127.0.0.1", GamePage.host);
				Assert.Equal("" + Port, GamePage.port);
				Assert.Equal(0.5f, App.Game1.musicVolume);
				Assert.False(App.Game1.showhelp);
				Assert.True(App.Game1.disableusagestatistics);
				Assert.Null(App.TelemetryClient_);
			}
			finally
			{
				// This runs even when an assertion fails, so later tests get back the default
				// server, the volume "38" and help and statistics turned on; with statistics on
				// again, the telemetry client exists once more.
				About("", "", "", "38", "y", "y");
			}
			Assert.NotNull(App.TelemetryClient_);
		}

		[Fact]
		public void BuyBannerPurchaseRemovesAdsOnlyWhenPaid()
		{
			ToTitle();
			Rectangle banner = Field<Rectangle>(Output, "buybannerrect");
			Tap(banner);
			Until(() => ConsoleText.ToString().Contains("remove_ads not paid"));
			// With the billing answering not paid, the buy buttons must still show.
			Assert.True(App._App.showBuyButtons());

			PlayServices.Billing.AnswerPaidInTest(true);
			try
			{
				Tap(banner);
				Until(() => !App._App.showBuyButtons());
				// The flag is cleared in memory before loading, so only the saved account can set
				// it back to true.
				App.Game1.setaddsremoved4ever(false);
				App.Game1.loadAccount();
				Assert.True(App.Game1.getaddsremoved4ever());
				Assert.Equal(0, App._App.getAdHeight());
			}
			finally
			{
				// Billing goes back to answering not paid, and the cleared flag is saved, so that
				// ads show again in the other tests.
				PlayServices.Billing.AnswerPaidInTest(false);
				App.Game1.setaddsremoved4ever(false);
				App.Game1.saveAccount();
			}
		}

		[Fact]
		public void BackOnTheTitleEndsTheApp()
		{
			// a game of its own on a screen of its own, started as the README starts it
			int n = 90;
			// Counts up from 90 to a display that has neither an X socket nor a lock file, so that
			// this Xvfb does not clash with the display the shared game uses.
			while (File.Exists("/tmp/.X11-unix/X" + n) || File.Exists("/tmp/.X" + n + "-lock"))
				n++;
			string display = ":" + n;
			using (Process xvfb = Process.Start("Xvfb", display + " -screen 0 720x1280x24 -nolisten tcp"))
			{
				try
				{
					ProcessStartInfo start = new ProcessStartInfo("dotnet", "Telvirio.dll") { WorkingDirectory = Path.Combine(Root, "src/bin", Configuration, "net10.0"), RedirectStandardOutput = true };
					start.Environment["DISPLAY"] = display;
					using (Process game = Process.Start(start))
					{
						// Reads the redirected output asynchronously, so the game cannot block on
						// a full pipe while it runs.
						game.BeginOutputReadLine();
						// back, until the title has come and taken it
						for (int i = 0; i < 30 && !game.HasExited; i++)
						{
							// Each run moves the pointer to the middle of the 720x1280 screen,
							// presses Escape and waits a second; the loop stops after 30 presses
							// or as soon as the game has exited.
							ProcessStartInfo key = new ProcessStartInfo("xdotool", "mousemove 360 640 key Escape sleep 1");
							key.Environment["DISPLAY"] = display;
							Process.Start(key).WaitForExit();
						}
						Assert.True(game.WaitForExit(5000), "the game still runs");
						Assert.Equal(0, game.ExitCode);
					}
				}
				finally
				{
					// The display server is killed even when the game fails to exit, so it does
					// not outlive the test.
					xvfb.Kill();
				}
			}
		}
	}
}
