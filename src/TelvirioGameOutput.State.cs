/*
 * Holds the game screen's shared state (textures, fonts, layout rectangles, touch and drag state)
 * and the areas received by identifier. AreaName creates or reuses a Ground per identifier and
 * routes it to the main game area or the inventory list; FreeArea undoes those links. addEchoText
 * splits a message on control characters into Writeln, EmptyLine and AppendLine, which edit
 * echotexts under its lock with the newest line at index 0. playWav only queues a sound under a
 * lock; playWavs later drains the queue and plays through pooled SoundEffectInstances. Small
 * getter and setter pairs guard single values with their own lock objects.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
 
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Android.Widget;
using Telvirio;
using System.Timers;
using JalsaTor;
using System.Threading;
using Android.Views;
using PointD = JalsaTor.TelvirioGameOutput.PPoint;

namespace  JalsaTor
{
	public partial class TelvirioGameOutput : Game
	{
		const int PICTURE_DARK = 870;
		/// <summary>
		/// Picture id that ClearMovement removes from the last go-to tile.
		/// </summary>
		public const int PICTURE_MOVEMENT = 841;
		public const int PICTURE_SHOES = 1004;
		public const int PICTURE_FLAG = 1003;
		/// <summary>
		/// Stores under commandmenulock; getCommandMenu reads under the same lock, since a 64-bit
		/// long is not guaranteed an atomic read or write on 32-bit runtimes.
		/// </summary>
		public void setCommandMenu(long t)
		{
			lock(commandmenulock)
			{
				commandmenutime = t;
			}
		}
		public long getCommandMenu()
		{
			long  r;
			lock(commandmenulock)
			{
				r=commandmenutime;
			}
			return r;
		}
		/// <summary>
		/// Number of sprite columns needed to cover the screen, rounded up so a partial column
		/// still counts; e.g. width 800 and sprite size 64 give 12.5, so 13.
		/// </summary>
		public int ScreenXWidth()
		{
			return (int)Java.Lang.Math.Ceil(((((double)screenwidth) / ((double)spritesize))));
		}
		public int ScreenYHeight() 
		{
			return (int)Java.Lang.Math.Ceil(((((double)screenheight) / ((double)spritesize))));
		}
		/// <summary>
		/// The lock is reentrant, so setCommandObjectName can call this while already holding
		/// commandobjectlock.
		/// </summary>
		public TouchCoordinates getLastCommandPos()
		{
			lock(commandobjectlock)
			{
				return flastcommandpos;
			}
		}

		/// <summary>
		/// The first call shows the full inventory. Later calls send an escape command when more
		/// than one inventory area exists. With exactly two areas the flag is also cleared now;
		/// with three or more it stays set. With a single area the view is just hidden, with a
		/// quieter sound: through playWavActual, -500 maps to volume 0.375 and -1650 to 0.0875.
		/// </summary>
		public void inventorySwitch()
		{	
			 if (!fullinventoryshown)
			 {
				 playWav("slowdown",0, -500);
				 fullinventoryshown = true;
			 }
			 else
			 { 
				 if (inventoryareas.Count > 1)
				 {				
					 App.Send("ke" + COMMAND_ESC); 
					 if (inventoryareas.Count == 2)
					 {
						 fullinventoryshown = false;
					 }
				 }
				 else
				 {
					 playWav("slowdown", 0, -1650);
					 fullinventoryshown = false;
				 }
			 }
		}
		private List<Commands> commandiconlist = new List<Commands> { Commands.EXAMINE, Commands.SEARCH, Commands.SELL, Commands.BUY, Commands.TALK, Commands.USE, Commands.GETDROP};

		/// <summary>
		/// The object name is kept only when (x, y) matches the last command position, so a reply
		/// for an older tap cannot overwrite it; the command string is stored in every case. Only
		/// Java exceptions are caught.
		/// </summary>
		public void setCommandObjectName(int x, int y,string commands, string name)
		{
			try
			{
				lock(commandobjectlock)
				{
					TouchCoordinates p = getLastCommandPos();
					if (x == p.x && y == p.y)
					{
						fcommandobjectname = name;
					}
					fcommands = commands;
				}
			}
			catch (Java.Lang.Exception e)
			{
				System.Console.Write(e.StackTrace);
			}
		}
		string fcommandobjectname = "";
		string fcommands="";
		TouchCoordinates flastcommandpos = new TouchCoordinates();
		bool pinching;
		float pinchInitialDistance;
		/// <summary>
		/// Both tables hold nine offsets and match except at indices 1, 3, 7 and 8, where this one
		/// uses smaller Y values (1, 3, 2, 4 instead of 1.5, 4, 2.5, 6).
		/// </summary>
		PPoint[] wearlocations3to2 = new PPoint[] { new PPoint(-0.5, 0d), new PPoint(-0.5, 1d), new PPoint(-3d, 1.5), new PPoint(-0.5, 3d), new PPoint(2d, 1.5), new PPoint(2d, 3d), new PPoint(-3d, 3d), new PPoint(-0.5, 2d), new PPoint(-0.5, 4d) };
		PPoint[] wearlocations = new PPoint[] { new PPoint(-0.5, 0d), new PPoint(-0.5, 1.5), new PPoint(-3d, 1.5), new PPoint(-0.5, 4d), new PPoint(2d, 1.5), new PPoint(2d, 3d), new PPoint(-3d, 3d), new PPoint(-0.5, 2.5), new PPoint(-0.5, 6d) };
		Random r = new Random();

		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;

		public Ground mainarea = null;
		/// <summary>
		/// Every known area keyed by identifier; mainarea, inventoryareas and processingarea point
		/// at entries of this map, and FreeArea clears those links on removal.
		/// </summary>
		Dictionary<String, Ground> grounds = new Dictionary<string, Ground>();
		public List<Ground> inventoryareas = new List<Ground>();
		public Ground processingarea = null;

		/// <summary>
		/// selected item: walk, put or use
		/// </summary>
		/// 
		int selecteditem = SELECTED_ITEM_WALK;
		float RotationAngle;
		long lastdrawtime = 0;
		public int screenmargin = 1;
		public bool regeneratetiles = false;

		private float f_spritesize = spritesize;
		private float displaySizeCoef = 1f;
		/// <summary>
		/// screen width in pixels
		/// </summary>
		public int screenwidth;
		/// <summary>
		/// screen height in pixels;
		/// </summary>
		public int screenheight;

		int selectplayertextheight = 83;
		int selectercharactertextheight = 240;
		int characterselectpos = 210;
		bool connectionerrorcatched;

		// shields

		private Texture2D shield_small;

		private Texture2D shield_small_active;

		private Texture2D icon_movement;
		private Texture2D icon_attack;
		private Texture2D icon_use;
		private Texture2D icon_get;
		private Texture2D icon_drop;
		private Texture2D icon_inventory;
		private Texture2D icon_heart;
		private Texture2D icon_coin;
		private Texture2D icon_help;
		private Texture2D icon_magic;
		private Texture2D icon_put;
		private Texture2D icon_talk;
		private Texture2D icon_myquests;
		private Texture2D icon_search;
		private Texture2D icon_examine;
		private Texture2D icon_buy;
		private Texture2D icon_joined;
		private Texture2D icon_sell;
		private Texture2D stopwatch;
		private Texture2D connection_problem;

		private Texture2D background;
		private Texture2D foreground;

		private Texture2D selectionScreenvaaka;
	    private Texture2D selectionScreenvaakayla;
		private Texture2D selectionScreenpysty;
		private Texture2D selectionScreenpystyoikea;
		private Texture2D selectionScreenoikeaala;
		private Texture2D selectionScreenoikeayla;
		private Texture2D selectionScreenvasenala;
		private Texture2D selectionScreenvasenyla;

		private Texture2D character_mage;
		private Texture2D character_knight;
		private Texture2D character_peasant;
		private Texture2D character_barbarian;
		private Texture2D character_tutorial;

		private Texture2D character_mage_small;
		private Texture2D character_knight_small;
		private Texture2D character_barbarian_small;
		private Texture2D character_tutorial_small;
		public static SpriteFont small8;
		public static SpriteFont small18;
		public static SpriteFont small16;
		public static SpriteFont medium22;
		public static SpriteFont medium24;
		public static SpriteFont medium28;
		public static SpriteFont medium32;
		public static SpriteFont font36;
		public static SpriteFont font48;
		public static SpriteFont font67;
		public static SpriteFont normaltext;
		public static SpriteFont largetext;
		public static SpriteFont smalltext;
		private Texture2D talk_bye;
		private Texture2D talk_blank;
		private Texture2D talk_sign;
		private Texture2D shop_buy;
		private Texture2D shop_sell;
		private Texture2D wixomil;
		private Texture2D help;
		private Texture2D emptyscroll;
		private Texture2D died;
		private Texture2D movement_pic;
		private Texture2D died_tutorial;
		private Texture2D whitepixel_;
		private Texture2D cancel_sign;
		private Texture2D end_sign;
		private Texture2D ok_sign;
		private Texture2D talar_barbarian;
		private Texture2D talar_knight;

		Texture2D target;
		Texture2D arrow;
		public static Texture2D arrowup;
		public static Texture2D questsign;
		Texture2D torso;
		Texture2D largehand;
		Texture2D largehand_hold;
		Texture2D fingerspot;
		public static Song startMusic;

		Dictionary<string, Texture2D> timepictures;
		Texture2D logo;
		Texture2D buybanner;
		Rectangle buybannerrect = new Rectangle(0, 0, 100, 100);
		public bool reloadcontent = false;

		public bool removeprogressabar = false;

		Dictionary<String, Texture2D> talkpictures = new Dictionary<string, Texture2D>();

		Rectangle statusrect = new Rectangle(0, 0, 0, 0);
		Rectangle cancel_getCoordinates = new Rectangle(0, 0, 0, 0);
		Rectangle helprectangle = new Rectangle(0, 0, 0, 0);
		Rectangle exit_ok = new Rectangle(0, 0, 0, 0);
		Rectangle died_ok = new Rectangle(0, 0, 0, 0);
		Rectangle exit_cancel = new Rectangle(0, 0, 0, 0);

		Rectangle guiderectangle = new Rectangle(0, 0, 0, 0);
		Rectangle guide_ok = new Rectangle(0, 0, 0, 0);
		Rectangle guide_nok = new Rectangle(0, 0, 0, 0);

		bool backpressed=false;
		/// <summary>
		/// A Java string used only as a lock object for backpressed.
		/// </summary>
		Java.Lang.Object backpressed_lock = new Java.Lang.String("");
		double mFadeDelay = 0.035d;
		int mAlphaValue = 1;
		int mFadeIncrement = 60; // changble variables
		System.Timers.Timer beforegamestartanimation;
		/// <summary>
		/// colorphase swings between 0 and 64 in steps of direction; see OnTimerTick2.
		/// </summary>
		int colorphase;
		int direction = 4;

		/// <summary>
		/// scroll movement, real screen top left moves without sprites. true in movement
		/// </summary>
		public bool scrolling=true; // true when we have the whole area downloaded and drawable

		public bool slowconnection = false;

		/// <summary>
		/// im connecting - doesnt really work as well as it could,
		/// </summary>
		bool showconnecting = false;

		public bool reconnecting = false;
		public bool lastreconnecting=false;

		int conpos=startconpos;

		/// <summary>
		/// The movement marker is removed only when the last go-to tile lies on the current main
		/// area; a marker on another area is left in place.
		/// </summary>
		public void ClearMovement()
		{
			App.Game1.movement ("");
			TouchCoordinates c = App.Game1.lastGoTo ();
			if (c!=null && c.g == mainarea)
				c.g.removeDP (c.x, c.y, PICTURE_MOVEMENT);
		}

		/// <summary>
		/// When the previous Writeln set newline, a fresh empty top line is opened unless the top
		/// line is already empty, so the next text starts on its own line. The flag is cleared
		/// either way.
		/// </summary>
		private void checkLine()
		{
			lock (echotexts)
			{
				if (newline)
				{
					if (echotexts.Count == 0 || !echotexts[0].Equals(""))
					{
						echotexts.Insert(0, "");
					}
				}
				newline = false;
			}
		}

		/// <summary>
		/// Wraps to the screen width minus 10 pixels as measured with the normaltext font.
		/// </summary>
		private string[] split(string msg)
		{
			return TalkData.WrapText(msg, normaltext, screenwidth - 10, false);
		}

		/// <summary>
		/// Any pending line break is applied first, then the top line is blanked, discarding
		/// partial text.
		/// </summary>
		private void EmptyLine()
		{
			checkLine();
			lock (echotexts)
			{
				if (echotexts.Count > 0)
				{
					echotexts[0] = "";
				}
			}
		}

		/// <summary>
		/// On an empty list the wrapped lines are added in order. Otherwise the text joins the top
		/// line and is rewrapped: the first piece replaces index 0 and overflow goes in at indices
		/// 1, 2 and so on, shifting older lines down. E.g. top "abc" plus " defg" wrapping to ["abc
		/// de", "fg"] gives [0]="abc de", [1]="fg". No six-line cap is applied here.
		/// </summary>
		private void AppendLine(string s)
		{
			lock (echotexts)
			{
				if (echotexts.Count == 0)
				{
					string[] lines = split(s);
					for (int i = 0; i < lines.Length; i++)
					{
						echotexts.Add(lines[i]);
					}
					return;
				}
				string[] parts = split(echotexts[0] + s);
				echotexts[0] = parts[0];
				for (int i = 1; i < parts.Length; i++)
				{
					echotexts.Insert(i, parts[i]);
				}
			}
		}

		/// <summary>
		/// Any message containing the word "cursor", in any case, is dropped.
		/// </summary>
		private void Writeln(string s)
		{
			if (System.Text.RegularExpressions.Regex.Match(s.ToLower(), "\\bcursor\\b").Success)
			{
				return;
			}
			s = s.Trim();
			checkLine();
			lock (echotexts)
			{
				// A line equal to the current top line is skipped, so repeated messages do not
				// stack.
				if (echotexts.Count == 0 || !echotexts[0].Equals(s))
				{
					if (echotexts.Count == 0)
					{
						// Inserting the wrapped lines at index 0 from last to first leaves them in
						// original order: [A,B,C] becomes C, then B,C, then A,B,C.
						string[] lines = split(s);
						for (int i = 0; i < lines.Length; i++)
						{
							echotexts.Insert(0, lines[lines.Length - 1 - i]);
						}
					}
					else
					{
						AppendLine(s);
					}
					// Marks that the next write must open a new line (see checkLine), then trims
					// to six entries by dropping the highest indices, the oldest lines.
					newline = true;
					while (echotexts.Count > 6)
					{
						echotexts.RemoveAt(6);
					}
				}
			}
		}

		public void addEchoText(string msg)
		{
			string line = "";
			msg = msg.Trim();
			for (int i = 0; i < msg.Length; i++)
			{
				char ch = msg[i];
				if (ch == '\u0002')
				{
					EmptyLine();
					line = "";
					continue;
				}
				if (ch == '\u000E')
				{
					Writeln(line);
					line = "";
					continue;
				}
				line = line + ch;
			}
			if (line.Length > 0)
			{
				AppendLine(line);
			}
		}

		/// <summary>
		/// An unknown identifier leaves g null; removing a missing key from the dictionary is a
		/// no-op. Removal from inventoryareas happens under its lock and also hides the full
		/// inventory view.
		/// </summary>
		public void FreeArea(string Identifier)
		{
			Ground g = null;
			if (grounds.ContainsKey(Identifier))
			{
				g = grounds[Identifier];
			}
			grounds.Remove(Identifier);
			if (inventoryareas.Contains(g))
			{
				lock (inventoryareas)
				{
					inventoryareas.Remove(g);
					fullinventoryshown = false;
				}
			}
			if (mainarea == g)
			{
				mainarea = null;
			}
			if (processingarea == g)
			{
				processingarea = null;
			}
		}

		/// <summary>
		/// Returns true only when the identifier is new. For an existing area the passed size and
		/// names are not copied into it; only xposend and yposend below are refreshed.
		/// processingarea is set to the area in every case.
		/// </summary>
		public bool AreaName(char Screentype, string Identifier, int width, int height, string filename, string displayname, string SurroundName, int SurroundVisualDistance, int SurroundLightType, int GroundType)
		{
			bool newarea = false;
			bool areachanged = false;
			Ground oldmainarea = mainarea;
			Ground g = null;
			if (grounds.ContainsKey(Identifier))
			{
				g = grounds[Identifier];
			}
			else
			{
				g = new Ground();
				grounds.Add(Identifier, g);
				g.SetGroundWidthHeight(width, height);
				g.identifier = Identifier;
				g.filename = filename;
				g.DisplayName = displayname;
				g.SurroundName = SurroundName;
				g.SurroundVisualDistance = SurroundVisualDistance;
				g.SurroundLightType = SurroundLightType;
				g.GroundType = GroundType;
				// Per-tile arrays are sized once from the width and height given on first sight;
				// groundXYSeen is a flat array of width*height entries.
				g.groundXY = new List<TPicture>[g.getWidth(), g.getHeight()];
				g.groundXYSeen = new byte[g.getWidth() * g.getHeight()];
				g.visualXY = new int[g.getWidth(), g.getHeight()];
				g.Screentype = Screentype;
				newarea = true;
			}
			if (g.Screentype == Ground.GROUNDTYPE_GAMEAREA)
			{
				// Switching main area saves and resets the old area's visual data before loading
				// the new one's; an area with DimTraces lighting has its visual data cleared
				// first.
				if (g != mainarea)
				{
					if (g.SurroundLightType == Ground.DimTraces)
					{
						g.clearVisual();
					}
					ClearMovement();
					if (mainarea != null)
					{
						mainarea.SaveVisual();
						mainarea.clearlastCalcRound();
					}
					g.clearlastCalcRound();
					if (mainarea != null)
						mainarea.clearPT();
					mainarea = g;
					mainarea.LoadVisual();
					areachanged = true;
				}
				// Top-left is marked unset only on a real change of main area, so a repeated call
				// for the same area keeps the current view.
				if (oldmainarea != mainarea)
				{
					mainarea.setTopLeftSet(false);
				}
				mainarea.fvisualinuse = true;
			}
			else if (g.Screentype == Ground.GROUNDTYPE_PEINVENTORY || g.Screentype == Ground.GROUNDTYPE_CHESTINVENTORY)
			{
				if (!inventoryareas.Contains(g))
				{
					inventoryareas.Add(g);
				}
				int gwidth = g.getWidth();
				if (g.Screentype == Ground.GROUNDTYPE_PEINVENTORY)
				{
					g.xposdelta = 0;
					// Example with screenheight 1200, width 4 and origspritesize 100: -800 + 200 -
					// 150 = -450. For screen widths from 720 to 1022 a further 0.8 sprite is
					// subtracted, giving -530. On a 3:2 screen the value is recomputed with a
					// 2-sprite offset (-600), replacing the width adjustment.
					g.yposdelta = (int)(-screenheight * 2f / 3f + gwidth * origspritesize / 2 - origspritesize * 1.5);
					if (screenwidth > 719 && screenwidth < 1023)
					{
						g.yposdelta = (int)(g.yposdelta - origspritesize * 0.3f - origspritesize * 0.5f);
					}
					if (Is3to2screen())
					{
						g.yposdelta = (int)(-screenheight * 2f / 3f + gwidth * origspritesize / 2 - origspritesize * 2d);
					}
					g.starty = 1;
				}
				else
				{
					// Centres a chest inventory horizontally: screen width 720, width 4 and sprite
					// 100 give -360 + 200 = -160.
					g.xposdelta = -screenwidth / 2 + gwidth * origspritesize / 2;
					g.yposdelta = -screenheight / 2 + g.getHeight() * origspritesize / 2 - (int)(origspritesize * 0.5f);
					g.starty = 0;
					fullinventoryshown = true;
				}
				// A zero width leaves the previous end positions untouched.
				if (width != 0)
				{
					g.xposend = width * origspritesize;
					g.yposend = height * origspritesize;
				}
			}
			processingarea = g;
			// Entering a new or different main area resets the selected action to walking, with a
			// sound, unless walking is already selected.
			if ((areachanged | newarea) && mainarea != oldmainarea && selecteditem != SELECTED_ITEM_WALK)
			{
				selecteditem = SELECTED_ITEM_WALK;
				playWav("naks", 0, -1800);
			}
			return newarea;
		}

		List<string> echotexts = new List<string>();
		long lastholdtime = 0;
		bool newline = false;

		int posx = 0;

		public double updatedtltime = 0;
		public Java.Lang.String lastusertimelock = new Java.Lang.String();
		/// <summary>
		/// Holds DateTime ticks (100-nanosecond units) as a double.
		/// </summary>
		public double lastusertime = System.DateTime.UtcNow.Ticks;
		public bool fullinventoryshown;
		private TouchLocation lastpress;
		private long presseventstarted;
		private int holdcount;
		public bool notTapFired=false;
		public bool notap=true;
		float commandmenuscale = 1f;
		long commandmenutime;
		bool dragerror;
		// object 1,2,3,4 under mouse and some commands
		readonly Java.Lang.Object commandobjectlock = new Java.Lang.String();

		readonly Java.Lang.Object commandmenulock = new Java.Lang.String();


		private bool draggintalk;
		public TPicture dragitem;
		TouchCoordinates dragstartplace;
		Vector2 dragcurrentpos;
		Vector2 talkdraglastpos;

		public bool draggingmove=false;

		int iconsxpos=10000;
		int iconsypos;
		long lastcommandtime;
		int iconspacerx = 200;
		int iconspacery = 130;
		int appstartedboxleft = button_playx - 30;
		int appstertedboxright = button_playx + 270;
		int appstartedboxplaytop = 230;
		int appstartedboxplaybottom = 430;
		int appstartedboxsettingstop = 500;
		int appstartedboxsettingsbottom = 700;
		int echotexttoppos;
		float leftmenuscale = 1f;

		/// <summary>
		/// Initialized = ready for commands
		/// </summary>
		public bool initialized = false;


		int tldx = 0;
		int tldy = 0;

		int mainareatop = 0;
		int mainarealeft = 0;
		int byeformtop = 0;
		int byeformleft = 0;
		int byeformright = 0;
		int byeformbottom = 0;

		int jokertoppos = 0;
		int jokerrightpos = 0;
		long byeclosetime;
		float wicomilscale = 1f;

		public int mainyposdelta=0;
		public int wx = 0;
		public int wy = 0;
		public bool statusshown = false;
		public bool exitshown = false;

		private Dictionary<String,List<SoundEffectInstance>> soundsinstances = new Dictionary<string,List<SoundEffectInstance>>();
		private Dictionary<String, SoundEffect> sounds = new Dictionary<string, SoundEffect>();
		long lastmovetime=0;
		long lastattacktime=0;
		public InfoState _isshowingstatuspage = InfoState.HELP;
		private Java.Lang.String isshowingstatuspagelock = new Java.Lang.String();
		bool switchingitemmode = false;
		long lastmodeswitch = 0;

		/// <summary>
		/// Guarded by isshowingstatuspagelock, as is the matching getter.
		/// </summary>
		public void setIsShowingtatusPage(InfoState s)
		{
			lock(isshowingstatuspagelock)
			{
				_isshowingstatuspage = s;
			}
		}
		public InfoState getIsShowingtatusPage()
		{
			InfoState r;
			lock(isshowingstatuspagelock)
			{
				r = _isshowingstatuspage;
			}
			return r;
		}
		TouchCoordinates lasttapos=new TouchCoordinates();
		bool commangetdropisddrop = false;
		float tapscale = 2f;
		float jokerscale = 0.7f;
		bool haslastvalues = false;
		Vector2 lastcompasspos = new Vector2(0f,0f);
		float LastTargetAngle = 0f;
		/// <summary>
		/// Converts the area's top-left plus the player's offset through FixX and FixY; mainarea
		/// must be set or this throws a NullReferenceException.
		/// </summary>
		public Microsoft.Xna.Framework.Point playerXY()
		{
			Microsoft.Xna.Framework.Point p = new Microsoft.Xna.Framework.Point();
			p.X = mainarea.FixX(mainarealeft + App.Game1.player.deltaxpos);
			p.Y = mainarea.FixY(mainareatop + App.Game1.player.deltaypos);
			return p;
		}
		bool textshowing = false;




		/// <summary>
		/// Requests a full-screen portrait back buffer of 800 by 480. The View service must be
		/// registered before setSystemUiVisilityMode runs, because that method fetches it from
		/// Services.
		/// </summary>
		public TelvirioGameOutput()
		{
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";

			graphics.IsFullScreen = true; 
			graphics.PreferredBackBufferWidth=800;
			graphics.PreferredBackBufferHeight=480;
			graphics.SupportedOrientations = DisplayOrientation.Portrait;
			Services.AddService(typeof(View), new View(App._App));
			setSystemUiVisilityMode();
			// The 30 ms timer raises Elapsed on a thread-pool thread, so OnTimerTick2 runs apart
			// from the game loop; setting Enabled to true already starts it, and Start does the
			// same.
			beforegamestartanimation = new System.Timers.Timer(30);

			beforegamestartanimation.Elapsed += new ElapsedEventHandler(OnTimerTick2);


		
			beforegamestartanimation.AutoReset = true;

			beforegamestartanimation.Enabled = true;
			leftscreenpos = spritesize*10;
			beforegamestartanimation.Start();
		}
		protected void OnTimerTick2(object source, ElapsedEventArgs e)
		{

			// Until the state is logged in and playing, the screen position drifts one pixel per
			// tick on both axes under lockscreenpos.
			if (App.Game1.getGameState() != GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING)
			{
				lock (TelvirioGameOutput.lockscreenpos)
				{
					topscreenpos++;
					leftscreenpos++;
				}
			}
			colorphase += direction;
			
			
			// Ping-pong in steps of 4: 60 becomes 64 (kept), next tick gives 68, which is clamped
			// to 64 and reverses, so the top value shows for two ticks; the bottom works the same
			// way.
			if (colorphase > 64)
			{
				direction = -direction;
				colorphase = 64;
			}
			if (colorphase < 0)
			{
				direction = -direction;
				colorphase = 0;
			}
		}

		readonly List<soundItem> items = new List<soundItem>();

		/// <summary>
		/// Only queues the request; playWavs plays it later. balance becomes the pan and volume is
		/// clamped in playWavActual.
		/// </summary>
		public void playWav(String Identifier, int balance, int volume )
		{
			soundItem x = new soundItem(null);
			x.Identifier = Identifier;
			x.volume = volume;
			x.pan = balance;
			lock (items)
			{
				items.Add(x);
			}
		}
		


		/// <summary>
		/// The queue is copied and cleared under the lock so playback runs outside it. Only the
		/// first six queued sounds of each drain are played; the rest are dropped with the cleared
		/// queue.
		/// </summary>
		private void playWavs()
		{
			List<soundItem> temp = new List<soundItem>();
			lock (items)
			{
				items.ForEach(item => temp.Add(new soundItem(item)));
				items.Clear();
			}
			int x=0;
			foreach (var item in temp)
			{
				x++;
				if (x < 7)
				{
					playWavActual(item.Identifier, item.volume, item.pan);

				}
			}

		}

		/// <summary>
		/// A pooled instance that is not playing is reused. Otherwise the SoundEffect comes from
		/// the cache or is loaded from "sounds/" plus the identifier. Identifiers ending in
		/// "sleeping" or "nosound" are never loaded, so nothing plays for them.
		/// </summary>
		private void playWavActual(String Identifier, int volume, int pan)
		{
			try
			{
				SoundEffect s = null;
				List<SoundEffectInstance> li = null;


				System.Console.Write("Playing sound:" + Identifier);
				lock (soundsinstances)
				{
					if (soundsinstances.ContainsKey(Identifier))
					{
						li = soundsinstances[Identifier];
					}
					else
					{
						li = new List<SoundEffectInstance>();
						soundsinstances.Add(Identifier, li);
					}

					SoundEffectInstance si = null;
					foreach (SoundEffectInstance sei in li)
					{
						if (sei.State != SoundState.Playing)
						{
							si = sei;
							break;
						}
					}
					if (si == null)
					{
						if(sounds.ContainsKey(Identifier))
						{
							s = sounds[Identifier];
						}
						else 
						{
							try
							{
								if (!Identifier.EndsWith("sleeping") && !Identifier.EndsWith("nosound"))
								{
									
									System.Console.Write("Loading sound:" + Identifier);
									s = Content.Load<SoundEffect>("sounds/" + Identifier);
									if (s == null)
										System.Console.Write("Value of S is null");
									sounds.Add(Identifier, s);
								}
							}
							catch (Exception ed)
							{
								// A failed load returns without caching, so the same identifier is
								// tried again on its next request.
								return;
							}
						}

					}

					if (volume < -4000) volume = -4000;
					if (volume > 0) volume = 0;

					// Volume is clamped to -4000..0 and mapped linearly: 0 gives 0.5, -1000 gives
					// 0.25 and -2000 gives 0. Anything at or below -2000 fails the fvol > 0 test
					// and stays silent.
					float fvol = 0.5f*(1.0f + volume / 2000f);
					if (fvol > 1) fvol = 1f;
					if (pan > 10000) pan = 10000;
					if (pan < -10000) pan = -10000;

					if (fvol > 0)
					{
						if (s != null || si != null)
						{
							if (si == null)
							{
								si = s.CreateInstance();
								if (si != null)
								{
									li.Add(si);
								}
							}
							if (si != null)
							{
								try
								{
									si.Pitch = 0f;
									si.Volume = fvol;
									// Pan is clamped to -10000..10000 and scaled to -1..1; e.g.
									// 2500 gives 0.25.
									float fpan = pan / 10000f;
									if (fpan < -1f) fpan = -1f;
									else if (fpan > 1f) fpan = 1f;
									si.Pan = fpan;
									si.Play();
								}
								catch (InstancePlayLimitException ex)
								{
									System.Console.Write("PlayWav failed - Too many sounds playing");
								}

							}
							if (si == null)
								System.Console.Write("NULL SOUND FOUND: Playing sound failed");
						}
					}
				}
			}
			catch (Java.Lang.Exception e)
			{
				System.Console.Write("Playing sound failed");
				System.Console.Write(e.StackTrace);
			}

		}

		/// <summary>
		/// Stores the new top-left tile and derives pixel positions from it. For a change of
		/// exactly one tile on either axis, the pixel position is set back to the old one (11 from
		/// 10 with sprite 64: 704 - 64 = 640) and the time is recorded, so the move can be shown
		/// gradually; then true is returned. No change or a jump of two or more tiles snaps and
		/// returns false.
		/// </summary>
		public bool setScreenTopLeft(int t, int l)
		{
			int oldtop = mainareatop;
			int oldleft = mainarealeft;
			mainareatop = t;
			mainarealeft = l;
			lock (lockscreenpos)
			{
				tldx = oldleft - mainarealeft;
				tldy = oldtop - mainareatop;
				leftscreenpos = mainarealeft * spritesize;
				topscreenpos = mainareatop * spritesize;
				if ((Java.Lang.Math.Abs(tldx) < 2) && (Java.Lang.Math.Abs(tldy) < 2))
				{
					if (tldx != 0 || tldy != 0)
					{
						updatedtltime = System.DateTime.UtcNow.Ticks;

						leftscreenpos += (int)(1f * spritesize * tldx);
						topscreenpos += (int)(1f * spritesize * tldy);
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Hides the status and navigation bars in sticky immersive mode using the View registered
		/// by the constructor.
		/// </summary>
		public void setSystemUiVisilityMode()
		{

			View view = (View)Services.GetService(typeof(View));
			view.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation);
		}
	}
}
