/*
 * Drawing helpers of the game output, each issuing sprite batch draws, so they are called between
 * the batch's Begin and End. DrawMainArea, drawCompass and drawWixoMil read the pixel scroll
 * position under lockscreenpos and split it into a tile index and a sub-tile offset, then ask the
 * main area for wrapped tiles, light or hand positions. getPicture cuts tiles from a grid sheet,
 * and DrawText gives texts their outline. drawCompass and drawWixoMil also leave state for later
 * frames: the smoothed compass angle and position, the guide panel's rectangle and its Yes/No
 * buttons. restoreContent rebuilds the assets after the graphics context is lost.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalsaTor
{
    public partial class TelvirioGameOutput : Game
    {
        /// <summary>
        /// The source rectangle of a picture in the picture sheets
        /// </summary>
        public Rectangle getPicture(int picture)
        {
            // Sheets are grids of imagesize squares read row by row, and both sheets use the
            // column count from the background's width: with 10 columns and imagesize 32, picture
            // 25 is at (160, 64).
            int columns = background.Width / imagesize;
            return new Rectangle(imagesize * (picture % columns), imagesize * (picture / columns), imagesize, imagesize);
        }

        /// <summary>
        /// The main area's tiles under the view, each shaded by its light
        /// </summary>
        public void DrawMainArea()
        {
            int leftareapos, toparepos, shiftleft, shifttop;
            lock (lockscreenpos)
            {
                // Splits the pixel scroll into a tile and an offset: leftscreenpos 100 with
                // spritesize 32 gives tile 3 and shift 4. Only the vertical shift adds
                // mainyposdelta.
                leftareapos = leftscreenpos / spritesize;
                toparepos = topscreenpos / spritesize;
                shiftleft = leftscreenpos % spritesize;
                shifttop = topscreenpos % spritesize + mainyposdelta;
            }
            // One extra tile covers a partly shown one, and screenmargin adds tiles on each side.
            int screenspriteswide = screenwidth / spritesize + 1;
            int screenspritesheigth = screenheight / spritesize + 1;

            for (int y = 0 - screenmargin; y < screenspritesheigth + screenmargin; y++)
            {
                for (int x = 0 - screenmargin; x < screenspriteswide + screenmargin; x++)
                {
                    Rectangle rect = new Rectangle(x * spritesize - shiftleft, y * spritesize - shifttop, spritesize, spritesize);
                    // getVisualXY and getDP wrap the coordinates, so the view may run past the
                    // area's edge; with visuals off, every tile is fully lit.
                    int light = mainarea.fvisualinuse ? mainarea.getVisualXY(x + leftareapos, y + toparepos) : 255;
                    Color shade = new Color(light, light, light);
                    // An unlit tile gets the dark picture at brightness 40, and only pictures
                    // marked allways are drawn over it, at full colour.
                    if (light == 0)
                    {
                        spriteBatch.Draw(background, rect, getPicture(PICTURE_DARK), new Color(40, 40, 40));
                    }
                    List<TPicture> pictures = mainarea.getDP(x + leftareapos, y + toparepos);
                    lock (pictures)
                    {
                        foreach (TPicture p in pictures)
                        {
                            if (light == 0 && !p.allways)
                            {
                                continue;
                            }
                            Color c = light == 0 ? Color.White : shade;
                            if (p.picture == PICTURE_MOVEMENT)
                            {
                                // The movement marker ignores the light and pulses with
                                // colorphase.
                                c = new Color(192 + colorphase, 192 + colorphase, 192 + colorphase);
                            }
                            if (p.trans)
                            {
                                // Multiplying the colour by 0.5 halves its alpha too, so the
                                // picture is drawn half transparent.
                                c = c * 0.5f;
                            }
                            spriteBatch.Draw(p.mask ? foreground : background, rect, getPicture(p.picture), c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A frame of the selection screen pieces, its inside filled when asked
        /// </summary>
        public void drawMenuBox(int left, int top, int right, int bottom, bool fill)
        {
            // Corner and edge sizes follow the pieces' texture sizes scaled by bottomiconscale;
            // the bottom edge reuses the top piece's height.
            int cornerw = (int)(selectionScreenvasenyla.Width * bottomiconscale);
            int cornerh = (int)(selectionScreenvasenyla.Height * bottomiconscale);
            int edgeh = (int)(selectionScreenvaakayla.Height * bottomiconscale);
            int edgew = (int)(selectionScreenpysty.Width * bottomiconscale);

            if (fill)
            {
                // Filled first, so the frame lies over it.
                spriteBatch.Draw(whitepixel_, new Rectangle(left, top, right - left, bottom - top), Color.Wheat);
            }
            // Edges span between the corners, which are drawn last over the edges' ends.
            spriteBatch.Draw(selectionScreenvaakayla, new Rectangle(left + cornerw, top, right - left - 2 * cornerw, edgeh), Color.White);
            spriteBatch.Draw(selectionScreenvaaka, new Rectangle(left + cornerw, bottom - edgeh, right - left - 2 * cornerw, edgeh), Color.White);
            spriteBatch.Draw(selectionScreenpysty, new Rectangle(left, top + cornerh, edgew, bottom - top - 2 * cornerh), Color.White);
            spriteBatch.Draw(selectionScreenpystyoikea, new Rectangle(right - edgew, top + cornerh, edgew, bottom - top - 2 * cornerh), Color.White);
            spriteBatch.Draw(selectionScreenvasenyla, new Rectangle(left, top, cornerw, cornerh), Color.White);
            spriteBatch.Draw(selectionScreenoikeayla, new Rectangle(right - cornerw, top, cornerw, cornerh), Color.White);
            spriteBatch.Draw(selectionScreenvasenala, new Rectangle(left, bottom - cornerh, cornerw, cornerh), Color.White);
            spriteBatch.Draw(selectionScreenoikeaala, new Rectangle(right - cornerw, bottom - cornerh, cornerw, cornerh), Color.White);
        }

        /// <summary>
        /// A text over its shadow outline of the given width
        /// </summary>
        public void DrawText(string text, int x, int y, SpriteFont font, Color color, Color shadow, int width)
        {
            if (text == null)
            {
                return;
            }
            // Draws the text at each of the eight offsets of ±width before the text itself: width
            // 2 puts shadows at -2, 0 and 2 on each axis, leaving out the centre.
            for (int dx = -width; dx <= width; dx += width)
            {
                for (int dy = -width; dy <= width; dy += width)
                {
                    if (dx != 0 || dy != 0)
                    {
                        spriteBatch.DrawString(font, text, new Vector2(x + dx, y + dy), shadow);
                    }
                }
            }
            spriteBatch.DrawString(font, text, new Vector2(x, y), color);
        }

        /// <summary>
        /// The dragged picture under the finger
        /// </summary>
        public void drawDrag()
        {
            // Drawn centred on the finger at 80% opacity; picture 0 means nothing is dragged.
            if (draggingmove && dragitem.picture != 0)
            {
                spriteBatch.Draw(dragitem.mask ? foreground : background,
                    new Rectangle((int)dragcurrentpos.X - origspritesize / 2, (int)dragcurrentpos.Y - origspritesize / 2, origspritesize, origspritesize),
                    getPicture(dragitem.picture), Color.White * 0.8f);
            }
        }

        /// <summary>
        /// The arrow from the player toward the quest route's current point
        /// </summary>
        public void drawCompass()
        {
            if (mainarea == null || App.Game1.player == null || !App.Game1.player.exists || !GamePage.gameGuide.IsCompassShowing(mainarea.filename))
            {
                // Clearing haslastvalues makes the arrow start at the true angle the next time it
                // shows, with no smoothing.
                haslastvalues = false;
                return;
            }
            RoutePoint target = GamePage.gameGuide.currentroute.currentpoint.Value;
            Point player = playerXY();
            int dx = target.x - player.X;
            int dy = target.y - player.Y;
            // Takes the shorter way round the wrapping area: in an area 100 wide, dx 70 becomes
            // -30.
            if (Math.Abs(dx) > mainarea.getWidth() / 2)
            {
                dx -= Math.Sign(dx) * mainarea.getWidth();
            }
            if (Math.Abs(dy) > mainarea.getHeight() / 2)
            {
                dy -= Math.Sign(dy) * mainarea.getHeight();
            }
            int shiftleft, shifttop;
            lock (lockscreenpos)
            {
                // Pixel scroll relative to the main area's top left tile, used with the player's
                // position inside that area.
                shiftleft = leftscreenpos - mainarealeft * spritesize;
                shifttop = topscreenpos - mainareatop * spritesize;
            }
            Vector2 playerpos = new Vector2(App.Game1.player.deltaxpos * spritesize - shiftleft + spritesize / 2, App.Game1.player.deltaypos * spritesize - shifttop + spritesize / 2);
            Vector2 targetpos = playerpos + new Vector2(dx * spritesize, dy * spritesize);
            float angle = (float)Math.Atan2(dy, dx);

            if (!haslastvalues)
            {
                LastTargetAngle = angle;
                haslastvalues = true;
            }
            // Turns 10% of the wrapped remaining angle each frame, so the arrow eases round and
            // crosses ±π the short way: from 0 toward π/2, the first frame gives about 0.157.
            float turn = MathHelper.WrapAngle(angle - LastTargetAngle);
            LastTargetAngle = MathHelper.WrapAngle(LastTargetAngle + turn * 0.1f);

            // When the target lies on screen above iconsypos, the arrow bobs over the target
            // itself. Ticks are 100 ns, so the sine repeats about every 1.26 s, with an amplitude
            // of 0.15 sprites.
            if (targetpos.X >= 0 && targetpos.X < screenwidth && targetpos.Y >= 0 && targetpos.Y < iconsypos)
            {
                lastcompasspos = targetpos;
                float bob = (float)Math.Sin(DateTime.UtcNow.Ticks / 2000000.0) * spritesize * 0.15f;
                spriteBatch.Draw(arrowup, new Rectangle((int)(targetpos.X - spritesize / 2), (int)(targetpos.Y - spritesize * 1.5f + bob), spritesize, spritesize), Color.White);
            }
            else
            {
                float radius = spritesize * 2f;
                // Otherwise the arrow circles the player at a distance of two sprites, rotated
                // about its own centre by the smoothed angle.
                lastcompasspos = playerpos + new Vector2((float)Math.Cos(LastTargetAngle), (float)Math.Sin(LastTargetAngle)) * radius;
                spriteBatch.Draw(arrow, new Rectangle((int)lastcompasspos.X, (int)lastcompasspos.Y, spritesize, spritesize), null, Color.White,
                    LastTargetAngle, new Vector2(arrow.Width / 2f, arrow.Height / 2f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Wixomil and the guide's current text, with its Yes/No selections and the animation guide's hand
        /// </summary>
        public void drawWixoMil()
        {
            GuideItemText item = GamePage.gameGuide.getCurrenItem();
            float transparency = GamePage.gameGuide.transparency();
            if (item == null || item.texts == null || transparency <= 0f)
            {
                guiderectangle = new Rectangle(0, 0, 0, 0);
                return;
            }
            if (transparency > 1f)
            {
                transparency = 1f;
            }
            SpriteFont font = GamePage.gameGuide.guidefont ?? normaltext;
            Color color = GamePage.gameGuide.getColor();
            // In the playing state the panel ends at iconsypos; otherwise it ends at the screen
            // bottom.
            int bottom = App.Game1.getGameState() == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING ? iconsypos : screenheight;
            int wixowidth = (int)(wixomil.Width * wicomilscale);
            int wixoheight = (int)(wixomil.Height * wicomilscale);
            int buttonheight = (int)(font.LineSpacing * 1.6f);
            // Height is 20 of padding plus LineSpacing for each text line, or a button row plus 10
            // for each selection, so selections needs an entry for every text. With LineSpacing
            // 20, two text lines and one row give 20+20+20+(32+10) = 102.
            int height = 20;
            for (int i = 0; i < item.texts.Length; i++)
            {
                height += (item.selections[i] != null) ? buttonheight + 10 : font.LineSpacing;
            }
            int left = wixowidth + 10;
            int top = bottom - height - 10;

            guiderectangle = new Rectangle(0, 0, 0, 0);
            // Wixomil and the panel are drawn only when there is a line; otherwise guiderectangle
            // stays empty.
            if (item.texts.Length > 0)
            {
                spriteBatch.Draw(wixomil, new Rectangle(0, bottom - wixoheight, wixowidth, wixoheight), Color.White * transparency);
                guiderectangle = new Rectangle(left, top, GamePage.gameGuide.width, height);
                spriteBatch.Draw(whitepixel_, guiderectangle, color * 0.85f * transparency);
            }

            int y = top + 10;
            for (int i = 0; i < item.texts.Length; i++)
            {
                if (item.selections[i] == null)
                {
                    DrawText(item.texts[i], left + 10, y, font, Color.White * transparency, Color.Black * transparency, 2);
                    y += font.LineSpacing;
                    continue;
                }
                string[] choices = item.selections[i];
                // Choices split the guide's width evenly; a blank choice is skipped and leaves its
                // slot empty.
                int buttonwidth = GamePage.gameGuide.width / Math.Max(choices.Length, 1);
                for (int c = 0; c < choices.Length; c++)
                {
                    string choice = choices[c].Trim();
                    if (choice.Length == 0)
                    {
                        continue;
                    }
                    Rectangle button = new Rectangle(left + c * buttonwidth + 5, y, buttonwidth - 10, buttonheight);
                    spriteBatch.Draw(talk_blank, button, Color.White * transparency);
                    DrawText(choice, button.X + (int)(button.Width - font.MeasureString(choice).X) / 2, button.Y + (buttonheight - font.LineSpacing) / 2, font, Color.Black * transparency, Color.DarkGray * transparency, 1);
                    // Yes and No buttons are kept in guide_ok and guide_nok; an item without them
                    // leaves those fields as they were.
                    if (choice.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                    {
                        guide_ok = button;
                    }
                    else if (choice.Equals("No", StringComparison.OrdinalIgnoreCase))
                    {
                        guide_nok = button;
                    }
                }
                y += buttonheight + 10;
            }

            if (item.animationguide != null && mainarea != null)
            {
                int leftareapos, toparepos, shiftleft, shifttop;
                lock (lockscreenpos)
                {
                    leftareapos = leftscreenpos / spritesize;
                    toparepos = topscreenpos / spritesize;
                    shiftleft = leftscreenpos % spritesize;
                    shifttop = topscreenpos % spritesize;
                }
                // The hand's positions come from the animation guide, given the view's top left
                // tile and its offsets.
                HandGraphics hand = item.animationguide.getHandPoss(leftareapos, toparepos, mainarea, shiftleft, shifttop);
                // The hand fades by its own invisibility times the guide's transparency.
                float seen = (1f - hand.invisibility) * transparency;
                if (hand.dragpicture > 0)
                {
                    spriteBatch.Draw(foreground, new Rectangle(hand.handpos.X - spritesize / 2, hand.handpos.Y - spritesize / 2, spritesize, spritesize), getPicture(hand.dragpicture), Color.White * seen);
                }
                // The finger shadow is drawn first, then the hand, open or holding, over it.
                spriteBatch.Draw(fingerspot, new Rectangle(hand.fingershadowpos.X, hand.fingershadowpos.Y, (int)(fingerspot.Width * bottomiconscale), (int)(fingerspot.Height * bottomiconscale)), Color.White * seen);
                Texture2D handtexture = hand.holding ? largehand_hold : largehand;
                spriteBatch.Draw(handtexture, new Rectangle(hand.handpos.X, hand.handpos.Y, (int)(handtexture.Width * bottomiconscale), (int)(handtexture.Height * bottomiconscale)), Color.White * seen);
            }
        }

        /// <summary>
        /// Loads the content again and sizes the screen, after the graphics context was lost
        /// </summary>
        public void restoreContent()
        {
            // Unloading drops every loaded asset, so the caches holding them are emptied before
            // LoadContent fills them again and initSPriteSize sizes the screen.
            Content.Unload();
            talkpictures.Clear();
            // Both sound lists are cleared together under the lock on soundsinstances.
            lock (soundsinstances)
            {
                sounds.Clear();
                soundsinstances.Clear();
            }
            LoadContent();
            initSPriteSize();
        }

        public void EchoTextsClear()
        {
            lock (echotexts)
            {
                echotexts.Clear();
            }
        }
    }
}
