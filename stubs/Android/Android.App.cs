// Stand-in for the Android.App members that the game's main activity uses: the
// Activity attribute that marks the launcher activity, the Activity lifecycle that
// the launcher (Launcher.cs) calls, its UI thread, and AlertDialog. A dialog is shown
// in the console: its message, then each field of its view, read from standard input
// (Enter keeps the value shown); OK then runs the positive button's handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
	}

	public class Activity : Context
	{
		readonly BlockingCollection<Action> uiqueue = new BlockingCollection<Action>();
		Thread uithread;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual void OnBackPressed()
		{
		}

		internal void PerformCreate()
		{
			OnCreate(null);
		}

		// the game's view takes the screen: the launcher gives the game the phone's screen and touch
		public void SetContentView(View view)
		{
			Launcher.Attach(this);
		}

		public void RunOnUiThread(Action action)
		{
			lock (uiqueue)
			{
				if (uithread == null)
				{
					uithread = new Thread(() =>
					{
						foreach (Action a in uiqueue.GetConsumingEnumerable())
						{
							try
							{
								a();
							}
							catch (System.Exception e)
							{
								Console.Error.WriteLine(e);
							}
						}
					});
					uithread.IsBackground = true;
					uithread.Name = "UI thread";
					uithread.Start();
				}
			}
			uiqueue.Add(action);
		}
	}

	public class AlertDialog
	{
		public class Builder
		{
			string title;
			string message;
			View view;
			string positive;
			EventHandler<EventArgs> onpositive;

			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				this.title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				this.message = message;
				return this;
			}

			public Builder SetView(View view)
			{
				this.view = view;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<EventArgs> handler)
			{
				positive = text;
				onpositive = handler;
				return this;
			}

			public void Show()
			{
				lock (typeof(AlertDialog))
				{
					Console.WriteLine("+--- " + (title ?? "Telvirio"));
					if (message != null)
						Console.WriteLine(message);
					LinearLayout layout = view as LinearLayout;
					if (layout != null)
					{
						foreach (View v in layout.Children)
							ask(v);
					}
					onpositive?.Invoke(this, EventArgs.Empty);
					Console.WriteLine("+--- [" + (positive ?? "OK") + "]");
				}
			}

			static void ask(View v)
			{
				if (v is EditText)
				{
					EditText e = (EditText)v;
					Console.Write(e.Hint + " [" + e.Text + "]: ");
					string line = Console.ReadLine();
					if (!string.IsNullOrWhiteSpace(line))
						e.Text = line.Trim();
				}
				else if (v is CheckBox)
				{
					CheckBox c = (CheckBox)v;
					Console.Write(c.Text + " (y/n) [" + (c.Checked ? "y" : "n") + "]: ");
					string line = Console.ReadLine();
					if (!string.IsNullOrWhiteSpace(line))
						c.Checked = line.Trim().ToLower().StartsWith("y");
				}
			}
		}
	}
}
