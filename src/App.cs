/*
 * Starts the game on Android and links its parts through static fields: OnCreate builds the game
 * output and the game page, gives the page this activity, shows the game's own view and runs the
 * game, so the other static members expect those fields to be set. Outgoing commands collect in
 * one shared text that Send and SendBuffer guard with a single lock. The other methods give the
 * game telemetry, the Google Play sign-in, ads and a settings dialog, posting view work to the UI
 * thread.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Xna.Framework.Media;
using PlayServices;

namespace JalsaTor
{
	/// <summary>
	/// The main activity: creates the game and hands the parts of the running game to each other
	/// </summary>
	[Activity(Label = "Telvirio", MainLauncher = true)]
	public class App : Activity
	{
		public static GamePage Game1;
		public static TelvirioGameOutput _game;
		public static App _App;
		public static bool googleplay = true;
		public static object productlock = new object();

		static string sendbuffer = "";
		static int sendbuffertaken;
		static readonly object sendbufferlock = new object();
		static TelemetryClient telemetryclient;
		static GamesSignIn signin = new GamesSignIn();

		AdView adView;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			_App = this;
			adView = new AdView(this);
			_game = new TelvirioGameOutput();
			Game1 = new GamePage();
			Game1.activity = this;
			// The content view is the View the game registered in its services, and it is set
			// before Run starts the game.
			SetContentView((View)_game.Services.GetService(typeof(View)));
			_game.Run();
		}

		public override void OnBackPressed()
		{
			// The press goes to the game and base is not called, so Android does not close the
			// activity on its own.
			_game.setBackPressed();
		}

		/// <summary>
		/// Queues a command for the connection thread; commands queued together go as separate lines
		/// </summary>
		public static void Send(string s)
		{
			lock (sendbufferlock)
			{
				// Commands are joined with '\r': queuing "a" then "b" gives "a\rb".
				sendbuffer = sendbuffer.Length > 0 ? sendbuffer + "\r" + s : s;
			}
		}

		/// <summary>
		/// What is queued; setting it empty takes away what was last read, not what was queued after it
		/// </summary>
		public static string SendBuffer
		{
			get
			{
				lock (sendbufferlock)
				{
					// Remembers how much the caller saw, so the setter cuts only that part.
					sendbuffertaken = sendbuffer.Length;
					return sendbuffer;
				}
			}
			set
			{
				lock (sendbufferlock)
				{
					// Drops the read text and the '\r' after it, then appends value. Reading
					// "a\rb" sets taken to 3; after Send("c") the text is "a\rb\rc", and setting
					// "" leaves "c". With nothing read, taken is 0 and everything is kept.
					// Math.Min keeps the cut inside the text when nothing followed the read part.
					sendbuffer = sendbuffer.Substring(Math.Min(sendbuffertaken > 0 ? sendbuffertaken + 1 : 0, sendbuffer.Length)) + value;
					sendbuffertaken = 0;
				}
			}
		}

		public static TelemetryClient TelemetryClient_
		{
			get
			{
				// Callers get null while the page is missing or statistics are off, and must check
				// for it; the client is created once, on first use.
				if (Game1 == null || Game1.disableusagestatistics)
					return null;
				if (telemetryclient == null)
					telemetryclient = new TelemetryClient(TelemetryConfiguration.CreateDefault());
				return telemetryclient;
			}
		}

		public static void connecToGooglePlay()
		{
			if (googleplay && !signin.IsConnected)
				signin.Connect();
		}

		public static void disconnectGooglePlay()
		{
			signin.Disconnect();
		}

		public void ShowAlert(string text)
		{
			RunOnUiThread(() => new AlertDialog.Builder(this).SetMessage(text).SetPositiveButton("OK", null).Show());
		}

		public int getAdHeight()
		{
			return Game1 != null && Game1.getaddsremoved4ever() ? 0 : adView.Height;
		}

		public bool showBuyButtons()
		{
			return !Game1.getaddsremoved4ever();
		}

		public void enableAds()
		{
			if (!Game1.getaddsremoved4ever())
				RunOnUiThread(() => adView.LoadAd());
		}

		/// <summary>
		/// Settings and credits
		/// </summary>
		public void showAbout()
		{
			RunOnUiThread(() =>
			{
				LinearLayout layout = new LinearLayout(this);
				CheckBox manual = new CheckBox(this) { Text = "Manual server", Checked = Game1.manualseikkaserver };
				EditText host = new EditText(this) { Hint = "Host", Text = GamePage.host };
				EditText port = new EditText(this) { Hint = "Port", Text = GamePage.port };
				// The dialog shows the volume as a whole percent, so 0.42 becomes 42.
				EditText volume = new EditText(this) { Hint = "Music volume %", Text = "" + (int)Math.Round(Game1.musicVolume * 100) };
				CheckBox help = new CheckBox(this) { Text = "Show help", Checked = Game1.showhelp };
				CheckBox statistics = new CheckBox(this) { Text = "Send usage statistics", Checked = !Game1.disableusagestatistics };
				layout.AddView(manual);
				layout.AddView(host);
				layout.AddView(port);
				layout.AddView(volume);
				layout.AddView(help);
				layout.AddView(statistics);
				new AlertDialog.Builder(this)
					.SetTitle("About Telvirio")
					.SetMessage("Telvirio, a role-playing adventure in Talaria.\nClient version " + GamePage.CLIENTVERSION + ".\nMusic: The Secret.")
					.SetView(layout)
					.SetPositiveButton("OK", (sender, e) =>
					{
						int percent;
						Game1.manualseikkaserver = manual.Checked;
						GamePage.host = host.Text;
						GamePage.port = port.Text;
						// A non-number leaves the volume as it was; numbers are clamped, so 150
						// gives 1.0 and -5 gives 0.
						if (int.TryParse(volume.Text, out percent))
							Game1.musicVolume = Math.Max(0, Math.Min(100, percent)) / 100f;
						MediaPlayer.Volume = Game1.musicVolume;
						Game1.showhelp = help.Checked;
						Game1.disableusagestatistics = !statistics.Checked;
						// Persists the changed settings through the page.
						Game1.saveAccount();
					})
					.Show();
			});
		}
	}
}
