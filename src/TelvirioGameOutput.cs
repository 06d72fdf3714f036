/*
 * Sets up and drives the game screen: startup prompts, asset loading, placing pictures on map and
 * inventory grids, drawing inventories, and turning touch positions into grid cells, walk paths
 * and movement keys. Touch handling flows through worldXY and worldXYTAP into TouchCoordinates,
 * which hasItem and the command position then use. getPath and getMovementKey both emit the same
 * one-character direction alphabet. Shared fields such as processingarea, inventoryareas, mainarea
 * and the command and back-press state are guarded by locks where other threads may touch them,
 * and GroundInitialize must run before AddDP can place anything.
 */
using System;
using System.Collections.Generic;
using Telvirio.Path;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using Point = Telvirio.Path.Point;

namespace JalsaTor
{
    public partial class TelvirioGameOutput : Game
    {

        /// <summary>
        /// Runs once at startup; base.Initialize comes first because the framework's
        /// Game.Initialize is what calls LoadContent, so all textures and fonts exist before the
        /// ground and guide messages are set up.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // Rebuilds the main area and hides the talk and shop forms; the help flag is read here
            // but the ground setup below does not use it.
            GroundInitialize(App.Game1.isHelpShown());
           
            // Only these gesture types are reported by the touch panel; any other gesture is never
            // delivered to the update code.
            TouchPanel.EnabledGestures =
                    GestureType.Tap
                    | GestureType.Hold
                    | GestureType.FreeDrag
                    | GestureType.DragComplete
                    | GestureType.Pinch
                    | GestureType.PinchComplete;

            // Sprite sizes must be known before the guide or any drawing code computes positions
            // from spritesize and origspritesize.
            initSPriteSize();
            // A rated value of 1 or 3 marks a pending rating prompt; every other value falls
            // through to the plain welcome messages.
            if (App.Game1.rated == 1 || App.Game1.rated == 3)
            {
                // The rating prompt is only offered when App.googleplay is set; otherwise the
                // welcome messages are shown even when a prompt is pending.
                if (App.googleplay)
                {
                    // Value 3 gets the final-chance wording; value 1 gets the first request.
                    if (App.Game1.rated == 3)
                    {
                        GamePage.gameGuide.displayText("Last change to rate this game. Would you like to rate this game? <BR>        |No            |Yes", 5, 100, GameGuide.SHOW_WHENPOSSIBLE, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
                    }
                    else
                    {
                        GamePage.gameGuide.displayText("Would you like to rate Telvirio? <BR>        |No            |Yes", 5, 100, GameGuide.SHOW_WHENPOSSIBLE, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
                    }
                    // Incrementing and saving at once moves 1 to 2 and 3 to 4, so each of the two
                    // prompts is queued at most once, even if the player never answers.
                    App.Game1.rated++;
                    App.Game1.saveAccount();
                }
                else
                {
                    // The first message is shown immediately and the second is queued to appear
                    // when the guide is free, so they read in order.
                    GamePage.gameGuide.displayText("Welcome to Telvirio. I'm Wixomil - your personal guide for an adventure.", 10, 50, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
                    GamePage.gameGuide.displayText("Select Play for playing and About for boring stuff like settings and credits.", 5, 50, GameGuide.SHOW_WHENPOSSIBLE, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
                }
            }
            else
            {
                GamePage.gameGuide.displayText("Welcome to Telvirio. I'm Wixomil - your personal guide for an adventure.", 10, 50, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);
                GamePage.gameGuide.displayText("Select Play for playing and About for boring stuff like settings and credits.", 5, 50, GameGuide.SHOW_WHENPOSSIBLE, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, false, 1, false);

            }
            // Set last, so code checking initialized never sees a half-built screen.
            initialized = true;



        }

        /// <summary>
        /// Loads every texture, font and song the screen draws from the content pipeline; each
        /// asset is referenced by its own field, so a missing content file throws here before any
        /// frame is drawn.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);


            shield_small = Content.Load<Texture2D>("graphics/icons/shield_small");
            shield_small_active = Content.Load<Texture2D>("graphics/icons/shield_small_active");
            icon_movement = Content.Load<Texture2D>("graphics/icons/icon_movement");
            icon_attack = Content.Load<Texture2D>("graphics/icons/icon_attack");
            icon_talk = Content.Load<Texture2D>("graphics/icons/icon_talk");
            icon_myquests = Content.Load<Texture2D>("graphics/icons/icon_myquests");
            icon_use = Content.Load<Texture2D>("graphics/icons/icon_use");
            icon_get = Content.Load<Texture2D>("graphics/icons/icon_get");
            icon_drop = Content.Load<Texture2D>("graphics/icons/icon_drop");
            icon_search = Content.Load<Texture2D>("graphics/icons/icon_search");
            icon_examine = Content.Load<Texture2D>("graphics/icons/icon_examine");
            icon_buy = Content.Load<Texture2D>("graphics/icons/icon_buy");
            icon_joined = Content.Load<Texture2D>("graphics/icons/icon_joined");
            icon_sell = Content.Load<Texture2D>("graphics/icons/icon_sell");
            icon_inventory = Content.Load<Texture2D>("graphics/icons/icon_inventory");
            icon_heart = Content.Load<Texture2D>("graphics/icons/icon_heart");
            icon_coin = Content.Load<Texture2D>("graphics/icons/icon_coin");
            icon_help = Content.Load<Texture2D>("graphics/icons/icon_help");
            icon_magic = Content.Load<Texture2D>("graphics/icons/icon_magic");
            icon_put = Content.Load<Texture2D>("graphics/icons/icon_put");
            connection_problem = Content.Load<Texture2D>("graphics/icons/connection_problem");

            // Two sprite sheets share one index: background holds the unmasked tiles and
            // foreground the masked ones, and drawing picks the sheet by TPicture.mask with
            // getPicture choosing the source rectangle.
            background = Content.Load<Texture2D>("graphics/picturenomask48");
            foreground = Content.Load<Texture2D>("graphics/picturemasked48");

            // The eight selection-screen pieces are the edges and corners used to frame selection
            // screens.
            selectionScreenvaaka = Content.Load<Texture2D>("graphics/selectionscreen/vaaka");
            selectionScreenvaakayla = Content.Load<Texture2D>("graphics/selectionscreen/vaakayla");
            selectionScreenpysty = Content.Load<Texture2D>("graphics/selectionscreen/pysty");
            selectionScreenpystyoikea = Content.Load<Texture2D>("graphics/selectionscreen/pystyoikea");
            selectionScreenvasenyla = Content.Load<Texture2D>("graphics/selectionscreen/vasenyla");
            selectionScreenvasenala = Content.Load<Texture2D>("graphics/selectionscreen/vasenala");
            selectionScreenoikeayla = Content.Load<Texture2D>("graphics/selectionscreen/oikeayla");
            selectionScreenoikeaala = Content.Load<Texture2D>("graphics/selectionscreen/oikeaala");

            character_mage = Content.Load<Texture2D>("graphics/characters/mage");
            character_peasant = Content.Load<Texture2D>("graphics/characters/peasant");
            character_knight = Content.Load<Texture2D>("graphics/characters/knight");
            character_barbarian = Content.Load<Texture2D>("graphics/characters/barbarian");
            character_tutorial = Content.Load<Texture2D>("graphics/characters/tutorial");

            character_mage_small = Content.Load<Texture2D>("graphics/characters/mage_small");
            stopwatch = Content.Load<Texture2D>("graphics/stopwatch");
            character_knight_small = Content.Load<Texture2D>("graphics/characters/knight_small");
            character_barbarian_small = Content.Load<Texture2D>("graphics/characters/barbarian_small");
            character_tutorial_small = Content.Load<Texture2D>("graphics/characters/tutorial_small");

            small8 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont8");
            small18 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont18");
            small16 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont16");
            medium24 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont24");
            medium28 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont28");
            medium32 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont32");
            medium22 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont22");

            font36 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont36");
            font48 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont48");
            font67 = Content.Load<SpriteFont>("graphics/fonts/SpriteFont67");

            talk_bye = Content.Load<Texture2D>("graphics/talk/talk_bye");
            end_sign = Content.Load<Texture2D>("graphics/talk/end_sign");
            cancel_sign = Content.Load<Texture2D>("graphics/talk/cancel_sign");
            ok_sign = Content.Load<Texture2D>("graphics/talk/ok_sign");
            talk_blank = Content.Load<Texture2D>("graphics/talk/talk_blank");
            talk_sign = Content.Load<Texture2D>("graphics/talk/sign_oil");


            shop_sell = Content.Load<Texture2D>("graphics/shop/shop_sell");
            shop_buy = Content.Load<Texture2D>("graphics/shop/shop_buy");

            help = Content.Load<Texture2D>("graphics/statuspage/help");
            target = Content.Load<Texture2D>("graphics/statuspage/target");
            emptyscroll = Content.Load<Texture2D>("graphics/statuspage/emptyscroll");

            died = Content.Load<Texture2D>("graphics/paintings/died");
            died_tutorial = Content.Load<Texture2D>("graphics/paintings/died_tutorial");
            torso = Content.Load<Texture2D>("graphics/paintings/torso");
            wixomil = Content.Load<Texture2D>("graphics/wixomil");
            // The song is only loaded here; StartMainMusic below is what starts playback.
            startMusic = Content.Load<Song>("music/thesecret");
            arrow = Content.Load<Texture2D>("graphics/arrow");
            arrowup = Content.Load<Texture2D>("graphics/arrowup");
            questsign = Content.Load<Texture2D>("graphics/questsign");
            largehand = Content.Load<Texture2D>("graphics/largehand");
            largehand_hold = Content.Load<Texture2D>("graphics/largehand_hold");
            fingerspot = Content.Load<Texture2D>("graphics/fingerspot");

            movement_pic = Content.Load<Texture2D>("graphics/movement");
            buybanner = Content.Load<Texture2D>("graphics/buybanner");

            talar_barbarian = Content.Load<Texture2D>("graphics/talar_barbarian");
            // talkpictures is filled by key so talk screens can look a portrait up by name; the
            // dictionary itself is created elsewhere.
            talkpictures.Add("talar_barbarian", talar_barbarian);
            talar_knight = Content.Load<Texture2D>("graphics/talar_knight");
            talkpictures.Add("talar_knight", talar_knight);

            App.Game1.StartMainMusic();

            // Recreated on every load so a content reload starts from an empty set.
            timepictures = new Dictionary<String, Microsoft.Xna.Framework.Graphics.Texture2D>();

            // Loads plain1 through plain8; the loop bound 9 is exclusive, giving eight pictures.
            for (int c = 1; c < 9; c++)
            {
                string name = "plain" + c;
                timepictures.Add(name, Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/statuspage/timepictures/" + name));
            }

            logo = Content.Load<Texture2D>("graphics/logo");
            whitepixel_ = Content.Load<Texture2D>("graphics/whitepixel");
            // Clearing reloadcontent signals that assets are current again.
            reloadcontent = false;
            // The progress-bar removal request is only acknowledged here by clearing the flag.
            if (removeprogressabar)
            {
                removeprogressabar = false;
            }
            
        }

        /// <summary>
        /// Places a picture at grid cell X, Y of the current processingarea, rerouting it first
        /// when it belongs to a different area; with no processing area the call does nothing.
        /// </summary>
        public void AddDP(int X, int Y, int picture, bool mask, bool trans, bool allways)
        {
            try
            {
                // processingarea is null after GroundInitialize, so pictures sent before an area
                // is chosen are dropped.
                if (processingarea != null)
                {
                    //force processingarea to inventoryarea
                    if (picture > 650 && picture < 661
                        && processingarea.Screentype != Ground.GROUNDTYPE_PEINVENTORY
                        && processingarea.Screentype != Ground.GROUNDTYPE_CHESTINVENTORY
                        && inventoryareas.Count > 0
                        )
                    {
                        // Pictures 651 to 660 always belong in an inventory, so they go to the
                        // newest inventory area; the reassignment is kept, so later pictures also
                        // go there until it changes.
                        processingarea = inventoryareas[inventoryareas.Count - 1];
                    }
                    if (processingarea.Screentype == Ground.GROUNDTYPE_PEINVENTORY
                        || processingarea.Screentype == Ground.GROUNDTYPE_CHESTINVENTORY)
                    {

                        // Inside an inventory only masked pictures and pictures 651 to 660 stay;
                        // any other unmasked picture is sent to the main map, and that switch also
                        // persists for later calls.
                        if (!mask && (picture < 651 || picture > 660))
                        {
                            processingarea = mainarea;

                            Console.Write("FORCED PROCESSINGAREA TO MAINAREA");
                        }
                    }

                    // The area's own AddDP does the actual storage with the mask, transparency and
                    // always flags passed through unchanged.
                    processingarea.AddDP(X, Y, picture, mask, trans, allways);
                }
            }
            catch (Java.Lang.Exception err)
            {
                // Failures are logged with their stack trace and swallowed, so a bad picture never
                // stops the caller.
                Console.Write("Failed AddDp");
                Console.Write(err.StackTrace);
            }

        }



        /// <summary>
        /// A hold gesture is allowed only when no command menu is open and both the talk and shop
        /// forms are hidden.
        /// </summary>
        public bool canHold()
        {
            bool returnvalue = false;
            // The talk form is locked while its Visible flag and the shop flag are read, giving
            // one consistent snapshot.
            lock (App.Game1.FormTalk)
            {
                returnvalue = (getCommandMenu() == 0) && !App.Game1.FormTalk.Visible && !App.Game1.FormShop.visible;
            }
            return returnvalue;
        }

        /// <summary>
        /// Resets the world to a fresh main area and closes the talk and shop forms; it is called
        /// from Initialize and may run again to restart the map.
        /// </summary>
        public void GroundInitialize(bool showhelp)
        {


            // Clearing echo texts first keeps old messages from showing over the new ground.
            EchoTextsClear();

            mainarea = new Ground();



            // The main area starts from the wpbackground layout and is then registered under the
            // talar.gro key.
            mainarea.LoadArea("wpbackground");


            // These offsets shift the main ground 10 pixels right and 10 up when drawn.
            mainarea.GroundLeft = 10;
            mainarea.GroundTop = -10;
            // Clearing grounds removes every previously loaded area, leaving the main area as the
            // only entry.
            grounds.Clear();
            grounds.Add("talar.gro", mainarea);
            // Nulling processingarea makes AddDP ignore pictures until an area is selected again.
            processingarea = null;
            // Each form is locked while its visibility is changed, matching the locks used when
            // the flags are read.
            lock (App.Game1.FormShop)
            {
                App.Game1.FormShop.visible = false;
            }
            lock (App.Game1.FormTalk)
            {
                App.Game1.FormTalk.Visible = false;
            }

            // The walk action is the default selection after a reset.
            selecteditem = SELECTED_ITEM_WALK;

        }
        protected override void UnloadContent()
        {
        }
        /// <summary>
        /// Converts a wear-slot index into the screen pixel where that slot's item is drawn on the
        /// torso; an index outside wearlocations returns (0, 0).
        /// </summary>
        public PPoint torsoPos(int pos)
        {
            PPoint pp = new PPoint(0, 0);
            if (pos >= 0 && pos < wearlocations.Length)
            {
                pp.X = wearlocations[pos].X;
                pp.Y = wearlocations[pos].Y;
                // Slot coordinates are in sprite units relative to the screen centre horizontally
                // and to startypos vertically; for example with width 1080, origspritesize 96 and
                // slot X -1.5 the pixel X is 540 - 144 = 396.
                pp.X = (float)(screenwidth / 2 + origspritesize * pp.X);
                pp.Y = (float)(startypos() + origspritesize * pp.Y);
            }
            return pp;
        }

        public bool showFullInventory()
        {
            return fullinventoryshown;
        }

        /// <summary>
        /// Draws an inventory grid from the right screen edge toward the left, then, for a personal
        /// inventory in full view, the torso figure with equipped items on it.
        /// </summary>
        public void drawInventory(Ground inventoryarea)
        {
            Color inventorycolor = Color.White;
            // While a command menu is open the inventory is drawn gray so the highlighted cell
            // stands out.
            if (getCommandMenu() > 0)
            {
                inventorycolor = Color.Gray;
            }
            // The cell under the last command keeps full white colour below, even when the rest is
            // grayed.
            TouchCoordinates lastcommandpos = getLastCommandPos();
            int dx = inventoryarea.xposdelta;
            int dy = inventoryarea.yposdelta;

            if (dx + dy > 0)
            {
                dx++;
                dx--;
            }
            // In full view every column is drawn; in collapsed view only column 0 is drawn, at
            // half opacity and with no horizontal scroll.
            int left = inventoryarea.getWidth();
            float mult = 1;
            if (!showFullInventory())
            {
                left = 1;
                mult = 0.5f;
                dx = 0;
            }

            // A personal inventory draws its column 0 at half opacity even in full view.
            bool peinventory = (inventoryarea.Screentype == Ground.GROUNDTYPE_PEINVENTORY);

            for (int c = 0; c < left; c++)
            {
                for (int r = 0; r < inventoryarea.getHeight(); r++)
                {

                    // Rows above starty are scrolled out and skipped.
                    if (r >= inventoryarea.starty)
                    {
                        try
                        {
                            Color color = inventorycolor;
                            if (lastcommandpos != null && inventoryarea == lastcommandpos.g && lastcommandpos.x == c && lastcommandpos.y == r)
                            {
                                color = Color.White;
                            }

                            List<TPicture> items = inventoryarea.getDP(c, r);
                            // Columns grow leftward from the right edge; with width 1080,
                            // origspritesize 96 and dx 0, column 0 is at x 984 and column 1 at x
                            // 888.
                            int x = screenwidth - (c * origspritesize - dx) - origspritesize;
                            int y = r * origspritesize - dy;
                            int number = 0;
                            lock (items)
                            {
                                foreach (TPicture p in items)
                                {
                                    if (!p.mask)
                                    {
                                        float mult2 = 1;
                                        // mult2 fades only the unmasked pictures; masked ones
                                        // below always use the full cell colour.
                                        if (peinventory && c == 0)
                                        {
                                            mult2 = 0.5f;
                                        }
                                        else
                                        {
                                            mult2 = mult;
                                        }
                                        spriteBatch.Draw(background, new Rectangle(x, y, origspritesize, origspritesize), getPicture(p.picture), color * mult2);
                                    }
                                    else
                                    {
                                        // Masked pictures are counted so a stack of the same cell
                                        // can show its size.
                                        number++;
                                        spriteBatch.Draw(foreground, new Rectangle(x, y, origspritesize, origspritesize), getPicture(p.picture), color);
                                    } //Asetetaan paikoilleen

                                }
                            }
                            // A count is drawn only for two or more masked pictures, so a single
                            // item shows no number.
                            if (number > 1)
                            {
                                string text = "" + number;
                                // The number is right-aligned 2 pixels inside the cell using the
                                // measured text width.
                                float tx = x + spritesize - normaltext.MeasureString(text).X - 2;
                                DrawText(text, (int)tx, y, normaltext, color, Color.Black, 2);
                            }

                        }
                        catch (Java.Lang.Exception err)
                        {
                            Console.Write(err.StackTrace);
                                
                        }
                    }
                }

            }

            // The torso view is part of full view only, so collapsed view stops after the single
            // column.
            if (!showFullInventory())
            {
                return;
            }
            if (peinventory)
            {

                float starty = startypos();

                // The scale factor fits the torso between startypos and the inventory's vertical
                // offset less one sprite; width is scaled by the same factor so the figure keeps
                // its proportions.
                float coef = (-(inventoryarea.yposdelta - origspritesize) - starty) / torso.Height;
                // Subtracting half the scaled width centres the torso horizontally.
                int xreal = (int)(screenwidth / 2 - torso.Width / 2 * coef);
                spriteBatch.Draw(torso, new Rectangle(xreal, (int)starty, (int)(torso.Width * coef), (int)(torso.Height * coef)), inventorycolor);

                try
                {

                    // Each column of row 0 is one wear slot, placed at torsoPos of that column.
                    for (int c = 0; c < inventoryarea.getWidth(); c++)
                    {
                        try
                        {
                            List<TPicture> items = inventoryarea.getDP(c, 0);
                            // A column past the last wear location gets (0, 0), so its items would
                            // be drawn at the top-left corner.
                            PPoint pp = torsoPos(c);


                            if (items != null)
                            {

                                lock (items)
                                {
                                    Color color = inventorycolor;
                                    if (lastcommandpos != null && inventoryarea == lastcommandpos.g && lastcommandpos.x == c && lastcommandpos.y == 0)
                                    {
                                        color = Color.White;
                                    }

                                    foreach (TPicture p in items)
                                    {


                                        if (!p.mask)
                                        {
                                            spriteBatch.Draw(background, new Rectangle((int)pp.X, (int)pp.Y, origspritesize, origspritesize), getPicture(p.picture), color);
                                        }
                                        else
                                        {
                                            spriteBatch.Draw(foreground, new Rectangle((int)pp.X, (int)pp.Y, origspritesize, origspritesize), getPicture(p.picture), color);
                                        }



                                    } //Asetetaan paikoilleen

                                }
                            }

                        }
                        catch (Java.Lang.Exception err)
                        {
                            Console.Write(err.StackTrace);
                                
                        }


                    }

                }
                catch (Java.Lang.Exception err)
                {
                    Console.Write(err.StackTrace);
                }
            }

        }

        /// <summary>
        /// Rounds half away from zero: 2.5 gives 3, -2.5 gives -3, and -2.4 gives -2.
        /// </summary>
        private static int MyRound(double d)
        {
            if (d < 0)
                return (int)(d - 0.5);
            return (int)(d + 0.5);
        }


        /// <summary>
        /// Returns false only for picture numbers 484, 485 and 486; getPath uses it to mark cells
        /// holding those pictures as blocked.
        /// </summary>
        public bool notFire(int picture)
        {
            if (picture >= 484 && picture < 487)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a tap into a walk path from the player to the tapped tile and encodes it as a
        /// string of direction characters; an empty string means no path or a failure.
        /// </summary>
        public String getPath(GestureSample gesture)
        {

            try
            {
                // Touch positions are scaled by displaySizeCoef into the same pixel space used for
                // drawing.
                float x = gesture.Position.X * displaySizeCoef;
                float y = gesture.Position.Y * displaySizeCoef;

                worldXYObject(x, y, spritesize);

                TargetPos targetpos = new TargetPos();
                targetpos.area = mainarea;

                // The target tile is computed from the touch without adding the window offset, so
                // like the player's delta position it is relative to the visible window.
                int targetx = mainarea.FixX((int)(x / spritesize));
                int targety = mainarea.FixY((int)((y + mainyposdelta) / spritesize));

                int left = 0;
                int top = 0;
                // The screen position is read under its lock so left and top come from the same
                // scroll state.
                lock (lockscreenpos)
                {
                    left = leftscreenpos / spritesize;
                    top = topscreenpos / spritesize;
                }

                // walkable covers only the wx by wy tiles on screen, indexed from the window's
                // top-left tile; paths never leave the visible area.
                bool[,] walkable = new bool[wx, wy];
                try
                {
                    for (int c = 0; c < wx; c++)
                    {
                        for (int c2 = 0; c2 < wy; c2++)
                        {
                            List<TPicture> ptextures = mainarea.getDP(c + left, c2 + top);
                            bool isfree = true;
                            // The player's own cell is always marked free so the search can start
                            // from it.
                            if (!(c == App.Game1.player.deltaxpos && c2 == App.Game1.player.deltaypos))
                            {
                                if (ptextures != null)
                                {
                                    lock (ptextures)
                                    {
                                        foreach (TPicture pt in ptextures)
                                        {

                                            // A cell is free only if every picture in it has
                                            // FysicalAllow 0 in the table entry at picture + 1 and
                                            // is not one of the pictures rejected by notFire.
                                            if (pt.picture > -2 && pt.picture < TPictureData.items.Length)
                                            {
                                                isfree &= (TPictureData.items[pt.picture + 1].FysicalAllow == 0) && notFire(pt.picture + 1);
                                            }

                                        }
                                    }
                                }
                            }
                            walkable[c, c2] = isfree;
                        }
                    }

                }
                catch (Java.Lang.Exception err)
                {
                    err.PrintStackTrace();
                    
                }




                // Start and target are both given in window coordinates matching the walkable
                // grid.
                List<Point> path = new PathFinder(new SearchParameters(new Point(App.Game1.player.deltaxpos, App.Game1.player.deltaypos), new Point(targetx, targety), walkable)).FindPath();

                // Each step is encoded relative to the previous point, beginning at the player.
                Point pold = new Point(App.Game1.player.deltaxpos, App.Game1.player.deltaypos);
                String finalpath = "";
                // Worked example: from (3,3) through (4,3) to (4,4) the steps are right then down,
                // giving "'(" ; a step with any other offset adds nothing.
                foreach (Point p in path)
                {
                    int dx = p.X - pold.X;
                    int dy = p.Y - pold.Y;

                    if (dx == 1 && dy == -1)
                    {
                        finalpath += "!"; //ylhaalta oikealle
                    }
                    else if (dx == 1 && dy == 0)
                    {
                        finalpath += "'"; //oikealle
                    }
                    else if (dx == 1 && dy == 1)
                    {
                        finalpath += "\""; //alas oikealle
                    }
                    else if (dx == 0 && dy == 1)
                    {
                        finalpath += "("; //alas
                    }
                    else if (dx == -1 && dy == 1)
                    {
                        finalpath += "#"; //vasemmalta alas
                    }
                    else if (dx == -1 && dy == 0)
                    {
                        finalpath += "%"; //vasemmalle 
                    }
                    else if (dx == -1 && dy == -1)
                    {
                        finalpath += "$"; //vasmemmalta ylös
                    }
                    else if (dx == 0 && dy == -1)
                    {
                        finalpath += "&"; //ylös
                    }

                    pold = p;

                }

                return finalpath;
            }
            catch (Java.Lang.Exception err)
            {

                Console.Write(err);
                // Any failure during conversion or search returns an empty path.
                return "";
            }
        }

        /// <summary>
        /// Decides whether a touched cell counts as holding something that can be acted on,
        /// remembering masked cells so an immediate repeat tap on one is refused.
        /// </summary>
        public bool hasItem(TouchCoordinates c)
        {
            if (c == null || c.g == null)
                return false;

            // A second tap on the same remembered cell outside every inventory returns false, so
            // the command button is not offered twice for it.
            if (lasttapos != null && lasttapos.x == c.x && lasttapos.y == c.y && lasttapos.g == c.g && !inventoryareas.Contains(lasttapos.g))
            {
                return false;
            }

            // A cell that passes hasPT counts as holding an item without touching the remembered
            // position.
            if (c.g.hasPT(c.x, c.y))
            {
                return true;
            }
            // Otherwise the top item's mask decides; a masked top item is remembered, an unmasked
            // one clears the memory.
            bool tmask = c.g.getTopItem(c.x, c.y).mask;
            if (tmask == true)
            {
                lasttapos = c;
                return tmask; //menuen joihin ei saa command-nappia
            }
            else
            {
                lasttapos = null;
            }

            return tmask;
        }

        /// <summary>
        /// Storing a new command position also clears the command list and object name under the
        /// same lock, so no text from the previous target is shown with the new one.
        /// </summary>
        public void setLastCommandPos(TouchCoordinates pos)
        {
            lock (commandobjectlock)
            {
                flastcommandpos = pos;
                fcommands = "";
                fcommandobjectname = "";
            }
        }

        /// <summary>
        /// Computes the top pixel row below the ad banner where inventory and torso layouts start.
        /// </summary>
        public int startypos()
        {
            float mul = 1;
            // At 1080 pixels wide or more the ad height is scaled by width / 1080; with width 1440
            // an ad height of 100 becomes 133.
            if (screenwidth > 1079)
            {
                mul = mul * screenwidth / 1080;
            }
            float toppix = (int)(App._App.getAdHeight() * mul);

            // Narrow screens under 490 pixels give back 30 pixels of a banner taller than 30.
            if(toppix > 30 && screenwidth < 490)
            {
                toppix -= 30;
            }

            // The result is never below 50; width 480 with ad height 60 gives 30 after the
            // reduction and is raised to 50.
            if(toppix < 50.0)
            {
                toppix = 50;
            }
                

            return (int)toppix;
        }

        /// <summary>
        /// Finds which wear slot a screen point falls on, returning the first matching slot index
        /// or -1 when none matches.
        /// </summary>
        public int toInventoryX(float x, float y)
        {
            for (int c = 0; c < wearlocations.Length; c++)
            {
                PPoint pp = wearlocations[c];
                // Each hit box starts a quarter sprite above and left of the slot's drawn
                // position, so it is slightly more forgiving than the icon itself.
                double xtxt = screenwidth / 2 + origspritesize * (pp.X - 0.25);
                double ytxt = startypos() + origspritesize * (pp.Y - 0.25);

                // The box spans 1.25 sprites on each side, covering the icon plus the quarter
                // margin.
                double xxtxt = xtxt + origspritesize * 1.25;
                double yytxt = ytxt + origspritesize * 1.25;

                if (x >= xtxt && x <= xxtxt && y >= ytxt && y <= yytxt)
                {
                    return c;
                }
            }
            return -1;
        }



        /// <summary>
        /// Turns a tap into one step direction by comparing it with the screen centre, using the
        /// same characters getPath emits.
        /// </summary>
        public char getMovementKey(GestureSample gesture)
        {
            // Offsets are measured from the screen centre in display-scaled pixels.
            int x = (int)(gesture.Position.X * displaySizeCoef) - screenwidth / 2;
            int y = (int)(gesture.Position.Y * displaySizeCoef) - screenheight / 2;

            char direction = '%';

            // The larger offset picks the axis; a tie goes to the vertical branch, and a tap
            // exactly at the centre gives down.
            if (Java.Lang.Math.Abs(x) > Java.Lang.Math.Abs(y))
            {
                if (x < 0)
                {
                    direction = '%'; //left
                }
                else
                {
                    direction = '\''; //right
                }
            }
            else
            {
                if (y < 0)
                {
                    direction = '&'; //up
                }
                else
                {
                    direction = '('; //down
                }
            }

            // Diagonals are only considered when y is nonzero, so the ratio below never divides by
            // zero.
            if (y != 0)
            {
                float coef = (float)x / (float)y;
                // A diagonal replaces the straight direction only within 3 sprites of the centre
                // and when |x/y| is between 0.8 and 1.2; for example x 40, y 40 with spritesize 48
                // gives ratio 1 and down-right, while x 40, y -40 gives up-right.
                if (Java.Lang.Math.Sqrt(x * x + y * y) < 3 * spritesize)
                {
                    if (coef > 0.8 && coef < 1.2 && x > 0)
                    {
                        direction = '"';
                    }
                    else if (coef > 0.8 && coef < 1.2 && x < 0)
                    {
                        direction = '$';
                    }
                    else if (coef < -0.8 && coef > -1.2 && x > 0)
                    {
                        direction = '!';
                    }
                    else if (coef < -0.8 && coef > -1.2 && x < 0)
                    {
                        direction = '#';
                    }
                }
            }

            return direction;
        }



        /// <summary>
        /// Asks the server to create a player, moving the game into the waiting-for-creation state
        /// before the request goes out.
        /// </summary>
        protected void PlayerCreate(String personname, String character, String modify)
        {
            // The state is set before sending so a reply arriving quickly finds the game already
            // waiting.
            App.Game1.setGameState(GamePage.GAMESTATE_CREATEPLAYCER_ASKINTOBECREATED);
            // Fields are packed after the pc0 prefix in a fixed order: name, character and
            // modifier as strings, then deaths, total experience and play time as longs.
            App.Send("pc0" + GamePage.enstr(personname) + GamePage.enstr(character) + GamePage.enstr(modify) + GamePage.enlong(Player.deaths) + GamePage.enlong(Player.totalexperience) + GamePage.enlong(Player.getPlayTime()));

            //telemetry
            if (App.TelemetryClient_ != null)
            {
                // The event name carries the chosen character, giving one event name per character
                // type; it is skipped when no telemetry client exists.
                App.TelemetryClient_.TrackEvent("PLAYER_CREATE_"+character);
            }
        }



        /// <summary>
        /// Maps a screen pixel to an area and grid cell, trying the open inventory, then the torso
        /// wear slots, then the collapsed inventory column, and finally the main map.
        /// </summary>
        protected TouchCoordinates worldXY(float xpos, float ypos)
        {
            TouchCoordinates returnvalue = new TouchCoordinates();

            Ground targetarea = null;
            Ground inventoryarea = null;
            // Only the newest inventory area counts, and only while the full inventory is shown.
            if (inventoryareas.Count > 0 && showFullInventory())
            {
                inventoryarea = inventoryareas[inventoryareas.Count - 1];
            }

            // The hit box is the inventory's drawn rectangle, shifted by its scroll offsets and
            // starting below its first visible row.
            if (inventoryarea != null && xpos < screenwidth + inventoryarea.xposdelta && xpos > screenwidth - (inventoryarea.xposend - inventoryarea.xposdelta) && ypos > -inventoryarea.yposdelta + inventoryarea.starty * origspritesize && ypos < inventoryarea.yposend - inventoryarea.yposdelta)
            {
                lock (inventoryareas)
                {

                    returnvalue.g = inventoryarea;
                    // Columns are counted leftward from the right edge and corrected by the
                    // rounded gap between the screen edge and the inventory's end.
                    returnvalue.x = inventoryarea.FixX((int)((screenwidth - (xpos + inventoryarea.xposdelta)) / origspritesize) - MyRound((float)(screenwidth - inventoryarea.xposend) / origspritesize));
                    returnvalue.y = inventoryarea.FixY((int)((ypos + inventoryarea.yposdelta) / origspritesize));
                }
            }
            else
            {
                
                lock (inventoryareas)
                {
                    // For a personal inventory a point outside the grid may still hit a torso wear
                    // slot, which is returned as row 0 of that slot's column.
                    if (inventoryarea != null && inventoryarea.Screentype == Ground.GROUNDTYPE_PEINVENTORY)
                    {
                        returnvalue.g = inventoryarea;
                        returnvalue.x = toInventoryX(xpos, ypos);
                        returnvalue.y = 0;
                        if (returnvalue.x != -1)
                        {
                            return returnvalue;
                        }

                    }
                }
                // In collapsed view a strip 1.25 sprites wide at the right edge maps to column 0
                // of the newest inventory.
                if (!showFullInventory() && inventoryareas.Count > 0)
                {
                    inventoryarea = inventoryareas[inventoryareas.Count - 1];
                    float minx = inventoryarea.xposdelta;
                    minx = 0;
                    if (inventoryarea != null && xpos < screenwidth + minx && xpos > screenwidth -  (origspritesize*1.25 - minx) && ypos > -inventoryarea.yposdelta + inventoryarea.starty * origspritesize && ypos < inventoryarea.yposend - inventoryarea.yposdelta)
                    {
                        lock (inventoryareas)
                        {

                            returnvalue.g = inventoryarea;
                            returnvalue.x = 0;
                            returnvalue.y = inventoryarea.FixY((int)((ypos + inventoryarea.yposdelta) / origspritesize));
                        }

                        return returnvalue;

                    }
                }
                // Anything else falls on the main map, which uses spritesize instead of
                // origspritesize.
                returnvalue.g = mainarea;

                // Pixel to tile then window offset: xpos 100 with spritesize 48 and mainarealeft 5
                // gives tile 2 + 5 = 7 before FixX.
                returnvalue.x = mainarea.FixX((int)(xpos / spritesize) + mainarealeft);
                returnvalue.y = mainarea.FixY((int)((ypos + mainyposdelta) / spritesize) + mainareatop);


            }
            return returnvalue;
        }


        /// <summary>
        /// Like worldXY but forgiving: when the touched cell is empty it probes nearby points and
        /// returns the first cell found to hold something, or the exact cell if none does.
        /// </summary>
        protected TouchCoordinates worldXYTAP(float xpos, float ypos, float maxdelta)
        {
            try
            {
                // The search radius is always computed from spritesize and tapscale, replacing
                // whatever maxdelta was passed.
                maxdelta = spritesize * tapscale / 4.0f;
                // The exact cell is the fallback result when no neighbour matches.
                TouchCoordinates returnvalue = worldXY(xpos, ypos);
                TPicture pic = new TPicture();
                pic.picture = 0;
                if (pic.picture == 0 && !returnvalue.g.hasPT(returnvalue.x, returnvalue.y))
                {
                    TouchCoordinates re;
                    // The probe distance doubles each round: 5, 10, 20 and so on while below the
                    // radius; with spritesize 48 and tapscale 1 the radius is 12, so only 5 and 10
                    // are tried.
                    for (int v = 5; v < maxdelta && pic.picture == 0; v += v)
                    {
                        for (int c = -1; c < 2 && pic.picture == 0; c++)
                        {
                            for (int c2 = -1; c2 < 2; c2++)
                            {
                                // Each round tests the 3 by 3 pattern of offsets around the touch,
                                // including the centre again.
                                re = worldXY(xpos + c * v, ypos + c2 * v);
                                if (re.g.hasPT(re.x, re.y))
                                {
                                    return re;
                                }
                            }
                        }
                    }
                }
                return returnvalue;
            }
            catch (Java.Lang.Exception err)
            {
                Console.Write(err.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Records a back-button press under its lock; the flag stays set until getBackPressed
        /// consumes it.
        /// </summary>
        public void setBackPressed()
        {
            lock (backpressed_lock)
            {
                backpressed = true;
            }
        }

        /// <summary>
        /// Reports and clears the back-press flag in one locked step, so each press is seen by
        /// exactly one caller.
        /// </summary>
        public bool getBackPressed()
        {
            lock (backpressed_lock)
            {
                if (backpressed)
                {
                    backpressed = false;

                    return true;
                }
                return false;
            }
        }
    }

}
