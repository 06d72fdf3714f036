// Stand-in for what Android does for the app on a phone: it finds the main activity
// ([Activity(MainLauncher = true)]) and calls OnCreate, whose game then runs (MonoGame
// DesktopGL's Run keeps going until the game ends). When the activity sets the game's
// view as its content, the game gets the phone's whole screen (a 720x1280 portrait
// window, the whole screen under `Xvfb -screen 0 720x1280x24`), the
// Escape key becomes the back button and the mouse becomes the touchscreen (a turn of
// the mouse wheel is a two-finger pinch around the pointer).
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Android.App
{
	public static class Launcher
	{
		public static void Main()
		{
			Run(MainActivity());
		}

		public static Activity MainActivity()
		{
			Type main = typeof(Launcher).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			return (Activity)Activator.CreateInstance(main);
		}

		public static void Run(Activity activity)
		{
			activity.PerformCreate();
		}

		internal static void Attach(Activity activity)
		{
			Game game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			GraphicsDeviceManager graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
			graphics.IsFullScreen = false;
			graphics.PreferredBackBufferWidth = 720;
			graphics.PreferredBackBufferHeight = 1280;
			game.Window.KeyDown += (sender, e) =>
			{
				if (e.Key == Keys.Escape)
					activity.OnBackPressed();
			};
			TouchPanel.EnableMouseGestures = true;
			game.Components.Add(new Touchscreen(game));
		}

		// DesktopGL hands no mouse event to the TouchPanel: each frame the mouse's button and
		// position go to it as touch 0, as a finger on the screen would; a wheel turn presses
		// two fingers around the pointer, spreads or closes them and lifts them, frame by frame
		class Touchscreen : GameComponent
		{
			// SDL's own state of the mouse in the window, which follows a drag (MonoGame's Mouse reads the
			// global state, which SDL on X11 updates at the buttons only)
			static readonly Delegate mousestate = (Delegate)typeof(Game).Assembly.GetType("Sdl+Mouse").GetField("GetState").GetValue(null);
			static readonly MethodInfo addevent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
				null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
			bool down;
			Vector2 last;
			int wheel;
			int pinch;
			Vector2 pinchcentre;
			float pinchto;

			public Touchscreen(Game game) : base(game)
			{
				wheel = Mouse.GetState().ScrollWheelValue;
			}

			public override void Update(GameTime gameTime)
			{
				MouseState mouse = Mouse.GetState();
				object[] xy = { 0, 0 };
				bool pressed = (Convert.ToInt32(mousestate.DynamicInvoke(xy)) & 1) != 0;
				Vector2 position = new Vector2((int)xy[0], (int)xy[1]);
				if (pressed && !down)
					touch(0, TouchLocationState.Pressed, position, true);
				else if (pressed && position != last)
					touch(0, TouchLocationState.Moved, position, true);
				else if (!pressed && down)
					touch(0, TouchLocationState.Released, position, true);
				down = pressed;
				last = position;

				if (pinch == 1)
				{
					fingers(TouchLocationState.Moved, pinchto);
					pinch = 2;
				}
				else if (pinch == 2)
				{
					fingers(TouchLocationState.Released, pinchto);
					pinch = 0;
				}
				else if (mouse.ScrollWheelValue != wheel && !down)
				{
					pinchcentre = position;
					pinchto = mouse.ScrollWheelValue > wheel ? 140f : 60f;
					fingers(TouchLocationState.Pressed, 100f);
					pinch = 1;
				}
				wheel = mouse.ScrollWheelValue;
			}

			void fingers(TouchLocationState state, float gap)
			{
				touch(1, state, pinchcentre - new Vector2(gap / 2, 0), false);
				touch(2, state, pinchcentre + new Vector2(gap / 2, 0), false);
			}

			static void touch(int id, TouchLocationState state, Vector2 position, bool mouse)
			{
				addevent.Invoke(null, new object[] { id, state, position, mouse });
			}
		}
	}
}
