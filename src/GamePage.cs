/*
 * Runs the client side of an online tile game. It loads saved account data and picks a game
 * server, either straight from saved settings or from an HTTP server list. It then starts a
 * background thread that connects a SocketClient, performs the login handshake and turns each line
 * from the server into map tiles, areas, texts, dialogs, shop lists and guide messages. A numeric
 * game state set through setGameState records how far the session has got; other code reads it
 * through getGameState and WaitingForReply. A 3-second timer sends keep-alives and calls
 * closeClient, which tears the session down only after toMainScreen has flagged the client for
 * closing.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Diagnostics;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Timers;

namespace JalsaTor
{
	public class GamePage
	{
		/// <summary>
		/// Plain read with no lock; the socket thread and the UI thread both write gamestate
		/// through setGameState.
		/// </summary>
		public int getGameState(){
			return gamestate;
		}
		/// <summary>
		/// Static, so the torch hint from the "vd" command is shown at most once for the life of
		/// the process.
		/// </summary>
		public static bool torchguideshown = false;
		public static string ACCOUNTFILENAME="account.txt";
		/// <summary>
		/// Sent as the version parameter of the server-list query in connectToGameServer.
		/// </summary>
		public static int CLIENTVERSION = 20160526;
		/// <summary>
		/// Static host and port are overwritten by the server-list reply in DownloadString and by
		/// loadAccount. RunClientConnection reads them when the connection starts, and the port
		/// string is converted with Convert.ToInt32.
		/// </summary>
		public static string host = "203.0.113.10";
		public static string port = "2051";

		public static GameGuide gameGuide = new GameGuide();

		/// <summary>
		/// Starts at GAMESTATE_APPSTARTED and is changed only through setGameState, which also
		/// adjusts music, ads and the guide.
		/// </summary>
		int gamestate=GAMESTATE_APPSTARTED;
		/// <summary>
		/// Loop flag for RunClientConnection. connectToTelvirioServer sets it true before starting
		/// the thread; the "ov " death command and closeClient set it false.
		/// </summary>
		bool stillRun=true;
		/// <summary>
		/// The state codes are plain static ints, not a sequence. WaitingForReply groups the ones
		/// that wait for a server answer.
		/// </summary>
		public static int GAMESTATE_USERCLOSING=99;
		public static int GAMESTATE_APPSTARTED=-1;
		public static int GAMESTATE_LOGGINTOGAMESERVER=0;
		public static int GAMESTATE_LOGGINTOGAMESERVEROK=1;
		public static int GAMESTATE_LOGGINTOGAMESERVERFAILED=2;
		public static int GAMESTATE_NEEDTOLOGIN=3;
		public static int GAMESTATE_LOGGININ=4;
		public static int GAMESTATE_LOGGININ_CREATEACCOUNT=5;
		public static int GAMESTATE_LOGGININ_CREATEACCOUNT_FAILED=51;
		public static int GAMESTATE_LOGGININFAILEDACCOUNTPASSWORD=61;
		public static int GAMESTATE_LOGGININFAILEDNOACCOUNT=6;
		public static int GAMESTATE_LOGGININFAILEDCLIENTVERSIONTOOOLD=62;
		public static int GAMESTATE_LOGGININFAILEDGAMESERVERFULL=63;
		public static int GAMESTATE_LISTPLAYER=110;
		public static int GAMESTATE_LISTINGPLAYERS=8;
        public static int GAMESTATE_LISTINGPLAYERSFAILED=9;
		public static int GAMESTATE_LISTINGPLAYERSOK_SELECTPLAYER=10;
		public static int GAMESTATE_CREATEPLAYERLOADLIST=11;
		public static int GAMESTATE_CREATEPLAYERLOADLIST_FAILED=112;
		public static int GAMESTATE_CREATEPLAYERCHOOSECHARACTER=111;
		public static int GAMESTATE_CREATEPLAYCER_ASKINTOBECREATED=115;
		public static int GAMESTATE_CREATEPLAYERCREATEPLAYER_FAILED=113;
		public static int GAMESTATE_CREATEPLAYERCREATEPLAYER_OK=114;
		public static int GAMESTATE_LOGGININASPLAYER=12;
		public static int GAMESTATE_LOGGININASPLAYEROKPLAYING=13;
		public static int GAMESTATE_LOGGININASPLAYERFAILED=14;
		public static int GAMESTATE_SEIKKASERVERDISCONNECT_FAILURE=15;
		public static int GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED=16;
		public static int GAMESTATE_SEIKKASERVERDISCONNECT_SEIKKASERVERASKEDDISCONNECT=17;
		public static int GAMESTATE_SEIKKASERVERCONNECTIONCREATION_FAILED=18;
		/// <summary>
		/// DateTime ticks of the last received server line or the last state change.
		/// </summary>
		public static long lastreceived=0;
		/// <summary>
		/// One second in DateTime ticks (100 ns each). minwalktime divides it by Player.speed with
		/// integer division; for example, a speed of 4 would give 2,500,000 ticks, a quarter second
		/// between queued key sends.
		/// </summary>
		public static int roundtime=10000000;
		public static int minwalktime=roundtime/Player.speed;
		/// <summary>
		/// Salt for solveChallenge, which takes 10 characters starting at an offset from 0 to 99,
		/// so the string must be at least 109 characters long.
		/// </summary>
		private static string random100 = "CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_CHALLENGE_SALT_PLACEHOLDER_";
		/// <summary>
		/// Used only by getSecureLetter to build account passwords; account names use the ordinary
		/// _random.
		/// </summary>
		private static readonly System.Security.Cryptography.RandomNumberGenerator secureRandom = System.Security.Cryptography.RandomNumberGenerator.Create ();

		/// <summary>
		/// Result of loadAccount: missing file, read succeeded, or an exception during reading.
		/// </summary>
		public enum filereadstatus {
			NOT_FOUND = 0,
			LOADED = 1,
			LOADERROR = -1,
		}

		/// <summary>
		/// Host of the HTTP server list queried by connectToGameServer.
		/// </summary>
		public string gameserverhost="gameserver.example";
		/// <summary>
		/// When loadAccount reads a saved host equal to this value, it keeps the current static
		/// host instead.
		/// </summary>
		public string oldhost="203.0.113.20";
		public HoldEvent holdevent=new HoldEvent();
		/// <summary>
		/// Replaced by a fresh SocketClient in closeClient, so other code should not hold on to an
		/// old instance.
		/// </summary>
		SocketClient client=new SocketClient ();
		/// <summary>
		/// Filled by loadAccount or createAccount, and written to disk by saveAccount.
		/// </summary>
		public string accountname="";
		public string accountpassword="";
		/// <summary>
		/// The constructor replaces this with a random entry from names, and loadAccount may
		/// replace it again with a saved name.
		/// </summary>
		public string playername="Testplayer";
		/// <summary>
		/// Filled from the "lp0" reply while holding a lock on the list itself.
		/// </summary>
		public List<string> players=new List<string>();
		Thread clientSocketThread;
		/// <summary>
		/// autostarted only chooses the greeting text in connectToTelvirioServer, which resets it
		/// to false.
		/// </summary>
		public bool autostart=false;
		public bool autostarted=false;
		/// <summary>
		/// Pool of given names. The constructor draws one at random as the default player name.
		/// </summary>
		string[] names = new string[]{ 
			"Abel",
			"Abiorn",
			"Absalon",
			"Adolf",
			"Adrian",
			"Aghen",
			"Aghi",
			"Aghwith",
			"Agner",
			"Agot",
			"Aki",
			"Aksel",
			"Albert",
			"Albrecht",
			"Alexander",
			"Alf",
			"Alfkil",
			"Alfred",
			"Alfrik",
			"Alfwin",
			"Alger",
			"Algot",
			"Algut",
			"Ali",
			"Alli",
			"Alvar",
			"Alvin",
			"Amandus",
			"Ambrosius",
			"Amdi",
			"Amlethus",
			"Amundi",
			"Andreas",
			"Ani",
			"Ankarl",
			"Anker",
			"Ansgar",
			"Anund",
			"Ari",
			"Arnbiorn",
			"Arnfast",
			"Arnger",
			"Arngerus",
			"Arni",
			"Arnketil",
			"Arno",
			"Arnold",
			"Arnsten",
			"Arnulf",
			"Arnwith",
			"Aron",
			"Asel",
			"Asfrith",
			"Asger",
			"Asgut",
			"Asi",
			"Askil",
			"Asl",
			"Aslak",
			"Aslef",
			"Asmund",
			"Asser",
			"Asti",
			"Astrath",
			"Asulf",
			"Aswaldi",
			"Aswith",
			"Atli",
			"Atti",
			"Aughe",
			"Auti",
			"Auwe",
			"Axelen",
			"Axeln",
			"Axilen",
			"Axlan",
			"Azur",
			"Baggi",
			"Balli",
			"Barni",
			"Barth",
			"Bassi",
			"Beghel",
			"Bendix",
			"Benedikt",
			"Bengt",
			"Bent",
			"Berengarius",
			"Berner",
			"Berngerus",
			"Bernhard",
			"Bernt",
			"Bertel",
			"Biarni",
			"Biaver",
			"Biergh",
			"Billing",
			"Biorn",
			"Birger",
			"Bise",
			"Bjerne",
			"Blek",
			"Blesse",
			"Bo",
			"Bodwar",
			"Bolde",
			"Bole",
			"Bondi",
			"Boris",
			"Botmund",
			"Botulf",
			"Botwith",
			"Bovi",
			"Boy",
			"Boye",
			"Bram",
			"Brand",
			"Brande",
			"Brawith",
			"Breide",
			"Brod",
			"Brothir",
			"Brun",
			"Bruni",
			"Brunkil",
			"Brunman",
			"Bruno",
			"Bruse",
			"Bryniulf",
			"Bryti",
			"Buggi",
			"Bulle",
			"Borge",
			"Bosi",
			"Carsten",
			"Christian",
			"Christiern",
			"Claes",
			"Claudius",
			"Claus",
			"Clement",
			"Constantin",
			"Cornelius",
			"Dagh",
			"Dan",
			"Daniel",
			"Danske",
			"David",
			"Detlef",
			"Dierf",
			"Dines",
			"Dirch",
			"Ditlev",
			"Diuri",
			"Dome",
			"Dotta",
			"Dreng",
			"Dwerg",
			"Dyri",
			"Ebbe",
			"Ebbi",
			"Edgar",
			"Edvard",
			"Edvin",
			"Ege",
			"Eggert",
			"Eghil",
			"Ejler",
			"Ejvind",
			"Elef",
			"Elevus",
			"Elias",
			"Enar",
			"Enevold",
			"Engelbrecht",
			"Engli",
			"Erhardt",
			"Erik",
			"Eringisl",
			"Erland",
			"Ernbiorn",
			"Ernst",
			"Erp",
			"Erra",
			"Esben",
			"Esbern",
			"Esbiorn",
			"Esger",
			"Esi",
			"Esir",
			"Eske",
			"Eskil",
			"Est",
			"Esti",
			"Evald",
			"Evi",
			"Ewind",
			"Farman",
			"Farthin",
			"Fasti",
			"Fastulf",
			"Fathi",
			"Fathir",
			"Felix",
			"Fet",
			"Filippus",
			"Fin",
			"Find",
			"Finulf",
			"Finwith",
			"Fliri",
			"Folki",
			"Folkmar",
			"Folmer",
			"Fot",
			"Fredegest",
			"Frethi",
			"Frithbiorn",
			"Frithlef",
			"Frosti",
			"Frothi",
			"Frosten",
			"Ful",
			"Fundin",
			"Gadde",
			"Galen",
			"Galin",
			"Galle",
			"Gamal",
			"Gangulf",
			"Gasi",
			"Gassi",
			"Gedda",
			"Georg",
			"Ger",
			"Gerbiorn",
			"Gerhard",
			"Geri",
			"Gerlak",
			"Gerlef",
			"Germar",
			"Germund",
			"Gerniot",
			"Gert",
			"Gerulf",
			"Gerwar",
			"Geting",
			"Getir",
			"Gilbert",
			"Gise",
			"Gisl",
			"Gissel",
			"Godwin",
			"Gorm",
			"Gothe",
			"Goti",
			"Graver",
			"Gravers",
			"Gregers",
			"Gren",
			"Grep",
			"Grim",
			"Grimar",
			"Grimkil",
			"Grimulf",
			"Gudmand",
			"Gummi",
			"Gunhwat",
			"Gunkil",
			"Gunlef",
			"Gunnar",
			"Gunni",
			"Gunnulf",
			"Gunsten",
			"Gunward",
			"Gunwald",
			"Guse",
			"Gustaf",
			"Gustav",
			"Gute",
			"Guthbiorn",
			"Guthbrand",
			"Guthfast",
			"Guthi",
			"Guthir",
			"Guthki",
			"Guthmar",
			"Guthmund",
			"Guthrik",
			"Guththorm",
			"Guzi",
			"Gyrth",
			"Gything",
			"Gesling",
			"Got",
			"Gotar",
			"Goti",
			"Haghbarth",
			"Haghni",
			"Hake",
			"Haki",
			"Haklang",
			"Hakun",
			"Halfdan",
			"Halli",
			"Hals",
			"Halsten",
			"Halwarth",
			"Hamund",
			"Harald",
			"Harek",
			"Harth",
			"Harthe",
			"Hartvig",
			"Hasse",
			"Hasten",
			"Hawarth",
			"Hefni",
			"Heggi",
			"Heino",
			"Helf",
			"Helghi",
			"Helmer",
			"Hemming",
			"Hen",
			"Henkil",
			"Henning",
			"Henrik",
			"Herbert",
			"Herbiorn",
			"Hereth",
			"Herewardus",
			"Herluf",
			"Herlugh",
			"Hermoth",
			"Herulf",
			"Herwarth",
			"Hiarni",
			"Hielm",
			"Hildulf",
			"Hilmer",
			"Hithin",
			"Hoat",
			"Hoghni",
			"Holm",
			"Holmger",
			"Holmsten",
			"Holmwith",
			"Holte",
			"Horsten",
			"Hovi",
			"Hubert",
			"Hughe",
			"Hugo",
			"Huldrik",
			"Hwit",
			"Hwithoveth",
			"Hok",
			"Iacobus",
			"Iarpulf",
			"Iarund",
			"Illughi",
			"Ingi",
			"Ingiald",
			"Ingifast",
			"Ingimar",
			"Ingimund",
			"Ingolf",
			"Ingulf",
			"Ingwald",
			"Ingwar",
			"Ioar",
			"Iohannes",
			"Ion",
			"Iorund",
			"Iosten",
			"Isak",
			"Iulger",
			"Iuli",
			"Iuti",
			"Ivan",
			"Iwar",
			"Jan",
			"Jannik",
			"Jeip",
			"Jens",
			"Jeppe",
			"Jes",
			"Jesper",
			"Joachim",
			"Joannes",
			"Johan",
			"Jon",
			"Jonas",
			"Jones",
			"Josef",
			"Joseph",
			"Julian",
			"Juris",
			"Jenis",
			"Jonis",
			"Jorgen",
			"Kabbi",
			"Kai",
			"Kaj",
			"Kal",
			"Kale",
			"Kalf",
			"Kamp",
			"Kari",
			"Karl",
			"Karli",
			"Karlsefni",
			"Karsten",
			"Kase",
			"Kasse",
			"Kati",
			"Ketil",
			"Ketilbiorn",
			"Ketillogh",
			"Kierulf",
			"Klak",
			"Klakke",
			"Klakki",
			"Klement",
			"Klint",
			"Knag",
			"Knut",
			"Kol",
			"Koll",
			"Kolle",
			"Konstantin",
			"Kristiarn",
			"Krok",
			"Krum",
			"Krusa",
			"Kul",
			"Kulben",
			"Kulle",
			"Kuse",
			"Lage",
			"Lagho",
			"Lars",
			"Laurentius",
			"Lave",
			"Leg",
			"Lene",
			"Lief",
			"Lippi",
			"Litle",
			"Liutulf",
			"Lok",
			"Lokki",
			"Lothen",
			"Lowe",
			"Leff",
			"Magnus",
			"Malte",
			"Malti",
			"Manderup",
			"Mandrup",
			"Mane",
			"Manni",
			"Marten",
			"Martinus",
			"Mattheus",
			"Matthias",
			"Michael",
			"Mikkel",
			"Molti",
			"Morten",
			"Muli",
			"Nafne",
			"Nafni",
			"Nakke",
			"Nanni",
			"Nase",
			"Nicolaus",
			"Niels",
			"Nigles",
			"Niklas",
			"Nisse",
			"Norman",
			"Normand",
			"Newe",
			"Odd",
			"Odder",
			"Oddger",
			"Oddi",
			"Odstanus",
			"Ofrath",
			"Olaf",
			"Oli",
			"Oluf",
			"Unoss",
			"Orm",
			"Ormar",
			"Osmund",
			"Ostman",
			"Other",
			"Othin",
			"Othinkar",
			"Ottar",
			"Ove",
			"Pa",
			"Palni",
			"Paulus",
			"Peder",
			"Petrus",
			"Pridbjorn",
			"Rafn",
			"Raggi",
			"Raghi",
			"Rand",
			"Randi",
			"Rani",
			"Rathi",
			"Rathulf",
			"Rawald",
			"Regner",
			"Regni",
			"Regnwald",
			"Reimund",
			"Rek",
			"Rether",
			"Righer",
			"Rik",
			"Rikard",
			"Riki",
			"Rikulf",
			"Ring",
			"Rink",
			"Roar",
			"Rodulf",
			"Roi",
			"Roir",
			"Rok",
			"Rolef",
			"Rolf",
			"Rosten",
			"Rother",
			"Rothger",
			"Rothmar",
			"Roulf",
			"Runi",
			"Rut",
			"Ref",
			"Rorik",
			"Roth",
			"Rothe",
			"Salmund",
			"Sam",
			"Sander",
			"Satzur",
			"Saxi",
			"Sazur",
			"Scalli",
			"Sebbi",
			"Sebiorn",
			"Selvi",
			"Semund",
			"Sibbi",
			"Siggi",
			"Sighbiorn",
			"Sighfrith",
			"Sighmar",
			"Sighmund",
			"Sighref",
			"Sighrik",
			"Sightrygg",
			"Sighwaldi",
			"Sighwarth",
			"Sighwith",
			"Simon",
			"Skaghe",
			"Skaghi",
			"Skak",
			"Skakke",
			"Skakli",
			"Skammel",
			"Skarp",
			"Skarpe",
			"Skarthi",
			"Skeggi",
			"Skjalm",
			"Skofte",
			"Skogh",
			"Skuli",
			"Smith",
			"Snari",
			"Snio",
			"Sod",
			"Sote",
			"Soti",
			"Spak",
			"Sporgh",
			"Spurgh",
			"Stak",
			"Staki",
			"Stali",
			"Star",
			"Starki",
			"Sten",
			"Stener",
			"Stenkil",
			"Stig",
			"Store",
			"Stuf",
			"Stygg",
			"Styr",
			"Styrbiorn",
			"Styreman",
			"Styrkar",
			"Styrman",
			"Sula",
			"Sulki",
			"Sutere",
			"Svantepolk",
			"Swart",
			"Swarte",
			"Swarthofthi",
			"Swave",
			"Swavi",
			"Swen",
			"Sweni",
			"Swening",
			"Swenki",
			"Swerting",
			"Sviandi",
			"Soffren",
			"Sofren",
			"Taki",
			"Tati",
			"Tatti",
			"Therir",
			"Thialvi",
			"Thiokk",
			"Tholf",
			"Thomas",
			"Thorbern",
			"Thorbiorn",
			"Thorfast",
			"Thorfin",
			"Thorgarth",
			"Thorger",
			"Thorgisl",
			"Thorgny",
			"Thorgrim",
			"Thori",
			"Thorir",
			"Thorkil",
			"Thorlaf",
			"Thormar",
			"Thormoth",
			"Thormund",
			"Thorn",
			"Thorsten",
			"Thorth",
			"Thorwith",
			"Throkil",
			"Thrond",
			"Throtti",
			"Thrugels",
			"Thrugils",
			"Thrugot",
			"Thure",
			"Thurgot",
			"Thuri",
			"Thurir",
			"Thyrger",
			"Thythger",
			"Thythkil",
			"Thythulf",
			"Tobbi",
			"Toki",
			"Tokki",
			"Tole",
			"Toli",
			"Tomas",
			"Tomi",
			"Torlacus",
			"Tosti",
			"Toti",
			"Tovi",
			"Trana",
			"Truels",
			"Trugot",
			"Truls",
			"Tryggi",
			"Tubbi",
			"Tuki",
			"Tuki",
			"Tuli",
			"Tulir",
			"Tulir",
			"Tumi",
			"Tuni",
			"Tuvi",
			"Tuvi",
			"Tyge",
			"Tyki",
			"Ubbi",
			"Udder",
			"Uddi",
			"Uffi",
			"Ufred",
			"Ulf",
			"Ulfger"
		};
			
		/// <summary>
		/// ProcessTalk holds a lock on this object while it changes the conversation lines.
		/// </summary>
		public TalkData FormTalk=new TalkData ();
		public TFormShop FormShop=new TFormShop();
		public TPictureData PictureData = new TPictureData ();

		/// <summary>
		/// System.Random is not thread-safe, so each use (constructor and getLetter) locks it.
		/// </summary>
		private Random _random=new Random();
		/// <summary>
		/// Saved with the account. Together with starttimes it decides isHelpShown.
		/// </summary>
		public bool showhelp=true;
		/// <summary>
		/// When true, connectToGameServer skips the HTTP server list and connects straight to the
		/// saved host and port.
		/// </summary>
		public bool manualseikkaserver=false;
		/// <summary>
		/// Saved as a double. setGameState plays music at this level only on the start screen and
		/// lowers it by 0.2 elsewhere.
		/// </summary>
		public float musicVolume = 0.375f;//lower music by setting this value lower
		/// <summary>
		/// loadAccount sets this to true after reading, whatever the file holds.
		/// </summary>
		public bool tutorialdone=true;
		public int rated;
		/// <summary>
		/// Raised by one on each successful player load ("pl0"); help is shown only while it is
		/// below 6.
		/// </summary>
		public int starttimes;
		public bool disableusagestatistics;
		public static double ContentActualWidth;
		public static double ContentActualHeight;
		public static Song startMusic;
		public bool playerLoaded=false;
		/// <summary>
		/// Occupation list downloaded by LoadOccupations and passed to Player.parseCharacters.
		/// </summary>
		private MemoryStream servercharacters;
		public bool musicdirty;
		/// <summary>
		/// Set by the "dd0" command.
		/// </summary>
		private bool drawDisabled=false;
		/// <summary>
		/// Set true when any server line arrives and false in closeClient.
		/// </summary>
		public bool connected=false;
		/// <summary>
		/// Pending connect task. RunClientConnection refuses to start a second connect while it is
		/// still running.
		/// </summary>
		private System.Threading.Tasks.Task connectingtask;
		/// <summary>
		/// Result of App._game.AreaName for the last "ar0". When true, "wh" replies also request
		/// the area with "re".
		/// </summary>
		private bool areacreatedlasttime=false;

		/// <summary>
		/// Counts consecutive exceptions in OnTimerTick. While no player is loaded, 10 failures in
		/// a row stop the keep-alive attempts until a later tick succeeds.
		/// </summary>
		private int ontimerfails=0;

		/// <summary>
		/// Read and written only under diedLock, through setDied and getDied.
		/// </summary>
		public bool fdied=false;
		/// <summary>
		/// Used as the lock object for addsremoved4ever and addshowtime in the accessors,
		/// loadAccount and saveAccount.
		/// </summary>
		public string itemlock="aa";
		private bool addsremoved4ever=false;
		private double addshowtime=0;
		private Object diedLock=new Object();
		public Player player=new Player();
		public App activity;
		public bool getaddsremoved4ever(){
			lock (itemlock) {
				return addsremoved4ever;
			}
		}
		public void setaddsremoved4ever(bool value){
			lock (itemlock) {
				addsremoved4ever = value;
			}
		}
		public double getAddShowTime(){
			lock (itemlock) {
				return addshowtime;
			}
		}
			
		private string movementbuffer="";
		private long movementbuffer_lasttime;
		public Object movement_lock=new Object();
		private TouchCoordinates lastmovementpos;

		/// <summary>
		/// Stores the latest touch target under lastmovementpos_lock; lastGoTo reads it under the
		/// same lock from another thread.
		/// </summary>
		public void GoTo(TouchCoordinates newpos){
			lock (lastmovementpos_lock) {
				lastmovementpos=newpos;
				}
		}
		private Object lastmovementpos_lock=new Object();
		public TouchCoordinates lastGoTo(){
			lock (lastmovementpos_lock) {
				return lastmovementpos;
			}
		}
		/// <summary>
		/// Order matters. Picture data is loaded first, then a random name is chosen, so that a
		/// saved name read by loadAccount can override it. loadAccount's version-5 branch calls
		/// App._game, so that object is used during construction. The timer starts right away, but
		/// its closeClient call does nothing until the client has been flagged for closing.
		/// </summary>
		public GamePage ()
		{
			PictureData.LoadPictureData ("picture.dat");
			lock (_random) {
				playername = names [_random.Next (0, names.Length)];
			}
			loadAccount ();
			newTimer = new System.Timers.Timer(3000); // Set up the timer for 3 seconds 
			newTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerTick); // Specify what is done when the timer is over. 
			newTimer.AutoReset = true; // make it loop forever 
			newTimer.Enabled = true;   // start it running 
			autostarted=false;
 		}

		public bool hasMovement(){
			bool c = false;
			lock (movement_lock) {
				c = movementbuffer.Length > 0;
			}
			return c;
		}
		/// <summary>
		/// Replaces the whole queue instead of appending, and zeroes the send time so that the
		/// first key goes out on the next loop pass. For example, "ddw" sends "ked", then "ked"
		/// again after minwalktime, then "kew".
		/// </summary>
		public void movement(string keys){

			lock (movement_lock) {
				movementbuffer=keys;
				movementbuffer_lasttime=0;
			}
		}

		/// <summary>
		/// True only while help is enabled and the player has been loaded fewer than 6 times.
		/// </summary>
		public bool isHelpShown(){
			return showhelp && starttimes<6;
		}

		public static void updateTile(Player fplayer){

		}
			
		/// <summary>
		/// Runs under diedLock. Only a death clears the home and hides the coordinate and exit
		/// views. Drag state is always reset, and any exception there is only logged.
		/// </summary>
		public void setDied(bool died){
			lock (diedLock) {
				fdied= died;
				if (died) {
					updateTile(null);
					Ground.deleteHome();
					TelvirioGameOutput.showgetcoordinates=false;
					App._game.exitshown=false;
				}
				try{
					App._game.draggingmove=false;
					App._game.dragitem.picture=0;
				}catch(Exception e){
					Console.Write (e.StackTrace);
					died=fdied;
				}
			}
		}
		public bool getDied(){
			bool c = false;
			lock (diedLock) {
				c = fdied;
			}
			return c;
		}
		/// <summary>
		/// True for the eight request states, but false when the client is missing or disconnected.
		/// The exception is GAMESTATE_LOGGININ, where the socket may still be connecting.
		/// </summary>
		public bool WaitingForReply(){
		bool c= App.Game1.getGameState() == GAMESTATE_LOGGININ 
				|| App.Game1.getGameState() == GAMESTATE_LOGGININASPLAYEROKPLAYING
				|| App.Game1.getGameState() == GAMESTATE_LOGGINTOGAMESERVER
				|| App.Game1.getGameState() == GAMESTATE_LISTPLAYER
				|| App.Game1.getGameState() == GAMESTATE_CREATEPLAYERLOADLIST
				|| App.Game1.getGameState() == GAMESTATE_CREATEPLAYCER_ASKINTOBECREATED
				|| App.Game1.getGameState() == GAMESTATE_LOGGININASPLAYER
				|| App.Game1.getGameState() == GAMESTATE_LOGGINTOGAMESERVEROK;
			if(c){
				if(client==null || (!client.Connected () && App.Game1.getGameState() != GAMESTATE_LOGGININ)){
					c=false;
				}
			}
			return c;
		}
		System.Timers.Timer newTimer;

		/// <summary>
		/// Plays the start music only when the game controls the media player, the state is
		/// APPSTARTED and the song is loaded. The song does not repeat.
		/// </summary>
		public void StartMainMusic()
		{
			if (MediaPlayer.GameHasControl && gamestate == GAMESTATE_APPSTARTED && TelvirioGameOutput.startMusic != null) {
				MediaPlayer.Stop ();
				MediaPlayer.Volume = musicVolume;
				MediaPlayer.Play (TelvirioGameOutput.startMusic);
				MediaPlayer.IsRepeating = false;
			}
		}
		/// <summary>
		/// Marked async but contains no await, so it runs synchronously on the caller's thread.
		/// Everything after stamping the time and storing the state depends on
		/// MediaPlayer.GameHasControl. Entering play clears the guide and the event timer; any
		/// other state enables ads. Volume is musicVolume minus 0.2, floored at 0, so 0.375 becomes
		/// 0.175 and 0.1 becomes 0.
		/// </summary>
		public async void setGameState(int state){
			GamePage.lastreceived=DateTime.UtcNow.Ticks;
			gamestate = state;

			try{
				if (MediaPlayer.GameHasControl) {
					if (gamestate == GAMESTATE_LOGGININASPLAYEROKPLAYING) {
						gameGuide.clearAll (true);
						player.timer=0;
						player.eventtext="";
					} else {
						App._App.enableAds();
					}
					if (gamestate != GAMESTATE_APPSTARTED) {
						float current = musicVolume;
						current -= 0.2f;
						if (current < 0) {
							current = 0;
						}
						MediaPlayer.Volume = current;
						App.disconnectGooglePlay ();
					} else {
						StartMainMusic ();
						App.connecToGooglePlay ();
					}
				}
			}catch(System.Exception e){
				Console.Write (e.StackTrace);
			}
		}

		/// <summary>
		/// Runs on a timer thread every 3 seconds. A "no0" keep-alive is sent only if the user
		/// acted within 2,100,000,000 ticks (210 seconds). If Send throws, ontimerfails rises and
		/// closeClient is skipped for that tick.
		/// </summary>
		void OnTimerTick(object sender, EventArgs args)
		{
			try{
				if(playerLoaded || ontimerfails < 10){
					lock (App._game.lastusertimelock) {
						if (DateTime.UtcNow.Ticks - App._game.lastusertime < 2100000000) {


							client.Send ("no0");
						}
					}
					ontimerfails=0;
				}
				closeClient ();
			}catch(Exception e){
				ontimerfails++;
				Console.Write (e.StackTrace);
			}
		}
		/// <summary>
		/// Picks a lowercase letter from the shared _random under its lock; used for account names.
		/// </summary>
		public char getLetter(){
			int r=0;
			lock (_random) {
				r = _random.Next (0, 26); // Zero to 25
			}
			return (char)('a' + r);
		}
		/// <summary>
		/// Rejection sampling: 234 is 9 × 26, so bytes 0 to 233 map evenly onto 26 letters and
		/// bytes 234 to 255 are drawn again. For example, byte 27 gives 27 % 26 = 1, which is 'b'.
		/// </summary>
		private char getSecureLetter(){
			byte[] buffer = new byte[1];
			do {
				secureRandom.GetBytes (buffer);
			} while (buffer [0] >= 234);
			return (char)('a' + buffer [0] % 26);
		}
		/// <summary>
		/// Builds a 16-letter name plus the UTC time as yyMMddHH (24 characters), with "d" added
		/// under a debugger. The password is 16 secure letters. Nothing is saved here; saveAccount
		/// runs only when the server accepts the account with "ac0".
		/// </summary>
		public void createAccount(){
			string account="";
			string password="";
			for (int a = 0; a < 16; a++) {
				account += getLetter ();
			}
			for (int a = 0; a < 16; a++) {
				password += getSecureLetter ();
			}
			accountname=account+DateTime.UtcNow.ToString ("yyMMddHH");

			if (System.Diagnostics.Debugger.IsAttached) {
				accountname += "d";
			}
			accountpassword=password;
		}
		/// <summary>
		/// Reads a versioned binary record in the same order saveAccount writes it. A field is read
		/// only when the stored version is above that field's threshold, so older files leave later
		/// fields at their current values. An exception returns LOADERROR, and fields already read
		/// keep their new values.
		/// </summary>
		public filereadstatus loadAccount(){
			System.IO.IsolatedStorage.IsolatedStorageFile myIsolatedStorage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication ();
			if (myIsolatedStorage.FileExists (ACCOUNTFILENAME)) {
				try {
					System.IO.IsolatedStorage.IsolatedStorageFileStream myFileStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream (ACCOUNTFILENAME, FileMode.Open, myIsolatedStorage);
					System.IO.BinaryReader myBR = new System.IO.BinaryReader (myFileStream);
					int version=myBR.ReadInt32 ();//version
					accountname = myBR.ReadString ();
					accountpassword = myBR.ReadString ();
					Player.deaths = myBR.ReadInt64 ();
					Player.totalexperience = myBR.ReadInt64 ();
					Player.setPlayTime (myBR.ReadInt64 ());
					if(version>1){
						// This local shadows the field; the comparison uses this.oldhost.
						string oldhost=myBR.ReadString();
						if(oldhost.Equals(this.oldhost)){
							oldhost=host;
						}
						host=oldhost;
					    port=myBR.ReadString();
					}
					if(version>2){
						playername = myBR.ReadString ();
					}
					if(version > 3){
						manualseikkaserver=myBR.ReadBoolean();
					}
					if(version > 4){
						showhelp=myBR.ReadBoolean();
						if (showhelp == false) {
							App._game.setIsShowingtatusPage (TelvirioGameOutput.InfoState.NONE);
						}
					}
					if(version > 5){
						// The value is read and discarded so that the reader stays aligned with
						// the fields that follow.
						myBR.ReadBoolean();//disableads
						disableusagestatistics=myBR.ReadBoolean();
					}
					if(version > 6){
						musicVolume = (float)myBR.ReadDouble();
					}if(version >7){
						rated = myBR.ReadInt32();
					}
					if(version > 8){
						starttimes = myBR.ReadInt32 ();
					}
					if(version > 9){
						tutorialdone = myBR.ReadBoolean ();
					}
					tutorialdone = true;

					if(version > 10){
						lock(itemlock){
							addsremoved4ever = myBR.ReadBoolean ();
							addshowtime = myBR.ReadDouble ();
						}
					}
					myBR.Close ();

					return filereadstatus.LOADED;
				}catch (System.Exception e) {
					System.Console.Write (e.StackTrace);
					return filereadstatus.LOADERROR;
				}
			}else{
				return filereadstatus.NOT_FOUND;
			}
		}
		/// <summary>
		/// Writes version 11 and every field in exactly the order loadAccount reads them, replacing
		/// the whole file. Adding a field means appending it here and adding a new version check in
		/// loadAccount. Returns false on an exception or a null stream.
		/// </summary>
		public bool saveAccount(){
			try{
				int filesavecode=11;
				System.IO.IsolatedStorage.IsolatedStorageFile myIsolatedStorage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication ();
				System.IO.IsolatedStorage.IsolatedStorageFileStream f = null; 
				using ((f = myIsolatedStorage.CreateFile (ACCOUNTFILENAME))) {
					if (f != null) {
						System.IO.BinaryWriter myBW = new  System.IO.BinaryWriter (f);
						myBW.Write (filesavecode);
						myBW.Write (accountname);
						myBW.Write (accountpassword);
						myBW.Write (Player.deaths);
						myBW.Write (Player.totalexperience);
						myBW.Write (Player.getPlayTime());
						myBW.Write(host);
						myBW.Write(port);
						myBW.Write(playername);
						myBW.Write(manualseikkaserver);
						myBW.Write(showhelp);
						myBW.Write(false);//disableads
						myBW.Write(disableusagestatistics);
						myBW.Write((double)musicVolume);
						myBW.Write(rated);
						myBW.Write(starttimes);
						myBW.Write(tutorialdone);
						lock(itemlock){
							myBW.Write(addsremoved4ever);
							myBW.Write (addshowtime);
						}
						f.Close ();
						return true;
					}
				}
			}catch(Exception e){
				Console.Write (e.StackTrace);
			}
			return false;
		}
		/// <summary>
		/// Prefixes the length, right-aligned in three characters: "abc" becomes "  3abc". DeStr
		/// reverses this, so only lengths up to 999 fit the field it reads.
		/// </summary>
		public static string enstr(string data){
			string number=""+data.Length;
			for (; number.Length < 3;) {
				number = " " + number;
			}
			return number+data;
		}
		/// <summary>
		/// Pads to the 12-character field that deLong reads.
		/// </summary>
		public static string enlong(long value){
			string number=""+value;
			for (; number.Length < 12;) {
				number = " " + number;
			}
			return number;
		}
		/// <summary>
		/// Runs on the socket thread and reads the same connection, so the main loop is blocked
		/// until it returns. "ds0" gives the size. "dc0" carries hex pairs, one character each.
		/// "db0" carries text with #0, #3 and #5 escapes. "dc1" ends without a result. "de" returns
		/// the stream only if the byte count equals the announced size. Other lines are collected
		/// and handed back through SocketClient.addReceivedText.
		/// </summary>
		MemoryStream Downloadfile(string pathfilename, string serverfilename){
			MemoryStream memstream = null;
			try{
				bool reading=true;
				string extrareceived = "";
				if (serverfilename != null && serverfilename.Length > 0) {
					client.Send ("do1" + serverfilename);
				}

				MemoryStream downloadedmemory=new MemoryStream();
				// ISO-8859-1 writes each character 0–255 as exactly one byte, so the stream length
				// can be compared with the announced size.
				TextWriter downloadedfile = new StreamWriter(downloadedmemory, Encoding.GetEncoding("ISO-8859-1"));
				
				int filesize=0;
				// Masking with int.MaxValue keeps the tick count non-negative when
				// Environment.TickCount wraps.
				int	resettimer=System.Environment.TickCount & int.MaxValue;

				while (reading && client.Connected()){
					
					if(App.SendBuffer.Length>0 && client.Connected()){
						client.Send (App.SendBuffer);
						App.SendBuffer="";
					}
					string line=client.getTelvirioCommand();
					if(line==null || line.Length<1){
						// Ends after 20,000 ms without data, or as soon as the socket drops.
						if ((System.Environment.TickCount & int.MaxValue) - resettimer > 20000 || !client.Connected()) {
							//Connection probably closed unsuccessfully, end quickly
							reading=false;
						}
					}
					else if(line.StartsWith("ds0"))
					{
						filesize=System.Convert.ToInt32(line.Substring(3));
					}
					else if(line.StartsWith("dc1"))
					{
						reading=false;
					}
					else if(line.StartsWith("dc0"))
					{
						// Two hex digits per character: "dc04142" writes 'A' and 'B'.
						for(int a=3;a<line.Length;a+=2)
						{
							char c = char.ConvertFromUtf32(int.Parse(line.Substring(a, 2), System.Globalization.NumberStyles.HexNumber))[0];
							downloadedfile.Write(c);
						}
						resettimer=System.Environment.TickCount & int.MaxValue;
					}
					else if(line.StartsWith("db0"))
					{
						for(int a=3;a<line.Length;a++)
						{
							char c = '\0';
							if (line [a] == '#') {
								a++;
								if (line [a] == '0') {
									c = '\n';
								} else if (line [a] == '3') {
									c = '\r';
								} else if (line [a] == '5') {
									c = '#';
								}
							} else {
								c = line [a];
							}
							if (c != '\0') {
								downloadedfile.Write(c);
							}
						}
						resettimer=System.Environment.TickCount & int.MaxValue;
					}
					else if(line.StartsWith("de")){
						downloadedfile.Flush();
						downloadedmemory.Flush();
						// A size mismatch leaves memstream null, so the caller treats the download
						// as failed.
						if (filesize == downloadedmemory.Length) {
							memstream = downloadedmemory;
						}
						reading = false;
					}else{
						extrareceived=extrareceived+line+"\r";
						// Unrelated lines alone end the read only after 200,000 ms without a data
						// chunk.
						if ((System.Environment.TickCount& int.MaxValue) - resettimer > 200000) {
							//Extra received should not happen, but plan B: end read if data not received properly
							reading=false;
						}
					}
				}
				if (extrareceived.Length > 0) {
					SocketClient.addReceivedText (extrareceived);
				}

			}catch(Exception e){
				Console.Write (e.StackTrace);
				memstream = null;
			}

			return memstream;
		}

		public void disableAds(){
		}
		public void enableAds(){
		}
		/// <summary>
		/// Marked async but contains no await. In automatic mode, the server list is fetched on the
		/// UI thread, and the completion handler in DownloadString goes on to connect.
		/// </summary>
		public async void connectToGameServer()
		{
			if (manualseikkaserver) {
				connectToTelvirioServer ();
			} else {
				setGameState (GAMESTATE_LOGGINTOGAMESERVER);
				string uri = "http://" + gameserverhost + "/gameserver/GameServlet?action=client&operation=list&version=" + CLIENTVERSION;

				try{
					activity.RunOnUiThread (() => {
						DownloadString (new Uri (uri));
					});
				}catch(Exception e){
					Console.Write (e.StackTrace);
				}
			}
		}

		/// <summary>
		/// The greeting depends on autostarted. stillRun must be true before the thread starts,
		/// because the loop checks it on its first pass.
		/// </summary>
		public void connectToTelvirioServer()
		{
			
			if (!autostarted) {
				gameGuide.displayText ("Good luck for your Adventure", 0, 20, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
			} else {
				gameGuide.displayText ("Get ready for a real Adventure", 0, 20, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
				autostarted = false;
			}

			try{
				setGameState (GAMESTATE_LOGGININ);

				stillRun=true;
	
				clientSocketThread = new System.Threading.Thread (new ThreadStart (() => {
					RunClientConnection(host, port);
				}));
				clientSocketThread.Start();
			}catch(Exception e){
				activity.ShowAlert("Sorry, failed to connect to TelvirioServer. Please try again little later!");
				Console.Write(e.StackTrace);
			}
		}
		/// <summary>
		/// The completion handler parses a pipe-separated table. The first line holds the column
		/// names, matched without regard to case; the second line holds the server to use. For
		/// example, "name|ip|port" followed by "s1|hostA|2051" sets host "hostA" and port "2051".
		/// Fewer than two lines shows a full-server alert and returns without connecting. Every
		/// other path, including a failed download, calls connectToTelvirioServer with whatever
		/// host and port are set.
		/// </summary>
		public Task<string> DownloadString (Uri url)
		{
			var tcs = new TaskCompletionSource<string> ();
			var wc = new WebClient ();

			wc.DownloadStringCompleted += (s, e) =>
			{
				if (!e.Cancelled && e.Error == null)
				{
					tcs.SetResult (e.Result);
					string[] lines = e.Result.Split ('\n');

					if (!manualseikkaserver) {
						if (lines.Count () < 2) {
							activity.ShowAlert ("Sorry, all Telvirio servers are full, please try a gain litlle later!");
							if (App.TelemetryClient_!=null) {
								App.TelemetryClient_.TrackEvent("ALL_SERVERS_SEIKKASERVERS_FULL");

							}
							return;
						}
						string[] headerrow = lines [0].ToLower ().Split ('|');
						int ipcolumn = Array.IndexOf (headerrow, "ip");
						int portcolumn = Array.IndexOf (headerrow, "port");

						if (ipcolumn >= 0) {
							string[] results = lines [1].Split ('|');
							if (results.Length > ipcolumn) {
								host = results [ipcolumn];
							}
							// A row too short for the port column keeps the previous port and
							// shows an alert, but still connects.
							if (results.Length > portcolumn) {
								port = results [portcolumn];
							} else {
								activity.ShowAlert ("Sorry, can't connect to GameServer. Trying to connect to latest working gameserver");
								if (App.TelemetryClient_!=null) {
									App.TelemetryClient_.TrackEvent("GAMESERVER_NOT_RESPONDING");
								}
							}
						}
					}
				}
				else
				{
					if (e.Cancelled) {
						tcs.SetCanceled ();
					} else {
						tcs.SetException (e.Error);
					}
					activity.ShowAlert ("Sorry, can't connect to GameServer. Trying to connect to latest working gameserver");
				}
				App.Game1.connectToTelvirioServer ();
			};
			wc.DownloadStringAsync (url);
			return tcs.Task;
		}

		/// <summary>
		/// Reads the three-character length written by enstr, then cuts that many characters and
		/// advances data past them. "  3abcrest" returns "abc" and leaves "rest". A length longer
		/// than what remains is clipped.
		/// </summary>
		string DeStr(ref string data){
			string dataleng=data.Substring(0, 3);
			int lenght=Convert.ToInt32 (dataleng);
			data = data.Substring (3);
			if (lenght > data.Length) {
				lenght = data.Length;
			}
			string rdata = data.Substring (0, lenght);
			data = data.Substring (lenght);
			return rdata;
		}
		/// <summary>
		/// Splits off text up to the first carriage return. If none is found, or it is at position
		/// 0, the whole string is returned and data becomes empty.
		/// </summary>
		string getTelvirioCommand(ref string data){
			string line="";
			int index=data.IndexOf ("\r");
			if (index < 1) {
				line = data;
				data = "";
			} else {
				line = data.Substring (0, index);
				data = data.Substring (index + 1);
			}
			return line;
		}
		/// <summary>
		/// Pads to three characters, which fits values 0 to 999; used for screen sizes in "wh".
		/// </summary>
		public string enInt(int value){
			string number=""+value;
			for (; number.Length < 3;) {
				number = " " + number;
			}
			return number;
		}
		/// <summary>
		/// Reads a nine-character number: "000000042rest" gives 42 and leaves "rest". Nine
		/// characters or fewer are parsed whole, and data becomes empty.
		/// </summary>
		int deInt(ref string data){
			int r=0;
			if (data.Length > 9) {
				r = Convert.ToInt32 (data.Substring (0, 9));
				data = data.Substring (9);
			}else{
				r = Convert.ToInt32 (data);
				data = "";
			}
			return r;
		}
		/// <summary>
		/// Reads a three-character number, such as the tile coordinates written by enKilo.
		/// </summary>
		int deKilo(ref string data){
			int r=0;
			if (data.Length > 2) {
				r = Convert.ToInt32 (data.Substring (0, 3));
				data = data.Substring (3);
			}else{
				r = Convert.ToInt32 (data );
				data = "";
			}
			return r;
		}
		/// <summary>
		/// Reads three digits but consumes four characters, skipping one separator: "001 rest"
		/// gives 1 and leaves "rest".
		/// </summary>
		int deByte(ref string data){
			int r=0;
			if (data.Length > 3) {
				r = Convert.ToInt32 (data.Substring (0, 3));
				data = data.Substring (4);
			}else{
				r = Convert.ToInt32 (data);
				data = "";
			}
			return r;
		}
		public string enByte(byte value){
			string number=""+value;
			for (; number.Length < 4;) {
				number = " " + number;
			}
			return number;
		}
		/// <summary>
		/// Zero-pads 0 to 999 to three digits (7 becomes "007"). Any value outside that range
		/// becomes two spaces.
		/// </summary>
		public string enKilo(int value){
			string number="  ";
			if (value < 1000 && value >= 0) {
				if (value < 10) {
					number = "00" + value;
				} else if (value < 100) {
					number = "0" + value;
				} else {
					number = "" + value;

				}					
			}
			return number;
		}

		/// <summary>
		/// Reads a twelve-character number, the width that enlong produces.
		/// </summary>
		long deLong(ref string data){
			long r=0;
			if (data.Length > 12) {
				r = Convert.ToInt64 (data.Substring (0, 12));
				data = data.Substring (12);
			}else{
				r = Convert.ToInt64 (data);
				data = "";
			}
			return r;
		}
		/// <summary>
		/// Undoes the same escapes as "db0": #0 is a newline, #3 is a carriage return and #5 is
		/// '#'. Any other character after '#' is dropped along with it.
		/// </summary>
		private string Unescapebinary(string text){
			if (text.IndexOf ("#") < 0) {
				return text;
			}
			int g = 0;
			string newtext = "";
			for (; g < text.Length; g++) {


				if (text [g] == '#') {
					g++;
					if (text [g] == '0') {
						newtext += "\n";
					} else if (text [g] == '3') {
						newtext += "\r";
					} else if (text [g] == '5') {
						newtext += "#";
					}
				} else {
					newtext += text [g];
				}
			}
			return newtext;

		}

		/// <summary>
		/// Blocks the socket loop while the occupation file downloads. The character list is
		/// cleared and refilled under its lock. A failed download or parse sets
		/// GAMESTATE_CREATEPLAYERLOADLIST_FAILED.
		/// </summary>
		private void LoadOccupations(string filename)
		{
			disableAds ();
			servercharacters = Downloadfile (filename, "multi.gam\\occupat.txt");
			if (servercharacters != null) {
				lock (Player.characters) {
					Player.characters.Clear();
					App.Game1.setGameState (GAMESTATE_CREATEPLAYERCHOOSECHARACTER);
					if (!Player.parseCharacters (servercharacters)) {
						App.Game1.setGameState (GAMESTATE_CREATEPLAYERLOADLIST_FAILED);
						return;
					}
					if (!tutorialdone && Player.tutorialExists (tutorialdone)) {
						gameGuide.displayText ("Ok, since this is your first time. Let's play first tutorial. Tap tutorial to start tutorial!", 0, 40, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, true, 1, false);
					} else {
						gameGuide.displayText ("It's time for choose your hero. Tap for the player you want be. The gameplay will be different for each character", 0, 40, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, true, 1, false);
					}
				}
			} else {
				App.Game1.setGameState (GAMESTATE_CREATEPLAYERLOADLIST_FAILED);
			}
		}


		private void ListPlayers()
		{
			client.Send("lp0");
			App.Game1.setGameState (GAMESTATE_LISTPLAYER);
		}

		/// <summary>
		/// Replaces the in-memory credentials before the server replies. They reach disk only when
		/// "ac0" arrives.
		/// </summary>
		private void AskTocreateAccount()
		{
			App.Game1.createAccount ();
			client.Send("ac0"+GamePage.enstr(accountname)+GamePage.enstr(accountpassword));
			App.Game1.setGameState (GAMESTATE_LOGGININ_CREATEACCOUNT);
		}

		/// <summary>
		/// Each command has a two-letter code followed by one character that Substring(3) skips.
		/// "s1" opens a shop with a caption and money, "sa" adds an item, "sd" removes a row, "pm"
		/// sets money, "sb" and "ss" show buy or sell mode, and "se" hides the shop. Returns
		/// whether the command matched.
		/// </summary>
		private bool ProcessShopkeeper(string command){
			bool parsed = false;
			if (command.StartsWith ("s1")) {
				command = command.Substring (3);
				FormShop.caption = DeStr (ref command);
				FormShop.InventoryGrid.Clear ();
				FormShop.BuyerMoney = Convert.ToInt32 (DeStr (ref command));
				FormShop.browse = false;
				// Each row takes two text lines plus a spacer, minus 3 rows. For example, a height
				// of 600, line spacing of 20 and spacer of 5 give 600 / 50 - 3 = 9 rows.
				FormShop.maxshowcount = TelvirioGameOutput.shopformheight / ((TelvirioGameOutput.normaltext.LineSpacing + TFormShop.shopitemspacer) * 2) - 3;
				parsed = true;
				disableAds ();
			} else if (command.StartsWith ("sd")) {
				command = command.Substring (3);
				int row = deInt (ref command);
				FormShop.InventoryGrid.RemoveAt (row);
				parsed = true;
			} else if (command.StartsWith ("pm")) {
				command = command.Substring (3);
				FormShop.BuyerMoney = deInt (ref command);
				parsed = true;
			} else if (command.StartsWith ("sa")) {
				command = command.Substring (3);
				ShopItem si = new ShopItem ();
				si.name = DeStr (ref command);
				si.money = deInt (ref command);
				si.picture = deInt (ref command);
				FormShop.InventoryGrid.Add (si);
				parsed = true;
			} else if (command.StartsWith ("sb")) {
				FormShop.browse = true;
				FormShop.ButBuyVisible=true;
				FormShop.ButSellVisible=false;
				FormShop.visible = true;
				FormShop.CanSelect = false;
				parsed = true;
			} else if (command.StartsWith ("ss")) {
				FormShop.browse = true;
				FormShop.ButBuyVisible=false;
				FormShop.ButSellVisible=true;
				FormShop.visible = true;
				FormShop.CanSelect = false;
				parsed = true;
			} else if (command.StartsWith ("se")) {
				FormShop.visible = false;
				parsed = true;
				enableAds ();
			}
			return parsed;
		}
		/// <summary>
		/// Decides whether the next "ta" text starts a new line or joins the last one.
		/// previouscolor is reused when "ta" sends no color.
		/// </summary>
		private bool talknewline=false;
		private int previouscolor=0;
		/// <summary>
		/// Runs under a lock on FormTalk. "ts" starts a talk, with optional type 1 meaning a sign.
		/// "tc" clears it. "ta" adds text. "te" adds an image line and "tp" a picture row. "tr"
		/// shows input, "tt" ends the talk and "tn" forces a new line. The "tp" and "tr" checks are
		/// separate if statements rather than else-if branches.
		/// </summary>
		private bool ProcessTalk(string command ){
			bool parsed = false;
			lock (FormTalk) {
				if (command.StartsWith ("ts")) {
					FormTalk.clearLines ();
					talknewline = true;
					command = command.Substring (3);
					FormTalk.startlinepos = 0;
					FormTalk.talkscrollable = false;
					FormTalk.Caption = DeStr (ref command);
					try{
						FormTalk.type=TalkType.PERSON;
						int talktype=0;
						if (command.Length > 0) {
							talktype = deInt (ref command);
						}
						if (talktype == 1) {
							FormTalk.type=TalkType.SIGN;
						}
					}catch(Exception e){
						Console.Write (e.StackTrace);
					}

					FormTalk.MyInputVisible = false;
					FormTalk.PlayerInputVisible = false;
					FormTalk.SayVisible = false;
					previouscolor = 0;
					parsed = true;
					disableAds ();
				} else if (command.StartsWith ("tc")) {
					FormTalk.clearLines ();
					talknewline = true;
					parsed = true;
				
				} else if (command.StartsWith ("ta")) {
					command = command.Substring (3);

					// The brackets are located in the command while it still holds the
					// three-character length prefix. That is why the cut below subtracts 3.
					int i = command.IndexOf ('[');
					int j = command.IndexOf (']');
					try{
						if (i > -1 && j > -1 && (j > i)) {
							string taskstring = command.Substring (i, j - i + 1);
							gameGuide.displayText (taskstring, 0, 5, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_QUEST, GameGuide.TASKTYPE_ROUTE, false, 1, false);
						}
					}catch(Exception e){
						Console.Write (e.StackTrace);
					}
					if (command != null && command.Length > 0) {
						string text = DeStr (ref command);
						if (i > -1 && j > -1 && (j > i)) {
							// For "  8ab[cd]ef", i is 5 and j is 8. "[cd]" is shown as a quest,
							// and the text "ab[cd]ef" becomes "ab" + "ef" = "abef".
							text = text.Substring (0, i - 3) + text.Substring (j + 1 - 3);
						}
						int color = previouscolor;
						if (command.Length > 0) {
							color = deInt (ref command);
						}
						previouscolor = color;
						if (!FormTalk.Visible) {
							FormTalk.Visible = true;
						}
						// Starts a new line when one is requested or none exists. Otherwise it
						// joins the last text item with a space, or adds a text item after a
						// non-text item.
						if (talknewline || FormTalk.getLines()==null || FormTalk.getLines().Count==0) {
							FormTalk.addTextLine (text, color);
						} else {
							TalkLine tl = FormTalk.getLines ().Last ();
							TalkItem ti = null;
							if (tl.items.Count () > 0) {
								ti=tl.items.Last ();
							}
							if (ti==null || !(ti is TalkItemText)) {
								TalkItemText tt = new TalkItemText ();
								tt.text = text;
								tl.items.AddLast (tt);
								tl.setColor(color);
							} else {
								((TalkItemText)ti).text = ((TalkItemText)ti).text + " " + text;
								tl.setColor(color);
							}
						}
					}
					talknewline = false;
					parsed = true;
				} else if (command.StartsWith ("te")) {
					int commandend = command.Substring (3).IndexOf (" ");
					string filename = command.Substring (3, commandend);
					int width = int.Parse (command.Substring (commandend + 1+3));
					TalkLine tl = new TalkLine ();
					TalkItemImage ti = new TalkItemImage ();
					ti.image = filename;
					tl.items.AddLast (ti);
					ti.width = width;
					FormTalk.getLines().Add(tl);
					talknewline = true;
				} 
				if (command.StartsWith ("tp")) {
					try {
						TalkLine tl = null;
						if (FormTalk.getLines().Count > 0) {
							tl=FormTalk.getLines ().Last ();
						}
						if (talknewline) {
							tl = new TalkLine ();
						}
						command = command.Substring (3);
						int index=0;
						 // Remove Repeated Spaces
						command = Regex.Replace(command, @"\s+", " ");
						TalkItemPicture ti=new TalkItemPicture();
						// Reads "pos picture" pairs. "1 5 2 7" gives (1,5) and (2,7); at the final
						// value the index is pulled back by one so that Substring lands on an
						// empty string.
						while (command.Length > 0 && (index = command.IndexOf (" ")) > 0) {
							string x=command.Substring (0, index);
							command=command.Substring (index+1);
							index = command.IndexOf (" ");
							if(index == -1){
								index=command.Length;
							}
							string value=command.Substring(0,index);
							if(index==command.Length){
								index--;
							}
							command = command.Substring (index+1);
							LinePic lp=new LinePic();
							lp.pos=int.Parse(x);
							lp.picture=int.Parse (value);
							ti.pictures.AddLast (lp);
						}
						tl.items.AddLast (ti);
						tl.yscale = 2.0f;
						tl.textdeltay = TelvirioGameOutput.normaltext.LineSpacing/3;
						if (talknewline) {
							FormTalk.getLines().Add (tl);
						}
						talknewline = false;
						if (!FormTalk.Visible) {
							FormTalk.Visible = true;
						}
					} catch (Exception e) {
						Console.Write (e.StackTrace);
						// Clearing the command keeps a bad "tp" from matching the later checks.
						command = "";
					}
				} 
				if (command.StartsWith ("tr")) {
					if (!FormTalk.Visible) {
						FormTalk.Visible = true;
					}
					parsed = true;
					FormTalk.MyInputVisible = true;
					FormTalk.PlayerInputVisible = true;
					FormTalk.SayVisible = true;
					FormTalk.Visible = true;
					FormTalk.PlayerInput = "";
				} else if (command.StartsWith ("tt")) {
					parsed = true;
					FormTalk.TalkEnd ();
					enableAds ();
				} else if (command.StartsWith ("tn")) {
					parsed = true;
					talknewline = true;
				}
			}
			return parsed;
		}

		/// <summary>
		/// Hashes the input's platform-default bytes with Java MD5 and returns 32 lowercase hex
		/// digits. Returns null only if MD5 is unavailable.
		/// </summary>
		private string md5 (string inpupt)
		{
			try {
				Java.Security.MessageDigest digest = Java.Security.MessageDigest.GetInstance ("MD5");
				digest.Reset ();
				digest.Update (new Java.Lang.String(inpupt).GetBytes());
				byte[] messageDigest = digest.Digest ();

				int len = messageDigest.Length;
				
				StringBuilder hexString = new StringBuilder(len<<1);
				for (int i = 0; i < len; i++)
				{
					hexString.Append(Java.Lang.Character.ForDigit((messageDigest[i] & 0xf0) >> 4, 16));
					hexString.Append(Java.Lang.Character.ForDigit(messageDigest[i] & 0x0f, 16));
				}
				return hexString.ToString ();
			}
			catch (Java.Security.NoSuchAlgorithmException e) {
				Console.Write (e.StackTrace);
			}
			return null;
		}
		/// <summary>
		/// Tells the server the screen size in tiles and the main area identifier, then requests
		/// that area with "re".
		/// </summary>
		public void updateScreenSize(){
			if (App._game != null && App._game.mainarea != null && App._game.mainarea.identifier!=null) {
				client.Send("wh"+
					enInt(App._game.ScreenXWidth())+
					enInt(App._game.ScreenYHeight())+
					App._game.mainarea.identifier
				);
				client.Send ("re" + GamePage.enstr (App._game.mainarea.identifier));
			}
			
		}
		/// <summary>
		/// The key is parsed as an unsigned decimal number and reduced mod 100 to pick the salt
		/// offset. For example, "12345" takes salt characters 45 to 54. The answer is md5(key +
		/// salt + uppercase md5(key)), and the caller uppercases it. A key that is not numeric
		/// throws, which the loop counts as a failure.
		/// </summary>
		private string solveChallenge(string md5key)
		{
			int soltoff=(int)(UInt32.Parse(md5key)%100);
			string saltPart=random100.Substring(soltoff, 10);
			return md5(md5key+saltPart+md5(md5key).ToUpper ());
		}
		/// <summary>
		/// Returns false if an earlier connect is still pending. Each pass flushes App.SendBuffer,
		/// handles one server line and may send one queued key. The loop ends when stillRun is
		/// false or after 100 exceptions in a row, because every clean pass resets the count.
		/// </summary>
		private bool RunClientConnection(object host, object port){
			if (connectingtask != null && !connectingtask.IsCompleted && !connectingtask.IsFaulted) {
				return false;
			}
			connectingtask=client.Connect ((string)host, Convert.ToInt32( (string)port));

			string text;


			int resetseikkacount = 0;
			while (stillRun && resetseikkacount < 100) {
				try {
					if(App.SendBuffer.Length>0 && client.Connected()){
						client.Send (App.SendBuffer);
						App.SendBuffer="";
					}
					text = client.getTelvirioCommand ();
					if (text!=null && text.Length > 0) {
						lastreceived=DateTime.UtcNow.Ticks;
						connected=true;
						// Batched tiles. "_" and "." drop one character, "DP" drops three. The "."
						// form packs y in the high bits and x in the low 4 bits of one character;
						// the others send x and y as separate characters offset by 14. Coordinates
						// are relative to the processing area's ground origin.
						if (text.StartsWith ("DP") || text.StartsWith ("_") || text.StartsWith (".")) {
							bool varfill2 = text.StartsWith (".");
							bool fill = text.StartsWith ("_");
							bool dpcommand = text.StartsWith ("DP");
							if (text.StartsWith ("_") || text.StartsWith (".")) {
								text = text.Substring (1);
							} else {
								text = text.Substring (3);
							}
							text = Unescapebinary(text);
							while (text.Length > 2) {
								int xtile = 0;
								int ytile = 0;
								int start = 0;
								if (varfill2) {
									Char c = text [0];
									ytile = c >> 4;
									xtile = c & 15;
									start = 1;
								} else {
									xtile = text [0] - 14;
									ytile = text [1] - 14;
									start = 2;
								}
								int dp;
								// The tile number uses bits 0–3 of the first character as its high
								// part, the second character with bit 0 cleared, and bit 4 as its
								// lowest bit. For example, 0x93 and 0x40 give 768 + 64 + 1 = 833,
								// with mask set and trans and always clear.
								dp = (text [start] & 15) << 8;
								dp += (text [start + 1] & 254);
								dp += (text [start] & 16) >> 4;
								int mask = (text [start] & 128) >> 7;
								int trans = (text [start] & 64) >> 6;
								int allways = (text [start] & 32) >> 5;
								// A record is four characters for "_" and "DP" and three for ".".
								// If the text is too short for another full record, it is emptied
								// and the loop ends.
								if (text.Length > 4 && (fill || dpcommand)) {
									text = text.Substring (4);
								} else if (text.Length > 3 && varfill2) {
									text = text.Substring (3);
								} else {
									text="";
								}
								App._game.AddDP (xtile + App._game.processingarea.GroundLeft, ytile + App._game.processingarea.GroundTop, dp, mask != 0, trans != 0, allways != 0);
							}
						}
						else if(text.StartsWith("dp"))
						{
							// Fixed-width text form: x and y take three digits each, the tile
							// four, then one digit for each flag.
							int xtile=Convert.ToInt32 (text.Substring (3, 3));
							int ytile=Convert.ToInt32 (text.Substring (6, 3));
							int dp=Convert.ToInt32 (text.Substring (9, 4));
							int mask=Convert.ToInt32 (text.Substring (13, 1));
							int trans=Convert.ToInt32 (text.Substring (14, 1));
							int allways=Convert.ToInt32 (text.Substring (15, 1));
							App._game.AddDP(xtile+App._game.processingarea.GroundLeft, ytile+App._game.processingarea.GroundTop, dp, mask!=0, trans!=0, allways!=0);
						}
						else if(text.StartsWith("dm0"))
						{
							text = text.Substring(3);
							deInt (ref text);
							deInt (ref text);
							int groundleft = App._game.processingarea.GroundLeft;
							int groundtop = App._game.processingarea.GroundTop;
						}
						else if(text.StartsWith("fl0"))
						{
						}
						else if(text.StartsWith("lc0"))
						{
							// Names a command object at a tile. Coordinates use deKilo, and the
							// command list and name are length-prefixed.
							text = text.Substring (3);
							int xtile = deKilo (ref text);
							int ytile = deKilo (ref text);
							string commands = DeStr (ref text);
							string name = DeStr (ref text);

							App._game.setCommandObjectName (xtile, ytile, commands, name);
						}else if(text.StartsWith("st")){
							// Two-digit status code, followed by the status text.
							player.Status(Convert.ToInt32(text.Substring (2, 2)), text.Substring (4));
						}else if(text.StartsWith("ec")){
							App._game.addEchoText (text.Substring (3));
						}else if(text.StartsWith("rc")){
						}else if(text.StartsWith("co0")){
						}else if(text.StartsWith("ca0")){
							text = text.Substring (3);
							string md5key=DeStr(ref text);
							// Reply to the login challenge. The server then answers "ok0", and the
							// account and password go out in "aa0".
							client.Send ("ca0"+GamePage.enstr(solveChallenge (md5key).ToUpper()));

						}else if(text.StartsWith("ok0")){
							client.Send ("se0");
							client.Send ("aa0"+GamePage.enstr(accountname)+GamePage.enstr(accountpassword));
						}else if(text.StartsWith("ve1")){
							App.Game1.setGameState (GAMESTATE_LOGGININFAILEDCLIENTVERSIONTOOOLD);
							if (App.TelemetryClient_!=null) {
								App.TelemetryClient_.TrackEvent("CLIENT_VERSION_TOO_OLD");
							}
						}else if(text.StartsWith("aa0")){
							ListPlayers ();
						}else if(text.StartsWith("lp0")){
							// A single character logs in immediately with "pl0". Several
							// characters ask the user to choose one. None loads the occupation
							// list for creating one.
							lock (players) {
								players.Clear ();
								text = text.Substring (3);
								while (text.Length > 0) {
									string name = DeStr (ref text);
									players.Add (name);
								}
								if (players.Count == 1) {
									string playername = App.Game1.players [0];
									App.Send ("pl0" + GamePage.enstr (playername));

									App.Game1.setGameState (GAMESTATE_LOGGININASPLAYER);
								} else if (players.Count > 0) {
									App.Game1.setGameState (GAMESTATE_LISTINGPLAYERSOK_SELECTPLAYER);
								} else {
									App.Game1.setGameState (GAMESTATE_CREATEPLAYERLOADLIST);
									LoadOccupations ("occupations.txt");
								}
							}
						}else if(text.StartsWith("pc0")){
							enableAds ();
							App.Game1.setGameState (GAMESTATE_CREATEPLAYERCREATEPLAYER_OK);
							ListPlayers ();

						}else if(text.StartsWith("pc1")){
							App.Game1.setGameState (GAMESTATE_CREATEPLAYERCREATEPLAYER_FAILED);
							if (App.TelemetryClient_!=null) {			
								App.TelemetryClient_.TrackEvent("Player_Create_FAILED");
							}
						}else if(text.StartsWith("lp1")){
							App.Game1.setGameState (GAMESTATE_LISTINGPLAYERSFAILED);
						}else if(text.StartsWith("aa1")){

							// Failure reasons are matched as lowercase substrings. A missing
							// account and a wrong password both lead to creating a new account
							// with fresh credentials.
							if (text.ToLower ().IndexOf ("account do not exist") > 0) {
								App.Game1.setGameState (GAMESTATE_LOGGININFAILEDNOACCOUNT);


								AskTocreateAccount ();
								if (App.TelemetryClient_!=null) {			
									App.TelemetryClient_.TrackEvent("account_login_FAILED_NOTEXISTSOR1STPLAY");
								}

							} else if (text.ToLower ().IndexOf ("password") > 0 && text.ToLower ().IndexOf ("wrong") > 0) {
								App.Game1.setGameState (GAMESTATE_LOGGININFAILEDACCOUNTPASSWORD);
								AskTocreateAccount ();


								if (App.TelemetryClient_!=null) {			
									App.TelemetryClient_.TrackEvent("account_login_FAILED_password_wrong");
								}


							} else if (text.ToLower ().IndexOf ("server") > 0 && text.ToLower ().IndexOf ("full") > 0) {
								App.Game1.setGameState (GAMESTATE_LOGGININFAILEDGAMESERVERFULL);
								activity.ShowAlert ("Sorry, server full. Please try again little later!");

								if (App.TelemetryClient_!=null) {			
									App.TelemetryClient_.TrackEvent("login_FAILED_SEIKKASERVER_FULL");

								}
							} else {
								activity.ShowAlert("Sorry, Failed to Ccnnect to gameserver. Please try again little later!!");
							}
						}else if(text.StartsWith("ac0")){
							// The server accepted the new account, so the credentials are saved
							// before listing characters.
							saveAccount ();
							client.Send("lp0");
							App.Game1.setGameState (GAMESTATE_LISTPLAYER);
						}else if(text.StartsWith("ac1")){
							string actext=text.Substring(3);
							DeStr(ref actext);

							client.Close ();
							activity.ShowAlert("Sorry, connection to Talaria failed. Please try again little later!");

						}else if(text.StartsWith("Operation Timeout")){
						}else if(text.StartsWith("pt")){
							// Tile picture: x and y, a nine-digit image file, an add flag with a
							// separator, then two three-digit episode values. An add flag of 1
							// adds the picture; any other value removes it.
							text = text.Substring (3);

							int xtile = deKilo (ref text);
							int ytile = deKilo (ref text);
							int imgfile = deInt (ref text);
							int add = deByte (ref text);
							int episode = deKilo (ref text);
							int episodenow = deKilo (ref text);
							if (App._game.processingarea != null) {
								
         						if (add == 1) {
									 App._game.processingarea.AddPT (xtile, ytile, imgfile, episode, episodenow);
         						} else {
									 App._game.processingarea.removePT (xtile, ytile);
         						}
							}

						}else if(text.StartsWith("qu0")){
							// Index 6 skips the code and the three-character length.
							string extrapart=text.Substring(6);
							if (extrapart.ToLower ().IndexOf ("can not load your game") != -1) {
								if (extrapart.ToLower ().IndexOf ("ftp connection problem") > 0) {
									if (App.TelemetryClient_!=null) {			
										App.TelemetryClient_.TrackEvent("FTP_PROBLEM_");
									}
									activity.ShowAlert ("Sorry, the server is too crowded. Please try again little later");
									client.Close ();
								} else{
									if (App.TelemetryClient_!=null) {			
										App.TelemetryClient_.TrackEvent("PLAYER_LOAD_FAILURE_INVALIDDATA");
									}
									AskTocreateAccount ();
									activity.ShowAlert("Sorry, your player save data is corrupt. Starting a new Player.");

								}
							} else {
								if (App.TelemetryClient_!=null) {			
									App.TelemetryClient_.TrackEvent("SERVER_QUIT_"+
										extrapart
										);
								}
								activity.ShowAlert (extrapart);
							}
						}else if(text.StartsWith("pl0")){
							// Enables client options after the player loads; "compress2" is added
							// only for screens of 16 × 16 tiles or smaller.
							playerLoaded = true;
							client.Send ("op0"+enstr ("touch"));
							client.Send ("op0"+enstr ("compress"));
							if(App._game.ScreenXWidth() <= 16 && App._game.ScreenYHeight() <= 16){
								client.Send ("op0"+enstr ("compress2"));
							}
							client.Send ("op0"+enstr ("miniinventory"));
							client.Send ("op0"+enstr ("autoattack"));
							starttimes += 1;
							// Resets to 1000 before the int can overflow, which keeps the count
							// above the help limit of 6.
							if (starttimes > 1000000000) {
								starttimes = 1000;
							}

							saveAccount ();
							App.Game1.setGameState (GAMESTATE_LOGGININASPLAYEROKPLAYING);
						}else if(text.StartsWith("pl1")){
							playerLoaded=false;
							App.Game1.setGameState (GAMESTATE_LOGGININASPLAYERFAILED);
							if (App.TelemetryClient_!=null) {			
								App.TelemetryClient_.TrackEvent("PLAYER_LOAD_FAILED");
							}
						}else if(text.StartsWith("dd0")){
							// True when "1" appears after the first character of the remainder.
							drawDisabled=text.Substring(3).IndexOf("1") > 0;
						}else if(text.StartsWith ("ar0")){
							// Area header: a type character, an eight-character identifier, then
							// width, height, three names, visual distance, light and ground type.
							// Game areas and newly created areas report the screen size back; new
							// areas also request their content with "re".
							char ttype=text[3];
							string identifier=text.Substring(4, 8);
							text = text.Substring (12);
							int width = deInt (ref text);
							int height = deInt (ref text);
							string filename = DeStr (ref text);
							string displayname = DeStr (ref text);
							string surroundname = DeStr (ref text);
							int vd = deInt (ref text);
							int lighttype = deInt (ref text);
							int groundtype = deInt (ref text);


							areacreatedlasttime=App._game.AreaName(ttype,
								identifier,
								width,
								height,
								filename,
								displayname,
								surroundname,
								vd,
								lighttype,
								groundtype);
							if (ttype == Ground.GROUNDTYPE_GAMEAREA || areacreatedlasttime) {
								client.Send("wh"+
									enInt(App._game.ScreenXWidth())+
									enInt(App._game.ScreenYHeight())+
									App._game.processingarea.identifier
								);
							}
							if (areacreatedlasttime) {
								client.Send ("re" + enstr (identifier));
							}
						}else if(text.StartsWith("vd")){
							text=text.Substring(3+1);

							if (App._game.mainarea != null) {
								// The sent distance is increased by 2. When it shrinks, visuals
								// within 20 tiles of the player are cleared before recalculating.
								int vd=deInt (ref text)+2;
								int vdbefore = App._game.mainarea.SurroundVisualDistance;
								App._game.mainarea.SurroundVisualDistance = vd;
								if (vd < 4&& !torchguideshown) {
									
									gameGuide.displayText ("You should use torch to see better", 0, 30, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, true, 1, false);
									torchguideshown = true;
								}
								if (vd < vdbefore) {
									App._game.processingarea.clearVisual (App._game.mainarea.GroundLeft+player.deltaxpos, App._game.mainarea.GroundTop+player.deltaypos, 20);
								}
								App._game.processingarea.DelayedCalcRound (App._game.mainarea.GroundLeft+player.deltaxpos, App._game.mainarea.GroundTop+player.deltaypos, App._game.mainarea.SurroundVisualDistance);
							}
						}else if(text.StartsWith("xy")){
							text=text.Substring(4);
						}else if(text.StartsWith("tl")|| text.StartsWith(":")){
							int y=0;
							int x=0;
							// The compact ":" form sends y and then x as characters offset by 14;
							// "tl" sends three-digit y and x. Resizing is blocked while GroundTop
							// and GroundLeft change.
							if (text.StartsWith (":")) {
								y=text [1]-14;
								x=text [2]-14;
							} else {
								y=Convert.ToInt32(text.Substring(3, 3));
								x=Convert.ToInt32(text.Substring(6, 3));
							}

							if (App._game.updatedtltime != 0) {
								App._game.processingarea.DelayedCalcRound (App._game.processingarea.GroundLeft+player.deltaxpos, App._game.processingarea.GroundTop+player.deltaypos, App._game.processingarea.SurroundVisualDistance);
							}
							App._game.processingarea.Canresize=false;
							if (App._game.mainarea != null) {
								App._game.mainarea.GroundTop = y;
								App._game.mainarea.GroundLeft = x;
							}else{
								text="";
							}
							App._game.processingarea.Canresize=true;

							// When setScreenTopLeft returns false, the visible area is
							// recalculated around the player at the new corner.
							if (!App._game.setScreenTopLeft (y, x)) {
								App._game.processingarea.DelayedCalcRound (x + player.deltaxpos, y + player.deltaypos, App._game.processingarea.SurroundVisualDistance);

							}

							App._game.processingarea.setTopLeftSet(true);

						}else if(text.StartsWith("pp")){
							int x = Convert.ToInt32 (text.Substring (3, 3));
							int y = Convert.ToInt32 (text.Substring (6, 3));
							// Rejects zero or positions beyond the screen size, leaving the player
							// offset unchanged.
							if (x == 0 || y == 0 || x > App._game.ScreenXWidth() || y > App._game.ScreenYHeight()) {
								text = "";
							} else {
								player.deltaxpos=x;
								player.deltaypos=y;
								if (App._game.processingarea != null) {
									App._game.processingarea.setTopLeftSet (true);
								}
							}
						}else if (text.StartsWith (";")) {
							// Damage popup. Coordinates, damage and the optional health percent
							// are characters offset by 14, wrapped through FixX and FixY. It turns
							// pink when it lands on the player's own tile.
							int xway = text [1] - 14;
							int yway = text [2] - 14;
							int absolutex=App._game.mainarea.FixX(xway+App._game.mainarea.GroundLeft);
							int absolutey=App._game.mainarea.FixY(yway+App._game.mainarea.GroundTop);

							int damage=text [3] - 14;
							int healthpercent = -1;
							if (text.Length > 4) {
								healthpercent=text [4] - 14;
							}

							Color color = Color.Red;
							if (absolutex == App._game.playerXY ().X && absolutey == App._game.playerXY ().Y) {
								color = Color.LightPink;
							}
							App._game.mainarea.AddText(TNoteImage.Texttype.HEALTHBAR, absolutex, absolutey, "" + (-damage), healthpercent, color, TelvirioGameOutput.largetext, null, 10);
						}
						else if(text.StartsWith("dt")){
							text=text.Substring(3);
							int xway=deKilo(ref text);
							int yway=deKilo(ref text);
							string hovertext=DeStr(ref text);
							// Extra options arrive as "key=value|key=value" and are lowercased.
							// Dictionary.Add throws on a repeated key, including a textdeltay sent
							// by the server, and the loop's catch then skips the line.
							Dictionary<string, string> dic=new Dictionary<string, string>();
							string extra=DeStr(ref text);
							if (extra.Length > 0) {
								string[] parts=extra.Split ('|');
								foreach (string part in parts) {
									string[] keyval = part.Split ('=');
									if (keyval.Length > 1) {
										dic.Add (keyval [0].ToLower(), keyval [1].ToLower());
									}
								}
							}
							dic.Add ("textdeltay", "" + ((-TelvirioGameOutput.spritesize / 3)));
							App._game.mainarea.AddText(TNoteImage.Texttype.HOVERTEXT, xway, yway, hovertext, Ground.NOMOVEMENT, Color.White, TelvirioGameOutput.normaltext, dic, 10);
						}else if(text.StartsWith("an")){
							text=text.Substring(3);
							string analyticsdata=DeStr(ref text);
							//remove spaces and trim
							analyticsdata = analyticsdata.Replace (" ", "").Trim ();
							if(App.TelemetryClient_ != null){
								App.TelemetryClient_.TrackEvent(analyticsdata);
							}
						}else if(text.StartsWith("et")){
							text=text.Substring(3);
							int xway=deKilo(ref text);
							int yway=deKilo(ref text);
							App._game.mainarea.EraseText(xway, yway);
						}else if(text.StartsWith("hi")){
							App._game.fullinventoryshown = false;
						}else if(text.StartsWith("tx")){
							int xway=text[2]-14;
							int yway=text[3]-14;

							string txtext=text.Substring(4);
							string name = DeStr (ref txtext);
							int color = deInt (ref txtext);
							int delayvalue = 10;
							if (txtext.Length > 0) {
								delayvalue=deKilo (ref txtext);
							}
							// The color is packed as 0xBBGGRR, so 0x0000FF is pure red. The delay
							// defaults to 10 when it is not sent.
							Color col= new Color(color&255, (color>>8)&255, (color>>16)&255);
							App._game.mainarea.AddText(TNoteImage.Texttype.TEXTVALUE,xway+App._game.processingarea.GroundLeft, yway+App._game.processingarea.GroundTop,
								name,
								-1,
								col, TelvirioGameOutput.largetext, null, delayvalue
							);
						}else if(text.StartsWith ("wh")){
							if (App._game.processingarea != null ) {
								int width = Convert.ToInt32 (text.Substring (3, 3));
								int height = Convert.ToInt32 (text.Substring (6, 3));
								// The server confirms the display size. The identifier is at
								// positions 10 to 17, and the area is requested only if the last
								// "ar0" created it.
								string identifier = text.Substring (10, 8);
								App._game.processingarea.Canresize = false;
								App._game.processingarea.DisplayWidth = width;
								App._game.processingarea.DisplayHeight = height;
								if (areacreatedlasttime) {
									client.Send ("re" + enstr (identifier));
								}

								App._game.processingarea.Canresize = true;
							}
						}else if(text.StartsWith ("wa")){
							string originaltext = text;
							try{
								// Lowercases the whole command, then reads the sound name, balance
								// and volume. A bad command is logged rather than counted as a
								// loop failure.
								text = text.Substring (3).ToLower();
								string wavname = DeStr (ref text);
								int balance=deInt(ref text);
								int volume=deInt(ref text);
								App._game.playWav(wavname, balance, volume);
								}catch(Exception e){
								Console.Write ("Invalid Sound play wa-command:'"+originaltext+"'");
								Console.WriteLine (e.StackTrace);
							}

						} else if(text.StartsWith("er")){
							// The old identifier is at positions 3 to 10 and the new one at 12 to
							// 19. The area type is the first character of the new identifier.
							string identifierold = text.Substring (3, 8);
							string identifiernew = text.Substring (12, 8);
							char ttype = text [12];

							App._game.FreeArea(identifierold);
							App._game.AreaName (ttype,
								identifiernew, 0, 0, "", "", "", 0, 0, 0);
						}else if(text.StartsWith ("si")){
								text = text.Substring (3);
								int picture=deInt(ref text);
								string name=DeStr(ref text).Trim();
								PickItem pi=new PickItem ();
								pi.picture = picture;
								pi.name = name;
								pi.createtime = DateTime.UtcNow.Ticks;
								// Newest pickups go to the front of the list, under its lock.
								lock (Player.pickitems) {
									Player.pickitems.Insert (0, pi);
								}
						}else if(
								!text.StartsWith ("sm") 
								&& !text.StartsWith ("em")
								){
							// Player death. Server totals replace local ones only when they are
							// larger, and the account is saved before setDied. The loop then stops
							// and the socket is marked disconnected.
							if(text.StartsWith ("ov ")){

								lock(Player.tutorialfinished_lock){
									gameGuide.clearAll(true);
									setGameState (GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED);
									try{
										string ovtext=text.Substring (3);
										long deaths=deLong(ref ovtext);
										long totalexperience=deLong(ref ovtext);
										if(App.TelemetryClient_!=null){
											App.TelemetryClient_.TrackMetric("PLAYER_DIED_TOTALEXPERIENCE", totalexperience);
										}
										long oldplaytime=deLong(ref ovtext);
										deLong(ref ovtext);
										long playtime=deLong(ref ovtext);
										if(App.TelemetryClient_!=null){
											App.TelemetryClient_.TrackMetric("PLAYER_DIED_TOTALPLAYINGTIME", playtime);
										}
										if(player!=null && App.TelemetryClient_!=null){
											App.TelemetryClient_.TrackMetric("PLAYER_DIED_LEVEL", player.getintLevel());
										}
										
										string killer=DeStr(ref ovtext);
										if (deaths > Player.deaths) {
											Player.deaths = deaths;
										}
										if (totalexperience > Player.totalexperience) {
											Player.totalexperience = totalexperience;
										}
										if (playtime > Player.getPlayTime ()) {
											Player.setPlayTime (playtime);
										}
										Player.setKillReason (killer);
										if (Player.tutorialfinished) {
											tutorialdone = true;
										}

										saveAccount ();
									}catch(Exception e){
										Console.Write(e);
									}
									setDied (true);
								}
								stillRun = false;
								SocketClient.state=SocketClient.States.DISCONNECTED;
							} else if (text.StartsWith ("gc0")) {
								TelvirioGameOutput.showgetcoordinates = true;
								App._game.fullinventoryshown = false;
							} else if (text.StartsWith ("vl")) {
							} else if (text.StartsWith ("ed")) {
								if (player != null) {
									string extras = text.Substring (3);
									if (extras.Length > 0) {
										int timervalue = deInt (ref extras);
										string eventtextvalue = "";
										if (extras.Length > 0) {
											eventtextvalue = DeStr (ref extras);
										}
										lock (player) {
											if (timervalue == 0) {
												player.timer = 0;
												player.eventtext = "";
											} else {
												// Seconds become an absolute tick deadline: 30 gives
												// now plus 300,000,000 ticks. A value of 0 clears
												// the timer.
												player.timer = ((((long)timervalue)) * 10000000) + DateTime.UtcNow.Ticks;
												player.eventtext = eventtextvalue;
											}
										}
									}
								}
							
							} else if (text.StartsWith ("ch")) {
								if (gameGuide.IsCompassShowing (App._game.mainarea.filename)) {
									gameGuide.hideCompass ();
								}
							} else if (text.StartsWith ("cd")) {
								string scpart = text.Substring (3);
								string texttowrite = DeStr (ref scpart);
								gameGuide.displayText (texttowrite, 0, 0, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_ROUTE, false, 1, false);
								gameGuide.selectedOK ();
							}
						}
						// Checked apart from the chain above, so every command also reaches this
						// test and, if it is not a guide message, the talk and shop handlers. A
						// "Q" type triples the time. A clear flag of 1 clears the guide and sets a
						// show time of 300.
						if (text.StartsWith ("gg")) {
							string extrapart = text.Substring (3);
							string texttowrite = DeStr (ref extrapart);
							Color type = GameGuide.TYPE_INFO;
							int time = 1;
							bool setpressed = false;
							if (extrapart.Length > 0) {
								string stringtype = DeStr (ref extrapart).ToUpper ();
								if ("G".Equals (stringtype)) {
									type = GameGuide.TYPE_GOOD;
								} else if ("B".Equals (stringtype)) {
									type = GameGuide.TYPE_BAD;
								} else if ("I".Equals (stringtype)) {
									type = GameGuide.TYPE_INFO;
								} else if ("Q".Equals (stringtype)) {
									time = time * 3;
									type = GameGuide.TYPE_QUEST;
									setpressed = App._game.getIsShowingtatusPage () != TelvirioGameOutput.InfoState.HELP;
								}

							}
							int clear = 0;
							int showtime = 0;
							if (extrapart.Length > 0) {
								clear = deKilo (ref extrapart);
							}
							if (clear == 1) {
								gameGuide.clearAll (false);
								showtime = 300;
							}
							gameGuide.displayText (texttowrite, 0, showtime, GameGuide.SHOW_IMMEDIATLY, type, GameGuide.TASKTYPE_ROUTE, setpressed, time, (clear == 1));
						} else if(!text.StartsWith("pd0")){
							if(ProcessTalk(text)){
								
							}else if(ProcessShopkeeper(text)){

							}
						}
					} else {
						// An empty read sleeps 1 ms so that polling does not spin at full speed.
						Thread.Sleep (1);
					}
					resetseikkacount = 0;

					lock (movement_lock) {
						// Sends at most one queued key per pass, spaced by minwalktime. This paces
						// movement without a separate timer.
						if (movementbuffer.Length > 0) {
							DateTime datetime = DateTime.UtcNow;
							if ((datetime.Ticks - movementbuffer_lasttime) > minwalktime) {
								char key = movementbuffer [0];
								App.Send ("ke" + key);
								movementbuffer_lasttime = datetime.Ticks;
								movementbuffer = movementbuffer.Substring (1);
							}
						}
					}
				} catch (Exception e) {
					Console.Write (e.StackTrace);
					resetseikkacount++;
				}
			}
			// Reached only after 100 consecutive exceptions, not after a normal stop.
			if (resetseikkacount >= 100) {
				activity.ShowAlert ("Sorry connection to Talaria failed! You have to login again");
			}
			client.Close ();
			return true;
		}
		/// <summary>
		/// Resets the interface and sets neededclosing. The actual teardown happens in closeClient
		/// on the next timer tick. The playtime metric is recorded only the first time, before the
		/// flag is set.
		/// </summary>
		public void toMainScreen(bool userclosing){
			gameGuide.clearAll (true);
			if (App._game != null && App._game.mainarea != null) {
				App._game.mainarea.SaveVisual ();
			}
			if (App._game != null) {
				App._game.exitshown = false;
				App._game.fullinventoryshown = false;
				App._game.setCommandMenu (0);
				App._game.inventoryareas.Clear ();
       		}



			if(userclosing){
				setGameState (GAMESTATE_USERCLOSING);
			}
			if (client != null && !client.neededclosing && App.TelemetryClient_!=null) {
				App.TelemetryClient_.TrackMetric("PLAYER_PLAYTIME", (DateTime.UtcNow.Subtract (client.starttime)).TotalSeconds);
			}
			client.neededclosing=true;


		}
		/// <summary>
		/// Acts once per client: it needs neededclosing and sets doingclose. It sends escape and
		/// "qu0", stops and aborts the socket thread, closes the socket and waits 250 ms. It then
		/// builds a fresh client and player and returns to APPSTARTED, which restarts the start
		/// music.
		/// </summary>
		public void closeClient(){
			if (client != null && client.neededclosing && ! client.doingclose) {
				lock (this) {
					client.doingclose = true;
					player.exists = false;
					try{
						client.Send ("ke"+((char)27));
						client.Send ("qu0");
					}catch(Exception e){
						connected=false;
						Console.Write (e.StackTrace);
					}
					connected=false;
					stillRun=false;
					try{
						if (clientSocketThread != null) {
							clientSocketThread.Abort ();
							clientSocketThread = null;
						}
						client.Close ();
					}catch(Exception e) {
						connected=false;
						Console.Write (e.StackTrace);
					}
					System.Threading.Thread.Sleep (250);
					
					connectingtask=null;
					client=new SocketClient();
					App._game.GroundInitialize(showhelp);
					player=new Player();
					App._game.EchoTextsClear();
					setGameState(GAMESTATE_APPSTARTED);
				}
			}
		}
	}
}
