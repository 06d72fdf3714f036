/*
 * Keeps one player's status as text fields and holds static game-wide state: the parsed character
 * list, expiring pick items, total play time with its formatted text, and the last kill reason.
 * Incoming status messages arrive as a numeric code plus a string, and Status routes each code to
 * its field under a lock on the instance. Health drops can vibrate the device, and level changes
 * send telemetry, may advance the account's rating state and refresh the tile. parseCharacters
 * fills the shared characters list, which tutorialExists and RemoveTutorial then narrow by name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.OS;

namespace JalsaTor
{
	public class Player
	{
		public long timer = 0;
		
		public int deltaxpos = 4;
		public int deltaypos = 6;
		public string eventtext = "";
		public string hp = "";
		/// <summary>
		/// Starts below any normal reading, so the first parsed current HP is stored without
		/// vibrating unless it is itself under -100.
		/// </summary>
		public int hp_value = -100;
		public string hpmax = "";
		public string exp = "";
		public static long deaths = 0;
		public static long totalexperience = 0;
        private static long totalplaytime = 0;
        private int level = 1;
        
        
        public static List<CharacterData> characters = new List<CharacterData>();
        public static List<PickItem> pickitems = new List<PickItem>();
        
        private static string killreason = "";
        private static System.Object killreason_lock = new System.Object();
        
        public static bool tutorialfinished = false;
        public static System.Object tutorialfinished_lock = new System.Object();
        
        public static long getPlayTime() 
        {
        	return totalplaytime;
        }


		/// <summary>
		/// Drops pick items older than 40,000,000 ticks, which is 4 seconds at 100 ns per tick,
		/// while holding the list's lock.
		/// </summary>
		public static void processPicItem()
		{
			double currenttime = DateTime.UtcNow.Ticks;
			
			lock(Player.pickitems)
			{
    			List<PickItem> poistettavat = new List<PickItem>();
    			foreach (PickItem pi in Player.pickitems)
    			{
    				if (currenttime - pi.createtime > 40000000)
    				{
    					poistettavat.Add(pi);
    				}
    			}
    			// Removal runs as a second pass because removing from a List during its foreach
    			// would throw.
    			foreach (PickItem pi in poistettavat)
				{
					Player.pickitems.Remove(pi);
				}
			}
		}
		
		public int getintLevel()
		{
		    return level;
		}
		
		/// <summary>
		/// Parses the level text and reports only real changes above 1; non-numeric text throws
		/// FormatException, which is caught, and level keeps its old value.
		/// </summary>
		public void setLevel(string flevel)
		{
			bool levelup = false;
			
			try{
				int old = level;
				int nlevel = System.Convert.ToInt32(flevel.Trim());
				if (nlevel != old)
				{ 
				    levelup = true;
				}
				level = nlevel;
                if (level != 0 && level != 1 && levelup)
                {
                    if (App.TelemetryClient_ != null)
                        App.TelemetryClient_.TrackEvent("PLAYER_LEVEL_" + level);
                
                    // Because of the else, an account at rated 0 that jumps past level 10 moves to
                    // 1 here, not to 3.
                    if (level > 4 && App.Game1.rated == 0)
                    {
                    	App.Game1.rated = 1;
                    	App.Game1.saveAccount();
                    }
                    else if (level > 10 && App.Game1.rated == 2)
                    {
                    	App.Game1.rated = 3;
                        App.Game1.saveAccount();
                    }
                }
			}catch(System.FormatException ex) {
				Console.Write(ex.StackTrace);
			}
		}

		public string getLevel()
		{
		    return "" + level;
		}
		
        public static void setPlayTime(long value) 
        {
        	totalplaytime = value;
        	generatePlayTimeText();
        }
        

        /// <summary>
        /// Splits seconds into h:mm:ss, e.g. 3725 gives h=1, m=floor(125/60)=2, s=5, text
        /// "1:02:05"; hours are not zero-padded.
        /// </summary>
        public static void generatePlayTimeText()
        {
        	try
        	{
        		int h = (int)System.Math.Floor(totalplaytime/3600d);
        		int m = (int)System.Math.Floor((totalplaytime - h*3600)/60d);
        		int s = (int)(totalplaytime - (h*3600) - (m*60));
        		
        		string minuutteja = "";
        		string sekunteja = "";
        		if (m < 10)
        			minuutteja = "0";
        		if (s < 10)
        			sekunteja = "0";
        		
        		totalplaytimetext = "" + h + ":" + minuutteja + m + ":" + sekunteja + s;

        	}
        	catch
        	{
        	}
        }

        public static string totalplaytimetext = "";
		
		
		/// <summary>
		/// Any reason containing "tutorial" in any letter case sets tutorialfinished; every other
		/// reason, including null, clears it.
		/// </summary>
		public static void setKillReason(string reason)
		{
			lock(killreason_lock)
			{
					killreason = reason;
					if (killreason != null && killreason.ToLower().IndexOf("tutorial") >= 0)
						tutorialfinished = true;
					else
						tutorialfinished = false;
			}
		}
		
	    public static string getKillReason()
	    {
	    	lock(killreason_lock)
	    	{
			    if (killreason == null)
				    return "";
		
			    return killreason;
	    	}
	    }
	    
		/// <summary>
		/// Status codes passed to Status; each current/max pair (such as V_STR and V_STRMAX) writes
		/// the same field.
		/// </summary>
		public const int V_NONE = 0;
		public const int V_HP = 1;
		public const int V_Speed = 2;
		public const int V_MOVESLEFT = 3;
		public const int V_EXP = 4;
		public const int V_MORAL = 5;
		public const int V_FOOD = 6;
		public const int V_STR = 7;
		public const int V_DEX = 8;
		public const int V_INT = 9;
		public const int V_CON = 10;
		public const int V_CHA = 11;
		public const int V_MAGIC = 12;
		public const int V_HPMAX = 13;
		public const int V_STRMAX = 14;
		public const int V_DEXMAX = 15;
		public const int V_INTMAX = 16;
		public const int V_CONMAX = 17;
		public const int V_CHAMAX = 18;
		public const int V_WIS = 19;
		public const int V_WISMAX = 20;
		public const int V_MAGICMAX = 21;
		public const int V_NAME = 22;
		public const int V_OCCUPATION = 23;
		public const int V_MONEY = 24;
		public const int V_PICK = 25;
		public const int V_VISUAL = 26;
		public const int V_DATE = 27;
		public const int V_SEX = 28;
		public const int V_AC = 29;
		public const int V_LEVEL = 30;
		public const int V_LEVELNAME = 31;
		
		public const int V_DATETIME = 50;
		public const int V_SURROUND = 51;
		
		
		public string moralname = "";

		public string food = "";
		public string str = "";
		public string dex = "";
		public string intelligence = "";
		public string cha = "";
		public string con = "";
		public string wis = "";
		public string mp = "";
		public string personname = "";
		public string occupation = "";
		public string money = "";
		public string sex = "";
		public string visual = "";
		public string pick = "";
		public string ac = "";
		public string datetime = "";
		public string surround = "";
		public string levelname = ""; 

		public static int speed = 4;

		public bool exists = false;

		
		/// <summary>
		/// A null value is ignored entirely; any other value marks the player as existing, even for
		/// V_NONE or an unknown code.
		/// </summary>
		public void Status(int vaikutusnro, string value)
		{
			if (value == null)
				return;
			
			lock(this)
			{
			this.exists = true;
			
			switch (vaikutusnro)
			{
			case V_NONE:
				break;
			case V_HP:
			case V_HPMAX:
				this.hp = value;
				
				// Expects "current/max" text; IndexOf > 0 requires at least one character before
				// the slash.
				if (value != null && value.IndexOf("/") > 0)
				{
					string currenthptext = value.Substring(0, value.IndexOf("/")).Trim();
					try{
						int currenthp = 0;
						int maxhp = 0;
					    if (int.TryParse(currenthptext, out currenthp))
					    {
					        // Vibration is considered only when HP fell since the last reading,
					        // e.g. from 40 to "5/40": (1 - 5/40) * 100 = 87.5, truncated to 87,
					        // above 75, so it vibrates for 87 ms.
					        if (currenthp < hp_value)
					        {
					        	int hpprosentti = 100;
					        	// If max does not parse, hpprosentti stays 100 and any drop
					        	// triggers a 100 ms vibration.
					        	if (int.TryParse(value.Substring(value.IndexOf("/")+1).Trim(),  out maxhp))
					        	{
					        		hpprosentti = (int)(( 1.0 - ((float)currenthp/(float)maxhp)) * 100);
					        		if (hpprosentti > 100)
					        			hpprosentti = 100;
					        		if (hpprosentti < 0)
					        			hpprosentti = 0;
					        	}
					        	if (hpprosentti > 75)
					        		((Vibrator)App._App.GetSystemService(Android.Content.Context.VibratorService)).Vibrate(hpprosentti);
					        }
					        // Stored whenever current parses, so the next comparison is against
					        // this reading whether or not it vibrated.
					        hp_value = currenthp;
					    }
					}
					catch (Exception)
					{
					}
				}
				break;
			case V_MORAL:
				moralname = value;
				break;
			case V_Speed:
				try{
					// The reported speed plus one, capped at 5, e.g. "2" gives 3; minwalktime
					// becomes roundtime divided by that.
					speed = System.Convert.ToInt32(value.Trim())+1;
					if (speed > 5) 
						speed = 5;
					GamePage.minwalktime = GamePage.roundtime / speed;
				}catch(System.Exception ex) {
					Console.Write(ex.StackTrace);
				}
				break;
			case V_EXP:
				exp = value;
				break;
			case V_FOOD:
				food = value;
				break;
			case V_STR:
			case V_STRMAX:
				str = value;
				break;
			case V_DEX:
			case V_DEXMAX:
				dex = value;
				break;
			case V_INT:
			case V_INTMAX:
				intelligence = value;
				break;
			case V_CON:
			case V_CONMAX:
				con = value;
				break;
			case V_CHA:
			case V_CHAMAX:
				cha = value;
				break;
			case V_WIS:
			case V_WISMAX:
				wis = value;
				break;
			case V_MAGIC:
			case V_MAGICMAX:
				mp = value;
				break;
			case V_NAME:
				personname = value;
				break;
			case V_OCCUPATION:
				occupation = value;
				break;
			case V_MONEY:
				money = value;
				break;
			case V_PICK:
				pick = value;
				break;
			case V_VISUAL:
				visual = value;
				break;
			case V_SEX:
				sex = value;
				break;
			case V_AC:
				ac = value;
				break;
			case V_LEVEL:
				setLevel(value);
			    GamePage.updateTile(this);
				break;
			case V_LEVELNAME:
				// Corrects the spelling then upper-cases the first letter; an empty name makes
				// levelname[0] throw, which is caught, leaving levelname empty.
				levelname = value.Replace("knigth", "knight");
				try{
                	levelname = "" + Char.ToUpper(levelname[0]) + levelname.Substring(1);
				}catch(System.Exception ex) {
					Console.Write(ex.StackTrace);
				}
			    GamePage.updateTile(this);
				break;
			case V_DATETIME:
				datetime = value;
				break;
			case V_SURROUND:
				surround = value;
				if (surround != null)
					surround = surround.ToLower().Replace(".bmp", "");
				break;
			}
			}
		}
		
		public static string TUTOTORIAL_TEXT = "tutorial";
		/// <summary>
		/// Matches names equal to "tutorial" ignoring case, keeping the last match; when found and
		/// the tutorial is not done, the list is cut down to just that character.
		/// </summary>
		public static bool tutorialExists(bool tutorialdone)
		{
			CharacterData toremove = null;
			bool tutorialfound = false;
			foreach (CharacterData c in Player.characters)
			{
				string name = c.getCharacterName();
				if (name != null && name.ToLower().Equals(TUTOTORIAL_TEXT))
				{
				    toremove = c;
				    tutorialfound = true;
				}
			}
			if (tutorialfound && !tutorialdone)
			{
				Player.characters.Clear();
				Player.characters.Add(toremove);
			}
			return tutorialfound;
		}
		/// <summary>
		/// When no character matches, null is passed to Remove and no entry is removed unless the
		/// list holds a null.
		/// </summary>
		public static void RemoveTutorial()
		{
			CharacterData toremove = null;
			foreach (CharacterData c in Player.characters)
			{
				string name = c.getCharacterName();
				if (name != null && name.ToLower().Equals(TUTOTORIAL_TEXT))
				{
					toremove = c;
				}
			}
			Player.characters.Remove(toremove);
		}
		
		/// <summary>
		/// Appends to the existing list without clearing it, and returns true when the list is
		/// non-empty afterwards, which can come from earlier entries.
		/// </summary>
		public static bool parseCharacters(System.IO.MemoryStream ms)
		{
			try
			{
				bool characts = false;
				bool questions = false;
				lock (Player.characters)
				{
					// Rewinds so the whole stream is read no matter where the writer left the
					// position.
					ms.Position = 0;
					System.IO.TextReader r = new System.IO.StreamReader(ms);
					string line;
					CharacterData current = null;
					while ((line = r.ReadLine()) != null)
					{
						// A "!dir" line closes the previous record and starts a new one whose
						// directory is the next line.
						if (line.StartsWith("!dir"))
						{
							if (current != null)
								Player.characters.Add(current);
							current = new CharacterData();
							current.dir = r.ReadLine();
						}
						else if (line.StartsWith("!charact"))
						{
							characts = true;
							questions = false;
						}
						else if (line.StartsWith("!questions"))
						{
							characts = false;
							questions = true;
						}
						else if (characts)
						{
							// A section line before any "!dir" leaves current null, so the
							// exception is caught and the method returns false.
							current.characts.Add(line);
						}
						else if (questions)
						{
							current.questions.Add(line);
						}
					}
					if (current != null)
						Player.characters.Add(current);
					
	
					// Closing the StreamReader also closes the MemoryStream it wraps.
					r.Close();
				}
			}
			catch (System.Exception ex)
			{
				Console.Write(ex.StackTrace);
				return false;
			}
			return Player.characters.Count > 0;
		}
	}
}
