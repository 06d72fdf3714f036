/*
 * Queues and times on-screen guide notes, along with the routes and gesture animations embedded in
 * them. displayText parses a note: lines are wrapped, lines starting with "[" become an
 * AnimationGuide or a Route, lines containing "|" become selection options, and the finished
 * GuideItemText is either started at once or queued. Callers poll getCurrenItem or getColor, whose
 * process step drops an expired note and starts the next queued one, while transparency supplies
 * the fade. A parsed route first comes back as a No/Yes question; selectedOK then makes it the
 * compass route, which IsCompassShowing advances area by area through Route.goToArea. Most public
 * entry points lock on the GameGuide instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace JalsaTor
{
    /// <summary>
    /// An ordered list of route points with a cursor, currentpoint, that marks the point the
    /// compass is heading for.
    /// </summary>
    public class Route 
    {
        public LinkedList<RoutePoint> routepoints = new LinkedList<RoutePoint>();
        public String caption;

        public LinkedListNode<RoutePoint> currentpoint;

        public bool placefound()
        {
            return (currentpoint != null);
        }

        public void next()
        {
            // Throws when the cursor is null; callers check placefound first.
            currentpoint = currentpoint.Next;
        }

        public void first()
        {
            currentpoint = null;
            if (routepoints.Count > 0)
                currentpoint = routepoints.First;
        }

        /// <summary>
        /// Works on the route passed in, not on this instance; it is true when r is null or the
        /// position lies inside the last point's radius in a matching area. With the last point at
        /// (10,10), radius 2 and the player at (11,12), 1+4=5 &gt; 4, so there is still something
        /// to do.
        /// </summary>
        public bool NothingToDo(Route r, string playerarea, int x, int y)
        {
            if (r == null)
                return true;

            // LINQ Last throws on an empty list, so r must hold at least one point.
            RoutePoint r0 = r.routepoints.Last<RoutePoint>();

            if (checkArea(r0, playerarea))
            {
                if ((r0.x - x) * (r0.x - x) + (r0.y - y) * (r0.y - y) <= r0.radius * r0.radius)
                {
                    return true;
                }
            }
            return false;
        }


        public Boolean checkArea(RoutePoint p, String area)
        {
            if (p == null)
                return false;
            // Exact match, or a point whose area is "home" matches any area ending in " home";
            // getRoute stores areas in lower case, so callers pass lower-case names.
            if (p.area.Equals(area) || (p.area.Equals("home") && area.EndsWith(" home")))
                return true;
            return false;
        }

        LinkedListNode<RoutePoint> findArea(String area)
        {
            LinkedListNode<RoutePoint> current = routepoints.First;
            // LinkedList.Last.Next is null, so this scans from the head to the end of the list.
            while (current != routepoints.Last.Next)
            {
                if (checkArea(current.Value, area))
                    return current;
                current = current.Next;
            }
            return null;
        }


        /// <summary>
        /// Keeps the cursor on a point in the given area: it tries the current point, then the next
        /// one, then a full scan from the head. It returns true even when nothing matched; in that
        /// case the cursor is left null, which callers must check.
        /// </summary>
        public bool goToArea(String area)
        {
            if (currentpoint == null)
            {
                if (routepoints != null)
                    first();
                else
                    return false;
            }

            if (!checkArea(currentpoint.Value, area))
            {
                // When the cursor is already on the last point it stays put, and the full scan
                // below takes over.
                if (currentpoint.Next != null)
                    currentpoint = currentpoint.Next;
                if (currentpoint == null || !checkArea(currentpoint.Value, area))
                {
                    currentpoint = findArea(area);
                }
            }
            return true;
        }
    }


    public class RoutePoint
    {
        public String area;
        /// <summary>
        /// -1 means unset; getRoute drops points whose x or y stays -1.
        /// </summary>
        public int x = -1;
        public int y = -1;
        public int fxg = -1;
        public int fyg = -1;
        public int fxl = -1;
        public int fyl = -1;
        /// <summary>
        /// Squared against the distance in NothingToDo, so 2 covers tiles up to two steps away.
        /// </summary>
        public int radius = 2;
        public String text;
        public String final;
        public Boolean hascompassvalues = false;
    }

    public class GameGuide
    {
        public bool visible = true;
        /// <summary>
        /// Wrap width in pixels for note text, reduced by a margin in displayText.
        /// </summary>
        public int width = 600;
        public SpriteFont guidefont;

        GuideItemText currentitem;
        /// <summary>
        /// Notes waiting to be shown, started in arrival order by nextItem.
        /// </summary>
        private Queue<GuideItemText> guidetexts = new Queue<GuideItemText>();

        public Route questionroute;
        public Route currentroute;

        /// <summary>
        /// Remembers the last note so displayText can drop an identical one that arrives too soon
        /// after it.
        /// </summary>
        private string lasttext;
        private long lasttexttime;

        public static bool SHOW_IMMEDIATLY = true;
        public static bool SHOW_WHENPOSSIBLE = false;
        public static Color TYPE_BAD = new Color(134, 33, 16);
        public static Color TYPE_INFO = new Color(143, 132, 110);
        public static Color TYPE_GOOD = new Color(62, 84, 11);
        public static Color TYPE_QUEST = new Color(63, 104, 134);

        public static int TASKTYPE_RATE = 0;
        public static int TASKTYPE_ROUTE = 1;
        /// <summary>
        /// Static, so the choice between rating and route handling in selectedOK is shared by every
        /// GameGuide; displayText sets it from a note's selection lines and showCompass sets it to
        /// route.
        /// </summary>
        public static int tasktype = TASKTYPE_RATE;

        public void hideCompass()
        {
            currentroute = null;
        }

        public bool IsCompassShowing(String area)
        {
            bool res = false;
            lock (this)
            {
                // Compass lookups need both a route and an area name.
                res = (currentroute != null) && (area != null);
                if (res)
                {
                    // Lower-casing matches the lower-case areas stored by getRoute.
                    res = currentroute.goToArea(area.ToLower());
                    // goToArea returns true even when it found no point, so a null cursor is what
                    // signals that no compass is shown.
                    if (currentroute.currentpoint == null)
                        return false;
                }
            }
            return res;
        }

        void showCompass(Route r)
        {
            currentroute = r;
            // Resets the cursor to the head of the route, so a new route is followed from its
            // first point.
            currentroute.first();

            tasktype = TASKTYPE_ROUTE;
        }


        /// <summary>
        /// True when any line of the current note carries selection options; texts and selections
        /// are parallel arrays built by displayText, one entry per wrapped line.
        /// </summary>
        public bool GuestionShown()
        {

            lock (this)
            {
                if (currentitem == null)
                    return false;
                bool qshown = false;
                lock (currentitem)
                {
                    for (int i = 0; i < currentitem.texts.Length; i++)
                    {
                        if (currentitem.selections[i] != null && currentitem.selections[i].Length != 0)
                            qshown = true;
                    }
                }
                return qshown;
            }
        }

        public void updateRoute(Point p)
        {

            lock (this)
            {
                if (currentroute != null)
                {
                    if (currentroute.placefound())
                        if (currentroute.currentpoint != null)
                        {


                            RoutePoint currpoint = currentroute.currentpoint.Value;

                        }
                }
            }
        }

        void startItem(GuideItemText item, bool startimmediatly)
        {
            if (!startimmediatly)
            {
                // startdelay and display10thseconds are in tenths of a second, and a tenth is
                // 1,000,000 ticks; a delay of 5 starts the note 0.5 s from now.
                item.starttime = DateTime.UtcNow.Ticks + item.startdelay * 1000000;
            }
            else
            {
                item.starttime = DateTime.UtcNow.Ticks;
            }


            // display10thseconds 15 keeps the note for 1.5 s after its start.
            item.closetime = item.starttime + item.display10thseconds * 1000000;
            if (item.animationguide != null)
                item.animationguide.Start(item.starttime, item);
            currentitem = item;
        }

        public void clearCurrent(bool immediatly)
        {
            lock (this)
            {
                // A note is only dropped once its start is more than 1,000,000 ticks in the past,
                // and a delayed note that has not started yet is never dropped.
                if ((currentitem == null) || ((currentitem != null) && (DateTime.UtcNow.Ticks - currentitem.starttime) > 1000000))
                { //Error proofing: every note can be shown 1 sec
                    currentitem = null;
                    nextItem(immediatly);
                }
            }
        }

        public void selectedOK()
        {
            if (tasktype == TASKTYPE_RATE)
            {
                // In rating mode, confirming stores rated = 4 and saves the account.
                App.Game1.rated = 4;
                App.Game1.saveAccount();
            }
            else
            {
                if (currentitem != null && currentitem.route != null)
                {
                    // In route mode, the confirmed question's route becomes the compass route.
                    showCompass(currentitem.route);
                    questionroute = null;
                }
            }
        }

        public void clearAll(bool clearroute)
        {
            lock (this)
            {
                currentitem = null;
                guidetexts.Clear();
                questionroute = null;
                // The compass route survives unless clearroute is set, so queued notes can be
                // flushed while the player keeps navigating.
                if (clearroute)
                    currentroute = null;
            }
        }

        void nextItem(bool immediatly)
        {
            if (guidetexts.Count > 0)
            {
                startItem(guidetexts.Dequeue(), immediatly);
            }
        }

        /// <summary>
        /// Parses "[name=value;...|name=value;...]": the outer two characters are dropped, "|"
        /// separates points and ";" separates pairs. Names are case-insensitive, values are
        /// trimmed, and area is lower-cased; "[caption=Go;area=Town;x=5;y=7;text=Here]" yields one
        /// point in "town" at (5,7) with radius 2.
        /// </summary>
        public Route getRoute(String s)
        {
            Route r = new Route();

            lock (this)
            {
                try
                {
                    s = s.Substring(1, s.Length - 2);
                    foreach (String s1 in s.Split('|'))
                    {
                        String[] arr = s1.Split(';');

                        RoutePoint actual = new RoutePoint();

                        foreach (String s2 in arr)
                        {
                            // A pair without "=" makes arr2[1] throw, and a bad number makes
                            // Int32.Parse throw; either lands in the catch, and the whole route
                            // comes back null.
                            String[] arr2 = s2.Trim().Split('=');
                            String name = arr2[0].ToLower().Trim();
                            String value = arr2[1].Trim();

                            // Any point may set the caption; a later one overwrites an earlier
                            // one.
                            if (name.Equals("caption"))
                                r.caption = value;
                            if (name.Equals("x"))
                                actual.x = Int32.Parse(value);
                            if (name.Equals("fxg"))
                                actual.fxg = Int32.Parse(value);
                            if (name.Equals("fyg"))
                                actual.fyg = Int32.Parse(value);
                            if (name.Equals("fxl"))
                                actual.fxl = Int32.Parse(value);
                            if (name.Equals("fyl"))
                                actual.fyl = Int32.Parse(value);
                            if (name.Equals("radius"))
                                actual.radius = Int32.Parse(value);
                            if (name.Equals("y"))
                                actual.y = Int32.Parse(value);
                            if (name.Equals("area"))
                                actual.area = value.ToLower();
                            if (name.Equals("text"))
                                actual.text = value;
                            if (name.Equals("final"))
                                actual.final = value;
                        }
                        // Points need both x and y; a point missing text or area throws here and
                        // also makes the route null.
                        if (actual.x != -1 && actual.y != -1 && actual.text.CompareTo("SADSADASD") != 0 && actual.area.CompareTo("SADSADSA") != 0)
                            r.routepoints.AddLast(actual);
                    }
                    return r;
                }
                catch (Exception e)
                {
                    Console.Write(e.StackTrace);
                }
                return null;

            }
        }

        public void displayText(String text, int startdelay, int display10thseconds, bool startimmediatly, Color c, int ftasktype, bool force, int scale, bool modal)
        {
            lock (this)
            {
                displayText(text, startdelay, display10thseconds, startimmediatly, c, ftasktype, force, null, scale, modal);
            }
        }

        /// <summary>
        /// Parses the same bracketed layout as getRoute, but pairs that do not split into exactly
        /// two parts are skipped, values are lower-cased and not trimmed, and parse errors are not
        /// caught here.
        /// </summary>
        AnimationGuide getAnimationGuide(String s)
        {
            AnimationGuide guide = new AnimationGuide();
            s = s.Substring(1, s.Length - 2);
            foreach (String s1 in s.Split('|'))
            {
                String[] arr = s1.Split(';');
                AnimationGuidePoint point = new AnimationGuidePoint();

                foreach (String s2 in arr)
                {
                    String[] arr2 = s2.Split('=');
                    if (arr2.Length == 2)
                    {
                        String name = arr2[0].ToLower();
                        String value = arr2[1].ToLower();
                        if (name.Equals("startx"))
                            point.xy.startx = int.Parse(value);
                        if (name.Equals("dragpicture"))
                            point.xy.dragpicture = int.Parse(value);
                        // The condition keys apply to the whole guide, whichever point carries
                        // them.
                        if (name.Equals("conditionpicture"))
                            guide.conditionpicture = int.Parse(value);
                        if (name.Equals("conditionx"))
                            guide.conditionx = int.Parse(value);
                        if (name.Equals("conditiony"))
                            guide.conditiony = int.Parse(value);
                        if (name.Equals("starty"))
                            point.xy.starty = int.Parse(value);
                        if (name.Equals("endx"))
                            point.xy.endx = int.Parse(value);
                        if (name.Equals("endy"))
                            point.xy.endy = int.Parse(value);

                        // Named anchors give fixed screen pixels measured from the bottom-right
                        // corner: with an 800x480 screen and 64-pixel sprites, "inventory" is
                        // (736,416).
                        if (name.Equals("endpos"))
                        {
                            if (value.ToLower().Equals("inventory"))
                            {
                                point.targettype = AnimationGuidePoint.Targettype.INVENTORY;
                                point.xy.endabsolute = true;
                                point.xy.endxpos = App._game.screenwidth - TelvirioGameOutput.spritesize;
                                point.xy.endypos = App._game.screenheight - TelvirioGameOutput.spritesize;
                            }
                            else if (value.ToLower().Equals("miniinventory"))
                            {
                                point.targettype = AnimationGuidePoint.Targettype.MINIINVENTORY;
                                point.xy.endabsolute = true;
                                point.xy.endxpos = App._game.screenwidth - TelvirioGameOutput.spritesize;
                                point.xy.endypos = App._game.screenheight - TelvirioGameOutput.spritesize * 3;
                            }
                            else if (value.ToLower().Equals("moveattack"))
                            {
                                point.targettype = AnimationGuidePoint.Targettype.MOVEATTACK;
                                point.xy.endabsolute = true;
                                point.xy.endxpos = (int)(App._game.screenwidth - TelvirioGameOutput.spritesize * 3f);
                                point.xy.endypos = (int)(App._game.screenheight - TelvirioGameOutput.spritesize * 1.5f);
                            }
                        }

                        if (name.Equals("startpos"))
                        {
                            if (value.ToLower().Equals("inventory"))
                            {
                                point.targettype = AnimationGuidePoint.Targettype.INVENTORY;
                                point.xy.startabsolute = true;
                                point.xy.startxpos = App._game.screenwidth - TelvirioGameOutput.spritesize;
                                point.xy.startypos = App._game.screenheight - TelvirioGameOutput.spritesize;
                            }
                            else if (value.ToLower().Equals("miniinventory"))
                            {
                                point.targettype = AnimationGuidePoint.Targettype.MINIINVENTORY;
                                point.xy.startabsolute = true;
                                point.xy.startxpos = App._game.screenwidth - TelvirioGameOutput.spritesize;
                                point.xy.startypos = App._game.screenheight - TelvirioGameOutput.spritesize * 3;
                            }
                            else if (value.ToLower().Equals("moveattack"))
                            {
                                point.targettype = AnimationGuidePoint.Targettype.MOVEATTACK;
                                point.xy.startabsolute = true;
                                point.xy.startxpos = (int)(App._game.screenwidth - TelvirioGameOutput.spritesize * 3f);
                                point.xy.startypos = (int)(App._game.screenheight - TelvirioGameOutput.spritesize * 1.5f);
                            }
                        }

                        if (name.Equals("time"))
                            point.time = int.Parse(value);
                        // An unrecognised action leaves NOTDEFINED, and such points are dropped
                        // below.
                        if (name.Equals("action"))
                        {
                            if (value.Equals("tap"))
                                point.action = AnimationGuidePoint.Actiontype.TAP;
                            if (value.Equals("hover"))
                                point.action = AnimationGuidePoint.Actiontype.HOVER;
                            if (value.Equals("drag"))
                                point.action = AnimationGuidePoint.Actiontype.DRAG;
                            if (value.Equals("none"))
                                point.action = AnimationGuidePoint.Actiontype.NONE;
                            if (value.Equals("repeat"))
                            {
                                point.action = AnimationGuidePoint.Actiontype.REPEAT;
                                // REPEAT gets a fixed 100 hundredths; a "time" pair after it in
                                // the same point overrides this.
                                point.time = 100;
                            }

                        }
                    }
                }
                if (point.action != AnimationGuidePoint.Actiontype.NOTDEFINED)
                {
                    guide.items.AddLast(point);
                }
            }
            return guide;
        }

        void displayText(String text, int startdelay, int display10thseconds, bool startimmediatly, Color c, int ftasktype, bool force, Route rr, int scale, bool modal)
        {
            // A note equal, ignoring case and surrounding spaces, to the previous one within
            // 15,000,000 ticks is dropped; each drop restarts that window, so a note that keeps
            // being repeated stays suppressed.
            if (text != null && lasttext != null)
                if ((DateTime.UtcNow.Ticks - lasttexttime) < 15000000)
                    if (lasttext.ToLower().Trim().Equals(text.ToLower().Trim()))
                    {
                        lasttexttime = DateTime.UtcNow.Ticks;
                        return; //Do not repeat same note within 15 seconds
                    }
            lasttext = text;
            lasttexttime = DateTime.UtcNow.Ticks;

            GuideItemText item = new GuideItemText();
            item.startdelay = startdelay;

            item.display10thseconds = display10thseconds;

            item.color = c;
            item.modal = modal;
            item.route = rr;


            // Without a font nothing is wrapped or parsed, so texts and selections stay null and
            // the duration is taken from item.display10thseconds as passed.
            if (guidefont != null)
            {
                text = text.Replace("<BR>", Environment.NewLine);
                String[] origarr = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                List<String> textparam = new List<String>();
                List<String[]> selectionparam = new List<String[]>();
                // The wrap margin is 20 pixels, or 5 on screens narrower than 490.
                int subtract = 20;
                if (App._game.screenwidth < 490)
                    subtract = 5;
                foreach (String ortexts in origarr)
                {
                    foreach (String text1 in TalkData.WrapText(ortexts, guidefont, width-subtract, true))
                    {

                        if (text1.StartsWith("["))
                        {
                            // Bracketed lines are data, not text: "type=guide" marks an animation
                            // and anything else is read as a route.
                            if (text1.ToLower().IndexOf("type=guide") >= 0) 
                            {
                                
                                item.animationguide = getAnimationGuide(text1); //Animation part

                                display10thseconds = 0;
                                foreach (AnimationGuidePoint agp in item.animationguide.items)
                                {
                                    // An animation's length replaces the caller's duration; point
                                    // times are in hundredths, so each is divided by 10, and a
                                    // point of 95 contributes 9.
                                    display10thseconds += agp.time / 10;
                                }
                                             
                            } else
                                item.route = getRoute(text1);  //Route part, not animation part
                        }
                        else
                        {
                            // A line with "|" holds selection options; a null text entry keeps
                            // texts and selections the same length.
                            if (text1.IndexOf("|") >= 0)
                                {
                                    tasktype = ftasktype;
                                    textparam.Add(null);
                                    selectionparam.Add(text1.Split('|'));
                                }
                            else
                            {
                                selectionparam.Add(null);
                                textparam.Add(text1.Trim());
                            }
                        }
                    }
                }

                item.texts = textparam.ToArray();
                item.selections = selectionparam.ToArray();

                if ((display10thseconds == 0))
                {
                    // Automatic duration: with 3 entries and scale 1 it is 2*15+10=40 tenths; a
                    // single entry gives 10, which is raised to the 15 minimum.
                    int lines = item.texts.Length - 1;
                    if (lines < 0)
                        lines = 0;
                    item.display10thseconds = lines * 15*scale + 10;

                    if (item.display10thseconds < 15)
                        item.display10thseconds = 15;
                }
                else
                    item.display10thseconds = display10thseconds;

            }

            // While a note is visible, a new one cannot take over unless force is set.
            if (guideTextShown()) { startimmediatly = false; }

            // A note starts at once when immediate display is requested and the help status page
            // is not showing (or there is no existing player), or when force is set; starting at
            // once discards everything queued.
            if (((((App._game.getIsShowingtatusPage() != TelvirioGameOutput.InfoState.HELP) || (App.Game1.player == null) || (App.Game1.player.exists == false)) && (startimmediatly == GameGuide.SHOW_IMMEDIATLY))) || (force == true))
            {
                startItem(item, GameGuide.SHOW_IMMEDIATLY);
                guidetexts.Clear();
            }
            else
            {
                guidetexts.Enqueue(item);
            }

            
            // A route read from the note's text (rr is null here) becomes a No/Yes question with
            // the route attached, unless the player already stands at its end. The question passes
            // its route as rr, so it does not repeat this step.
            if (item.route != null && rr == null)
            {

                Point p = App._game.playerXY();
                if (App._game.mainarea==null || !item.route.NothingToDo(item.route,App._game.mainarea.filename, p.X, p.Y))
                    GamePage.gameGuide.displayText(item.route.caption + "<BR>        |No            |Yes", 5, 0, GameGuide.SHOW_WHENPOSSIBLE, GameGuide.TYPE_QUEST, ftasktype, false, item.route, 1, false);
            }

          
        }

        /// <summary>
        /// Returns the note's opacity: it fades in over the first 2,000,000 ticks (1,000,000 ticks
        /// in gives 0.5), holds at 1, then fades out over the last 3,000,000 ticks. A
        /// not-yet-started or expired note gives a negative value, which guideTextShown treats as
        /// not shown.
        /// </summary>
        public float transparency()
        {
            lock (this)
            {
                if (currentitem == null)
                    return 0f;
                long actual = DateTime.UtcNow.Ticks;

                if (currentitem.closetime == 0)
                    return 0;

                if (actual - currentitem.starttime < 2e+6)
                {
                    return (float)(actual - currentitem.starttime) / 2e+6f;
                } if (currentitem.closetime - DateTime.UtcNow.Ticks < 3e+6)
                {
                    return (float)(currentitem.closetime - DateTime.UtcNow.Ticks) / 3e+6f;
                }
                return 1f;
            }
        }

        public Color getColor()
        {
            lock (this)
            {
                // Advancing the queue here means polling the colour alone is enough to move from
                // note to note.
                process();
                if (currentitem == null)
                    return Color.Black;
                return currentitem.color;
            }
        }

        void process()
        {
            long actual = DateTime.UtcNow.Ticks;
            // While the help status page is showing for an existing player, notes are neither
            // expired nor advanced.
            if ((((App._game.getIsShowingtatusPage() != TelvirioGameOutput.InfoState.HELP) || (App.Game1.player == null) || (App.Game1.player.exists == false))))
            {
                if (currentitem == null || actual > currentitem.closetime)
                {
                    // Queued notes started from here honour their own start delay.
                    clearCurrent(GameGuide.SHOW_WHENPOSSIBLE);
                }
            }
        }




        public Boolean guideTextShown()
        {
            lock (this)
            {
                // A note with no text lines, or one still waiting on its start delay, does not
                // count as shown.
                if ((currentitem != null) && (currentitem.texts != null && currentitem.texts.Length != 0 && transparency() > 0f))
                {

                    return true;
                }
                return false;
            }

        }


        public GuideItemText getCurrenItem()
        {
            lock (this)
            {
                process();
                return currentitem;
            }
        }
    }

    public class HoldEvent
    {
        public Point holdingpos;
        public bool handle = false;
    }

    public class TouchCoordinates
    {
        public int x;
        public int y;
        public Ground g;
    }

}
