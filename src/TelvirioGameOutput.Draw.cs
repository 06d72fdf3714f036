/*
 * Draws every frame of the game with MonoGame's SpriteBatch on Android, and computes the screen
 * layout that drawing depends on. Draw clears the screen and renders the map in a first batch. A
 * second batch adds per-tile floating text, images and health bars, then one UI screen chosen by
 * game state: start menu, player list, character choice, or the in-game HUD with dialogs.
 * initSPriteSize reads the back buffer size and sets tile size, fonts, icon scales and the menu,
 * OK/cancel and banner rectangles that Draw and its helpers read later. It uses loaded textures
 * such as icon_help, ok_sign, buybanner and wixomil, so content must be loaded before it runs.
 * Scroll offsets are shared static state, read under lockscreenpos.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;

using Android.OS;

using Java.Lang;
using System.Timers;
using System.Net.Sockets;
using Microsoft.Xna.Framework.Audio;
using System.Security.Cryptography.X509Certificates;
using Java.Security;

namespace JalsaTor
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public partial class TelvirioGameOutput : Game
    {
        /// <summary>
        /// One-character string codes for player commands, kept apart from the numbered Commands
        /// enum below.
        /// </summary>
        public static string COMMAND_GET = "G";
        public static string COMMAND_ATTACK = "A";
        public static string COMMAND_USE = "U";
        public static string COMMAND_MOVE = "M";
        public static string COMMAND_DROP = "D";
        public static string COMMAND_INVENTORY = "I";
        public static string COMMAND_EXAMINE = "E";
        public static string COMMAND_LOOK = "L";
        public static string COMMAND_SEARCH = "X";
        public static string COMMAND_TAKEOUT = "X";
        public static string COMMAND_QUESTS = "Q";
        public static string COMMAND_CLOSE = "C";
        public static string COMMAND_TALK = "T";
        public static string COMMAND_BUY = "B";
        public static string COMMAND_JOINED = "J";
        public static string COMMAND_SELL = "S";
        /// <summary>
        /// The escape control character.
        /// </summary>
        public static string COMMAND_ESC ="\x1B";

        /// <summary>
        /// Width divided by height, recomputed in initSPriteSize; Is3to2screen compares it to 0.65,
        /// e.g. 1080x1920 gives 0.5625 (false) and 1080x1620 gives 0.667 (true).
        /// </summary>
        public static float displayscale = 0.75f;
        /// <summary>
        /// On-screen pixel size of one map tile; Draw divides the scroll offsets by it, and
        /// initSPriteSize replaces it with a value picked from the screen width.
        /// </summary>
        public static int spritesize = 48;
        public static int origspritesize = spritesize;
        /// <summary>
        /// Reset to origspritesize at the end of initSPriteSize.
        /// </summary>
        public static int pinchstartspritesize = origspritesize;

        public static int SELECTED_ITEM_WALK = 2;
        public static int SELECTED_ITEM_ATTACK = 3;
        public static int SELECTED_ITEM_INVENTORY = 4;

        /// <summary>
        /// Used only as a monitor object: Draw locks it while reading leftscreenpos and
        /// topscreenpos, so the tile index and pixel remainder come from one consistent pair.
        /// </summary>
        public static Java.Lang.Object lockscreenpos = new Java.Lang.String();
        public static int imagesize = 48;
        public static int button_playx = 330;

        /// <summary>
        /// Set by initSPriteSize: talkwidth is screen width minus 90 (plus 25 on screens under 720
        /// wide), talkformheight is height minus 200, and shopformheight is echotexttoppos minus
        /// 100.
        /// </summary>
        public static int talkwidth = 0;
        public static int talkformheight = 0;
        public static int shopformheight = 0;

        /// <summary>
        /// Top edge of the player-list and character-choice boxes; the player list box ends the
        /// same distance above the screen bottom.
        /// </summary>
        public static int talkformtop = 120;
        public static float bottomiconscale = 1f;

        /// <summary>
        /// Scroll position of the map in pixels; Draw splits each into whole tiles and a pixel
        /// remainder.
        /// </summary>
        public static int topscreenpos = 0;
        public static int leftscreenpos = 0;

        /// <summary>
        /// When true, Draw adds a "Select Target" box and refreshes the cancel_getCoordinates
        /// rectangle.
        /// </summary>
        public static bool showgetcoordinates = false;

        public static int startconpos = -50;


        public class soundItem
        {
            public string Identifier;
            public int volume;
            public int pan;

            /// <summary>
            /// Copy constructor; a null source leaves the defaults of a null Identifier and zero
            /// volume and pan.
            /// </summary>
            public soundItem(soundItem s)
            {
                if (s != null)
                {
                    this.Identifier = s.Identifier;
                    this.volume = s.volume;
                    this.pan = s.pan;
                }
            }
        }

        public class PPoint
        {
            public double X, Y;

            public PPoint(double x, double y)
            {
                this.X = x;
                this.Y = y;
            }
        }

        /// <summary>
        /// Numbered 1 to 8, unlike the string command codes above.
        /// </summary>
        private enum Commands
        {
            EXAMINE = 1,
            SEARCH = 2, 
            SELL = 3, 
            BUY = 4, 
            TALK = 5,
            USE = 6,
            GETDROP = 7,
            JOINED = 8
        };

        public enum InfoState 
        {
            NONE = 0,
            HELP = 1,
            STATUS = 2,
        }

        /// <summary>
        /// End tile coordinates together with the Ground area they refer to.
        /// </summary>
        public struct TargetPos
        {
            public int end_xpos;
            public int end_ypos;
            public Ground area;
        }

        protected override void Draw(GameTime gameTime)
        {

            // Stamped before the reload check, so the time updates even on frames that only
            // restore content.
            lastdrawtime = DateTime.UtcNow.Ticks;

            try
            {
                // A reload frame only restores content and returns before any Begin, so no batch
                // is left open; the End and base.Draw at the bottom are skipped too.
                if (reloadcontent)
                {
                    reloadcontent = false;
                    restoreContent();
                    return;
                }

                // Both flags are cleared here without further drawing work.
                if (regeneratetiles)
                {
                    regeneratetiles = false;

                    if (removeprogressabar)
                    {
                        removeprogressabar = false;
                    }
                }

                this.GraphicsDevice.Clear(Color.Black);

                // The map batch samples with PointClamp (nearest neighbour), so scaled tiles keep
                // hard pixel edges.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

                // The map is drawn only once mainarea exists; while an inventory area is on the
                // stack, DrawMainArea runs holding mainarea.visuallock, not the inventory area's
                // lock.
                if (mainarea != null)
                {
                    Ground lastgroundarea = null;

                    if (inventoryareas.Count > 0)
                    {
                        lastgroundarea = inventoryareas[inventoryareas.Count - 1];
                    }

                    if (lastgroundarea != null)
                        lock (mainarea.visuallock)
                        {
                            DrawMainArea();
                        }
                    else
                        DrawMainArea();
                }

                // Example with spritesize 48: leftscreenpos 130 gives leftareapos 2 and shiftleft
                // 34; shifttop also adds mainyposdelta, which moves every overlay drawn below
                // vertically.
                int leftareapos = 0, toparepos = 0;
                int shiftleft = 0, shifttop = 0;
                lock (TelvirioGameOutput.lockscreenpos)
                {
                    leftareapos = leftscreenpos / spritesize;
                    toparepos = topscreenpos / spritesize;
                    shiftleft = leftscreenpos % spritesize;
                    shifttop = topscreenpos % spritesize + mainyposdelta;
                }

                // The +1 covers a partly visible tile at the edge, e.g. 1080 / 72 = 15 becomes 16
                // columns.
                int screenspriteswide = screenwidth / spritesize + 1;
                int screenspritesheigth = screenheight / spritesize + 1;

                // Overlays use a second batch with default states (alpha blend, linear sampling),
                // so text and images are smoothed, unlike the map tiles.
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);


                // Reset each frame and set true once any note is drawn, so it reflects only the
                // current frame.
                textshowing = false;

                // Iterates screenmargin extra tiles past each edge, so items anchored just off
                // screen whose drawing reaches onto it are still drawn.
                for (int y = 0 - screenmargin; y < screenspritesheigth + screenmargin; y++)
                {
                    for (int x = 0 - screenmargin; x < screenspriteswide + screenmargin; x++)
                    {
                        // A Java.Lang.Exception on one tile is logged and the loop moves on to the
                        // next tile.
                        try
                        {
                            // A picture value of 0 means nothing to draw; the image is scaled by
                            // tapscale and centred on the tile's top-left corner, tinted grey
                            // brightened by colorphase.
                            Ground.TPlayerTapData p = mainarea.getPT(x + leftareapos, y + toparepos);
                            if (p != null && p.picture != 0)
                            {
                                Color c = new Color(192 + colorphase, 192 + colorphase, 192 + colorphase);
                                spriteBatch.Draw(foreground, new Microsoft.Xna.Framework.Rectangle(x * spritesize - shiftleft - (int)(spritesize * tapscale / 2), y * spritesize - shifttop - (int)(spritesize * tapscale / 2), (int)(spritesize * tapscale), (int)(spritesize * tapscale)), getPicture(p.picture), c);
                            }


                            // The note list is locked while it is enumerated; code that changes it
                            // must lock the same list for this to hold.
                            List<TNoteImage> v = mainarea.getHP(x + leftareapos, y + toparepos);

                            if (v != null)
                                lock (v)
                                {
                                    foreach (TNoteImage cx in v)
                                    {
                                        // Fading notes get an alpha from squared distance to
                                        // screen centre in tiles divided by 25, clamped to 0.2..1:
                                        // at centre 0 becomes 0.2, while 3 across and 4 down gives
                                        // (9+16)/25 = 1, full strength.
                                        float distancexy = 1;
                                        if (cx.fade)
                                        {
                                            distancexy = ((x - screenspriteswide / 2f) * (x - screenspriteswide / 2f) + (y - screenspritesheigth / 2f) * (y - screenspritesheigth / 2f)) / 25f;

                                            if (distancexy > 1)
                                                distancexy = 1;
                                            else if (distancexy < 0.2)
                                                distancexy = 0.2f;
                                        }

                                        // The tile's visual value over 50, capped at 1, also
                                        // scales alpha; e.g. 25 halves it and 50 or more leaves it
                                        // unchanged.
                                        float leftseennessvalue = (float)mainarea.getVisualXY(x + leftareapos, y + toparepos) / 50;
                                        if (leftseennessvalue > 1)
                                            leftseennessvalue = 1;

                                        distancexy *= leftseennessvalue;

                                        // Position and origin both add half the image size, so
                                        // rotation and scale pivot on the image centre while its
                                        // top-left stays at the tile corner plus
                                        // picturex/picturey.
                                        if (cx.texttype == TNoteImage.Texttype.HOVERTEXT && cx.image != null)
                                        {
                                            // draw image
                                            Vector2 vec = new Vector2((int)(x * spritesize - shiftleft + cx.picturex + cx.width / 2), (int)(y * spritesize - shifttop + cx.picturey + cx.height / 2));
                                            Vector2 origin = new Vector2(cx.width / 2, cx.height / 2);
                                            spriteBatch.Draw(cx.image, vec, null, Color.White * distancexy, cx.rotation, origin, cx.scale, SpriteEffects.None, 0);

                                        }

                                        // Outline offset in pixels: 2 below 767 wide, 4 below
                                        // 1019, otherwise 6.
                                        int shownfontsize = 6;
                                        if (screenwidth < 767)
                                        {
                                            shownfontsize = 2;
                                        }
                                        else if (screenwidth < 1019)
                                        {
                                            shownfontsize = 4;
                                        }

                                        // Notes whose health is not NOMOVEMENT fade with travel:
                                        // coef = 1 - (|dx|+|dy|)/180, then values above 0.5 become
                                        // 1 and the rest are doubled. A total of 90 gives 1, 135
                                        // gives 0.5, and 180 or more gives 0.
                                        float fadeoutcoef = 1;
                                        if (cx.health != Ground.NOMOVEMENT)
                                        {
                                            fadeoutcoef -= (System.Math.Abs(cx.dx) + System.Math.Abs(cx.dy)) / 180f;
                                        }

                                        if (fadeoutcoef > 0.5)
                                        {
                                            fadeoutcoef = 1;
                                        }
                                        else
                                        {
                                            fadeoutcoef /= 0.5f;
                                        }
                                        if (fadeoutcoef < 0)
                                            fadeoutcoef = 0;

                                        // Plain text is pushed 0.2 of a tile right and down; hover
                                        // text gets no horizontal push and is raised 0.2 of a tile
                                        // instead.
                                        float extra = spritesize * 0.2f;
                                        float extray = extra;
                                        if (cx.texttype == TNoteImage.Texttype.HOVERTEXT)
                                        {
                                            extra = 0;
                                            extray = -spritesize * 0.2f;
                                        }

                                        // Four black copies offset left, right, down and up, then
                                        // the coloured copy on top, produce an outline; all five
                                        // share the same alpha.
                                        spriteBatch.DrawString(cx.font, cx.value, new Vector2(x * spritesize - shiftleft + cx.dx + extra - shownfontsize, y * spritesize - shifttop + cx.dy + extray), Color.Black * fadeoutcoef * distancexy);
                                        spriteBatch.DrawString(cx.font, cx.value, new Vector2(x * spritesize - shiftleft + cx.dx + extra + shownfontsize, y * spritesize - shifttop + cx.dy + extray), Color.Black * fadeoutcoef * distancexy);
                                        spriteBatch.DrawString(cx.font, cx.value, new Vector2(x * spritesize - shiftleft + cx.dx + extra, y * spritesize - shifttop + cx.dy + extray + shownfontsize), Color.Black * fadeoutcoef * distancexy);
                                        spriteBatch.DrawString(cx.font, cx.value, new Vector2(x * spritesize - shiftleft + cx.dx + extra, y * spritesize - shifttop + cx.dy + extray - shownfontsize), Color.Black * fadeoutcoef * distancexy);
                                        spriteBatch.DrawString(cx.font, cx.value, new Vector2(x * spritesize - shiftleft + cx.dx + extra, y * spritesize - shifttop + cx.dy + extray), cx.color * fadeoutcoef * distancexy);

                                        // Health is read as a percentage, with -1 and NOMOVEMENT
                                        // meaning no bar. Colour thresholds: below 15 dark red,
                                        // below 40 red, below 70 light sea green, below 90 green,
                                        // otherwise light green; 50 gives LightSeaGreen.
                                        if ((cx.health != -1) && (cx.health != Ground.NOMOVEMENT))
                                        {
                                            Color healthcol = Color.LightGreen;

                                            if (cx.health < 15)
                                            {
                                                healthcol = Color.DarkRed;
                                            }
                                            else if (cx.health < 40)
                                            {
                                                healthcol = Color.Red;
                                            }
                                            else if (cx.health < 70)
                                            {
                                                healthcol = Color.LightSeaGreen;
                                            }
                                            else if (cx.health < 90)
                                            {
                                                healthcol = Color.Green;
                                            }

                                            // Backing strip 1.4 tiles wide sits above the tile;
                                            // the black track is 1.3 tiles and the fill is
                                            // 1.3*spritesize*health/100. With spritesize 72 and
                                            // health 50 the fill is 46 of 93 pixels.
                                            spriteBatch.Draw(whitepixel_, new Microsoft.Xna.Framework.Rectangle((int)(x * spritesize - shiftleft - extra), (int)(y * spritesize - shifttop - spritesize / 4.5), (int)(spritesize * 1.4), (int)(spritesize / 4.5)), Color.DarkGray);
                                            int healthwidth = (int)(spritesize * 1.3 * cx.health / 100);

                                            spriteBatch.Draw(whitepixel_, new Microsoft.Xna.Framework.Rectangle((int)(x * spritesize - shiftleft - spritesize * 0.15), y * spritesize - shifttop - spritesize / 5, (int)(spritesize * 1.3), spritesize / 5), Color.Black);
                                            spriteBatch.Draw(whitepixel_, new Microsoft.Xna.Framework.Rectangle((int)(x * spritesize - shiftleft - spritesize * 0.15), y * spritesize - shifttop - spritesize / 5, healthwidth, spritesize / 5), healthcol);

                                        }



                                        textshowing = true;
                                    }
                                }
                        }
                        catch (Java.Lang.Exception er)
                        {
                            // Only the stack trace is written; drawing continues with the next
                            // tile.
                            System.Console.Write(er.StackTrace);
                        }


                    }
                }
                // Status is drawn after the map overlays so it sits above them, and before the
                // state-specific screens.
                drawStatus();

                // Start menu: two framed boxes with centred PLAY and ABOUT labels, then the logo
                // below them.
                if (App.Game1.getGameState() == GamePage.GAMESTATE_APPSTARTED)
                {
                    int textpos = 0;
                    SpriteFont usedfont = normaltext;

                    float logoscale = displaySizeCoef;
                    string playtext = "PLAY";
                    string settingstext = "ABOUT";
                    int logoposdelta = 50;
                    // Replaces the initial displaySizeCoef so the logo is always 70% of the screen
                    // width.
                    logoscale = 0.7f * screenwidth / logo.Width;

                    // Height above 1450 puts the logo 250 below the boxes with text offset 10,
                    // plus 20*width/1080 above 1920 tall; for 1080x2340 that is 250 and 30.
                    // Heights above 800 use 100 and -15.
                    if (screenheight > 1450)
                    {
                        logoposdelta = 250;
                        textpos = 10;

                        if (screenheight > 1920)
                        {
                            textpos += (int)(20f * screenwidth / 1080f);
                        }
                    }
                    else if (screenheight > 800)
                    {
                        logoposdelta = 100;
                        textpos = -15;

                    }

                    // Screens under 490 wide override the offsets and switch the labels to the
                    // large font, whatever the height.
                    if (screenwidth < 490)
                    {
                        textpos = -34;
                        usedfont = largetext;
                        logoposdelta = 100;
                    }


                    // The box rectangles come from initSPriteSize; talk_sign fills them and
                    // drawMenuBox frames them.
                    spriteBatch.Draw(talk_sign, new Microsoft.Xna.Framework.Rectangle(appstartedboxleft, appstartedboxplaytop, appstertedboxright - appstartedboxleft, appstartedboxplaybottom - appstartedboxplaytop), Color.White);
                    spriteBatch.Draw(talk_sign, new Microsoft.Xna.Framework.Rectangle(appstartedboxleft, appstartedboxsettingstop, appstertedboxright - appstartedboxleft, appstartedboxsettingsbottom - appstartedboxsettingstop), Color.White);

                    drawMenuBox(appstartedboxleft, appstartedboxplaytop, appstertedboxright, appstartedboxplaybottom, false);
                    drawMenuBox(appstartedboxleft, appstartedboxsettingstop, appstertedboxright, appstartedboxsettingsbottom, false);

                    // Centres a label as half the screen width minus half its measured width; the
                    // baseline is 70 plus textpos below the box top.
                    int ptw = (int)(screenwidth / 2 - usedfont.MeasureString(playtext).X / 2);
                    DrawText(playtext, ptw, appstartedboxplaytop + 70 + textpos, usedfont, Color.Black, Color.DarkGray, 3);

                    int stw = (int)(screenwidth / 2 - usedfont.MeasureString(settingstext).X / 2);
                    DrawText(settingstext, stw, appstartedboxsettingstop + 70 + textpos, usedfont, Color.Black, Color.DarkGray, 3);

                    int logowb = (int)(screenwidth / 2 - logo.Width * logoscale / 2);

                    // The logo is centred horizontally, logoposdelta pixels below the ABOUT box.
                    spriteBatch.Draw(logo, new Microsoft.Xna.Framework.Rectangle(logowb, appstartedboxsettingsbottom + logoposdelta, (int)(logo.Width * logoscale), (int)(logo.Height * logoscale)), Color.White);

              
                    if (App.Game1.manualseikkaserver)
                    {
                        DrawText("Connecting to manual server:'" + GamePage.host + "(" + GamePage.port + ")", 10, 150, normaltext, Color.Black, Color.DarkGray, 3);
                    }

                    if (App._App.showBuyButtons())
                    {
                        // The banner is drawn under App.productlock, into buybannerrect set by
                        // initSPriteSize.
                        lock (App.productlock)
                        {
                            spriteBatch.Draw(buybanner, buybannerrect, Color.White);
                        }
                    }

                }
                else if (App.Game1.getGameState() == GamePage.GAMESTATE_LISTINGPLAYERSOK_SELECTPLAYER)
                {

                    // The player list is locked while enumerated; each name is drawn at 180 plus
                    // its index times selectplayertextheight.
                    lock (App.Game1.players)
                    {
                        int ii = 0;

                        // An outer box spans the list area, and a second 80-pixel box frames the
                        // heading.
                        drawMenuBox(100, talkformtop, screenwidth - 100, screenheight - talkformtop, true);
                        spriteBatch.DrawString(largetext, "Select your player", new Vector2(110, talkformtop + 10), Color.Black);
                        drawMenuBox(100, talkformtop, screenwidth - 100, talkformtop + 80, false);

                        foreach (string g in App.Game1.players)
                        {
                            spriteBatch.DrawString(largetext, g, new Vector2(110, 180 + ii * selectplayertextheight), Color.Black);
                            ii++;
                        }
                    }
                }
                else if (App.Game1.getGameState() == GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER)
                {
                    // Defaults suit mid widths; the narrow (<600) and wide (>1079) branches also
                    // overwrite the fields selectercharactertextheight and characterselectpos,
                    // which keep their previous values for widths 600 to 1079.
                    int sideoffset = 40;
                    int bottomoffset = screenheight - talkformtop;
                    int yoffset = talkformtop;
                    int downspacecoef = 113;

                    if (screenwidth < 600)
                    {
                        sideoffset = 15;
                        selectercharactertextheight = 170;
                        bottomoffset = screenheight - 40;
                        yoffset = talkformtop - 60;

                        // On narrow screens the box top never goes above 60 pixels.
                        if (yoffset < 60)
                        {
                            yoffset = 60;
                        }

                        characterselectpos = yoffset + 70;
                        downspacecoef = 78;

                    }
                    else if (screenwidth > 1079)
                    {
                        yoffset += 100;
                        characterselectpos = 380;
                        selectercharactertextheight = (int)(4.5 * spritesize);
                        downspacecoef = (int)(165f * screenwidth / 1080);

                        // On 3:2 screens each row grows by the small mage icon width times
                        // leftmenuscale.
                        if (Is3to2screen())
                        {
                            selectercharactertextheight += (int)(character_mage_small.Width * leftmenuscale);
                        }

                    }

                    // The sign's height includes shifttop, so it moves with the map's vertical
                    // pixel remainder and mainyposdelta.
                    drawSign(sideoffset, yoffset, screenwidth - 2 * sideoffset, bottomoffset + shifttop);


                    string characterstext = "Choose your character";
                    int backcoef = (int)(screenwidth / 2 - largetext.MeasureString(characterstext).X / 2);

                    spriteBatch.DrawString(
                           largetext,
                           characterstext,
                           new Vector2(backcoef, yoffset + 10), Microsoft.Xna.Framework.Color.Black);

                    int i = 0;

                    // x1 is the icon and name column, x2 the trait column; imageresize enlarges
                    // the large portrait on wide screens.
                    int x1 = 110;
                    int x2 = 60;



                    float imageresize = 1f;

                    if (screenwidth < 490)
                    {
                        x1 = 100;
                        x2 = 40;
                    }
                    else if (screenwidth > 1079)
                    {
                        x2 = 90;
                        imageresize = 1.2f;
                    }


                    // The character list is locked while enumerated; names match
                    // case-insensitively. Peasant has no small icon, and unmatched names get only
                    // the text row.
                    lock (Player.characters)
                    {
                        foreach (CharacterData g in Player.characters)
                        {
                            Texture2D chtr = null;
                            Texture2D chtrs = null;

                            if (g.getCharacterName().ToLower().Equals("mage"))
                            {
                                chtr = character_mage;
                                chtrs = character_mage_small;
                            }
                            else if (g.getCharacterName().ToLower().Equals("peasant"))
                            {
                                chtr = character_peasant;
                            }
                            else if (g.getCharacterName().ToLower().Equals("knight"))
                            {
                                chtr = character_knight;
                                chtrs = character_knight_small;
                            }
                            else if (g.getCharacterName().ToLower().Equals("barbarian"))
                            {
                                chtr = character_barbarian;
                                chtrs = character_barbarian_small;
                            }
                            else if (g.getCharacterName().ToLower().Equals("tutorial"))
                            {
                                chtr = character_tutorial;
                                chtrs = character_tutorial_small;
                            }

                            int ii = 0;
                            if (chtr != null)
                            {
                                // The large portrait is drawn half transparent at the right edge,
                                // sized from character_mage's dimensions for every character, at
                                // half that size times imageresize and bottomiconscale.
                                spriteBatch.Draw(
                                   chtr,
                                   new Microsoft.Xna.Framework.Rectangle(screenwidth - 50 - (int)(character_mage.Width * imageresize * bottomiconscale / 2), characterselectpos - 20 + i * selectercharactertextheight + ii,
                                    (int)(character_mage.Width * imageresize * bottomiconscale / 2), (int)(character_mage.Height * imageresize * bottomiconscale / 2)), Microsoft.Xna.Framework.Color.White * 0.5f);

                            }
                            // The name starts 20 pixels after the small icon, or 20 pixels from x1
                            // when there is none.
                            int shiftx = 20;
                            if (chtrs != null)
                            {
                                Vector2 textsize = largetext.MeasureString(g.getCharacterName());

                                shiftx += (int)(chtrs.Width * bottomiconscale);

                                spriteBatch.Draw(
                                chtrs,
                                new Microsoft.Xna.Framework.Rectangle(x1, characterselectpos + i * selectercharactertextheight + ii,
                                (int)(chtrs.Width * bottomiconscale), (int)(chtrs.Height * bottomiconscale)), Microsoft.Xna.Framework.Color.White);

                            }

                            DrawText(
                                g.getCharacterName(),
                                x1 + shiftx,
                                characterselectpos + i * selectercharactertextheight + ii, largetext, Microsoft.Xna.Framework.Color.Black, Microsoft.Xna.Framework.Color.DarkGray, 4);

                            // n counts only non-empty traits, so empty entries leave no gap; at
                            // most the first three are drawn.
                            int n = 0;

                            foreach (string s in g.characts)
                            {
                                if ((s != null) && (s.Length > 0))
                                {
                                    if (n < 3)
                                    {
                                        spriteBatch.DrawString(
                                                        normaltext,
                                                        s,
                                                        new Vector2(x2, characterselectpos + downspacecoef
                                                            + i * selectercharactertextheight + n * normaltext.LineSpacing),
                                                        Microsoft.Xna.Framework.Color.Black);

                                    }
                                    n++;
                                }
                            }

                            i++;


                        }
                    }

                }

                else
                {
                    // Any other state shows the in-game HUD; the top of inventoryareas is the area
                    // whose contents are drawn.
                    Ground lastgroundarea = null;

                    if (inventoryareas.Count > 0)
                    {
                        lastgroundarea = inventoryareas[inventoryareas.Count - 1];
                    }


                    drawCompass();

                    // The inventory is drawn while holding that area's own lock.
                    if (lastgroundarea != null)
                        lock (lastgroundarea)
                        {
                            drawInventory(lastgroundarea);
                        }


                    // Command icons appear only while logged in and playing.
                    if (App.Game1.getGameState() == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING)
                    {
                        drawCommandIcons();

                    }

                    // Example of the cancel square: the box spans infoypos+10 to infoypos+120, so
                    // canceldim is 110-15 = 95. The rectangle is kept in a field so it remains
                    // available after Draw returns.
                    if (showgetcoordinates)
                    {
                        int infoypos = screenheight - iconspacery;
                        int textpos = 40;
                        int infoxpos = 45;

                        int textxcoef = 0;
                        int infoboxcoef = 0;

                        if (screenwidth > 1079)
                        {
                            textpos = 25;
                        }

                        int listsidecoef = 130;
                        // Narrow screens pull the box to the left edge and shift the text and
                        // cancel square left.
                        if (screenwidth < 600)
                        {
                            listsidecoef = 10;
                            infoxpos = 5;
                            textxcoef = 70;
                            infoboxcoef = 40;
                        }

                        drawMenuBox(infoxpos, infoypos + 10, infoxpos + talkwidth - listsidecoef - infoboxcoef / 2, infoypos + 120, true);
                        spriteBatch.DrawString(largetext, "Select Target", new Vector2(95 - textxcoef, infoypos + textpos), Color.Black);

                        int canceldim = infoypos + 120 - (infoypos + 10) - 15;
                        cancel_getCoordinates = new Microsoft.Xna.Framework.Rectangle(talkwidth - listsidecoef - 25 - infoxpos - textxcoef - infoboxcoef, infoypos + 15, canceldim, canceldim);
                        spriteBatch.Draw(cancel_sign, cancel_getCoordinates, Color.White);

                    }

                    // Later calls draw on top, so talk, shop and info panels cover the drag layer.
                    drawDrag();
                    drawTalk();
                    drawShop();
                    showInfo();

                    // The death dialog is drawn under Player.tutorialfinished_lock, and the
                    // picture only once tutorialdone is set.
                    if (App.Game1.getGameState() == GamePage.GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED)
                    {
                        lock (Player.tutorialfinished_lock)
                        {
                            drawDiedOk();
                            if (App.Game1.tutorialdone)
                            {
                                Texture2D tst = died;

                                // The picture keeps its aspect ratio at screen width minus 60,
                                // e.g. a 1000x500 image on 1080 wide gives 1020x510, and starts at
                                // 45% of the height.
                                int dwidth = (screenwidth - 60);
                                int dheight = tst.Height * dwidth / tst.Width;
                                int dtop = (int)(screenheight * 0.45);
                                int dleft = 30;
                                int dright = screenwidth - 60;

                                // On 3:2 screens the top and height are both reduced by 10%.
                                if (Is3to2screen())
                                {
                                    dtop = (int)(dtop * 0.9f);
                                    dheight = (int)(dheight * 0.9f);
                                }

                                Microsoft.Xna.Framework.Rectangle rc = new Microsoft.Xna.Framework.Rectangle(dleft, dtop, dright, dheight);

                                // A finished tutorial selects died_tutorial, otherwise died.
                                if (Player.tutorialfinished)
                                {
                                    spriteBatch.Draw(died_tutorial, rc, Color.White);
                                }
                                else
                                {
                                    spriteBatch.Draw(died, rc, Color.White);
                                }
                                drawMenuBox(dleft, dtop, screenwidth - 30, dtop + dheight, false);
                            }
                        }

                    }

                    // Shown only when a reply is pending, the game is playing and slowconnection
                    // is set; r.Next(0, 2) adds 0 or 1 pixel to each side every frame, making the
                    // icon jitter. It sits below the ad height scaled by displaySizeCoef.
                    if (App.Game1.WaitingForReply() && (App.Game1.getGameState() == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING) && (slowconnection))
                    {
                        spriteBatch.Draw(connection_problem, new Microsoft.Xna.Framework.Rectangle(screenwidth - connection_problem.Width, 80 + (int)(App._App.getAdHeight() * displaySizeCoef), connection_problem.Width + r.Next(0, 2), connection_problem.Height + r.Next(0, 2)), Color.White);
                    }
                }

                // These draw last, so they sit above every screen; drawDrag runs again here, on
                // top of the exit dialog.
                drawWixoMil();

                if (exitshown)
                {
                    drawExit();
                }
                drawDrag();



            }
            catch (Java.Lang.Exception er)
            {
                System.Console.Write(er.StackTrace);
            }
            // Placed after the catch so the batch begun above is still ended when a Java exception
            // was caught.
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// True for width/height above 0.65, e.g. 1080x1620 (0.667) but not 1080x1920 (0.5625).
        /// </summary>
        public bool Is3to2screen()
        {
            return (displayscale > 0.65);
        }

        /// <summary>
        /// Derives all size-dependent layout from the back buffer; the textures it measures
        /// (icon_help, ok_sign, buybanner, wixomil) must be loaded first.
        /// </summary>
        public void initSPriteSize()
        {

            // Help icon: 1.5 scale above 766 wide, centred by default. Above 767 wide it sits
            // right of the "plain1" picture, e.g. width 1080 and a 200-pixel picture give x =
            // 540-100+200+20 = 660.
            double helpiconscale = 1;

            if (screenwidth > 766)
            {
                helpiconscale = 1.5;
            }


            int helprw = (int)(icon_help.Width * displaySizeCoef * helpiconscale);
            int helprh = (int)(icon_help.Width * displaySizeCoef * helpiconscale);
            int helpry = 60;

            int helprx = (screenwidth - helprw) / 2;

            if (screenwidth < 490)
            {
                helpry += 30;
            }

            if (screenwidth > 767)
            {
                helpry = talkformtop + 40;

                if (timepictures.ContainsKey("plain1"))
                {
                    Texture2D tm = timepictures["plain1"];

                    helprx = screenwidth / 2 - tm.Width / 2 + tm.Width + 20;
                }
            }

            if (screenwidth > 1023)
            {
                helpry += 30;
            }

            

            helprectangle = new Microsoft.Xna.Framework.Rectangle(helprx, helpry, helprw, helprh);

            // From here on the width comes from the back buffer, and everything below derives from
            // it.
            screenwidth = this.GraphicsDevice.PresentationParameters.BackBufferWidth;
            talkwidth = screenwidth - 90;
            // Tile size tiers: above 1079 wide, 72 at 1080, 96 at 1440, else 72*w/1080 (1200 gives
            // 80), with origspritesize x1.66. 768-1079 uses 60 (x1.44); 720-767 uses 81, or 64 at
            // exactly 720 (x1.2).
            if (screenwidth > 719)
            {

                if (screenwidth > 1079)
                {

                    if (screenwidth == 1080)
                    {
                        spritesize = 72;
                    }
                    else if (screenwidth == 1440)
                    {
                        spritesize = 96;
                    }
                    else
                    {
                        spritesize = (int)(72f * screenwidth / 1080f);
                    }

                    origspritesize = (int)(spritesize * 1.66);

                }
                else if (screenwidth > 767)
                {
                    spritesize = 60;
                    origspritesize = (int)(spritesize * 1.44);
                }
                else
                {
                    spritesize = 81;
                    if (screenwidth == 720)
                    {
                        spritesize = 64;
                    }
                    origspritesize = (int)(spritesize * 1.2);
                }

                // Start boxes are 20% of the width, centred, with tops scaled from a 1080-wide
                // reference; at 720 wide PLAY spans 220 to 353 and ABOUT 466 to 600.
                appstartedboxleft = (int)(screenwidth / 2 - (0.1) * screenwidth);
                appstertedboxright = (int)(screenwidth / 2 + (0.1) * screenwidth);
                appstartedboxplaytop = (int)(330f * screenwidth / 1080);
                appstartedboxplaybottom = (int)(530f * screenwidth / 1080);
                appstartedboxsettingstop = (int)(700f * screenwidth / 1080);
                appstartedboxsettingsbottom = (int)(900f * screenwidth / 1080);
            }
            else
            {
                // Below 720 wide the start menu uses fixed pixel positions instead of width-scaled
                // ones.
                spritesize = 40;
                button_playx = 215;
                appstartedboxplaytop = 160;
                appstartedboxleft = screenwidth / 2 - 65;
                appstertedboxright = screenwidth / 2 + 65;

                appstartedboxplaybottom = 270;
                appstartedboxsettingstop = 370;
                appstartedboxsettingsbottom = 480;

                talkwidth += 25;
                origspritesize = (int)(spritesize * 1.3);

            }

            screenheight = this.GraphicsDevice.PresentationParameters.BackBufferHeight;

            // Must be set before the Is3to2screen check further down, which reads it.
            displayscale = 1.0f * screenwidth / screenheight;

            pinchstartspritesize = origspritesize;

            // Font and icon-scale tiers: above 1400, above 1079, above 719, and the rest; the two
            // largest tiers scale icons by 1.5*width/1080, e.g. 1440 wide gives 2.0.
            if (screenwidth > 1400)
            {
                largetext = font67;
                normaltext = font48;
                smalltext = medium32;
                echotexttoppos = screenheight - 43 - normaltext.LineSpacing * 4;

                bottomiconscale = 1f * screenwidth / 1080;
                bottomiconscale *= 1.5f;

                leftmenuscale = 1f * bottomiconscale;

            }
            else if (screenwidth > 1079)
            {

                largetext = font48;
                normaltext = medium32;
                smalltext = small18;
                echotexttoppos = screenheight - 43 - normaltext.LineSpacing * 4;

                bottomiconscale = 1f * screenwidth / 1080;
                bottomiconscale *= 1.5f;

                leftmenuscale = 1f * bottomiconscale;


            }
            else if (screenwidth > 719)
            {
                largetext = font36;
                normaltext = medium24;
                smalltext = small18;
                echotexttoppos = screenheight - normaltext.LineSpacing * 4;
                bottomiconscale = 1f;

                leftmenuscale = 1.2f * bottomiconscale;


            }
            else
            {
                smalltext = small8;
                normaltext = small16;

                largetext = medium22;

                echotexttoppos = screenheight - 5 - normaltext.LineSpacing * 4;
                bottomiconscale = 0.75f;
                leftmenuscale = 1.1f * bottomiconscale;

            }

            // The wixomil icon scale follows the bottom icon scale.
            wicomilscale = 0.62f * bottomiconscale;

            // On 3:2 screens the wear location table is swapped and both icon scales are
            // multiplied by 0.56/displayscale. For 0.667 that is about 0.84; the tile size is cut
            // by 20% and rounded.
            if (Is3to2screen())
            {
                wearlocations = wearlocations3to2;
                leftmenuscale /= (displayscale / 0.56f);
                bottomiconscale /= (displayscale / 0.56f);
                spritesize = Java.Lang.Math.Round(spritesize * 0.8f);
            }

            // The guide is as wide as the screen minus the scaled wixomil icon and a 30-pixel
            // scaled margin.
            GamePage.gameGuide.width = screenwidth - (int)(wixomil.Width * wicomilscale) - (int)(30f * bottomiconscale);

            talkformheight = screenheight - 200;

            shopformheight = echotexttoppos - 100;

            // The bottom icon row sits iconspacery*bottomiconscale*1.05 above the screen bottom,
            // with one fifth of the width between icons.
            iconsypos = screenheight - (int)(iconspacery * bottomiconscale * 1.05f);

            iconspacerx = screenwidth / 5;

            // Dialog buttons scale from a 768-pixel reference, e.g. 1080 wide gives 1.406 times
            // the ok_sign size.
            float widthcoef = (1f * screenwidth) / 768;

            // Exit buttons bottom out at height/3 + 0.3*height and the died OK at 0.55*height +
            // 0.3*height, each minus step and the button height. OK is oktopdelta from the right
            // and cancel oktopdelta from the left.
            int eowposy1 = (int)(screenheight * 0.3f);
            int eowposythird = screenheight / 3;
            int eowposy2 = (int)(screenheight * 0.55f);

            int exitokwidth = (int)(ok_sign.Width * widthcoef);
            int exitokheight = (int)(ok_sign.Height * widthcoef);

            int oktopdelta = 80;
            if (screenwidth > 719)
            {
                oktopdelta = 150;
            }

            // step grows with the square of displaySizeCoef, e.g. a coefficient of 2 gives 100
            // pixels.
            int step = (int)(25 * displaySizeCoef * displaySizeCoef);

            exit_ok = new Microsoft.Xna.Framework.Rectangle(screenwidth - oktopdelta - exitokwidth, eowposythird + eowposy1 - step - exitokheight, exitokwidth, exitokheight);
            died_ok = new Microsoft.Xna.Framework.Rectangle(screenwidth - oktopdelta - exitokwidth, eowposy2 + eowposy1 - step - exitokheight, exitokwidth, exitokheight);
            exit_cancel = new Microsoft.Xna.Framework.Rectangle(oktopdelta, eowposythird + eowposy1 - step - exitokheight, exitokwidth, exitokheight);

            GamePage.gameGuide.guidefont = normaltext;


            // The banner fills the screen width, keeps its aspect ratio and sits just above the
            // scaled wixomil icon, e.g. a 1000x200 image on 1080 wide is 216 tall.
            int buyy = screenheight - screenwidth * buybanner.Height / buybanner.Width - (int)(wixomil.Height * wicomilscale);
            buybannerrect = new Microsoft.Xna.Framework.Rectangle(0, buyy, screenwidth, screenwidth * buybanner.Height / buybanner.Width);
        }

    }
}
