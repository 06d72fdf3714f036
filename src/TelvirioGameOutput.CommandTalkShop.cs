/*
 * Draws three overlay parts of the game screen each frame: the bottom command icons with the
 * pop-up command menu, the talk form (as a sign or as a scrollable dialog), and the shop list. All
 * three draw through the shared spriteBatch, so they depend on it having been begun as XNA
 * requires. They also write shared fields as they draw: textshowing, the byeform bounds of the
 * close button, the command menu's joker positions, and the rectangles stored on shop items and
 * input choices. These record where things were drawn in this frame. The talk and shop methods
 * hold a lock on their form object while they read it, and the command-icon method takes the same
 * locks briefly to pick its colour.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Telvirio;
using Java.Lang;
using HockeyApp;
using static Microsoft.Xna.Framework.Graphics.SpriteEffects;

namespace JalsaTor
{
	public partial class TelvirioGameOutput : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// Draws bottom slots 3 (attack/movement toggle) and 4 (inventory), then, if a command menu
		/// is open, a vertical stack of command icons above the bar with an optional caption, and
		/// stores layout positions other code can read.
		/// </summary>
		private void drawCommandIcons ()
		{
			// The highlight starts white and turns dim gray if the shop, the command menu or the
			// talk form is open, so the bottom icons look inactive behind another panel.
			Color highlight = Color.White;
			lock (App.Game1.FormShop) 
			{
				if (App.Game1.FormShop.visible) 
				{
					highlight = Color.DimGray;
				}
			}

			if (getCommandMenu () != 0) {
				highlight = Color.DimGray;
			}

			lock (App.Game1.FormTalk) 
			{
				if (App.Game1.FormTalk.Visible) 
				{
					highlight = Color.DimGray;
				}
			}

			// On screens narrower than 720 px, every icon in this method shifts 15 px left.
			int perusleveys = 0;
			if (screenwidth < 720) {
				perusleveys = -15;
			}
			int iconx = (int)(43*bottomiconscale);
			int icony = (int)(36*bottomiconscale);
			// Only slots 3 and 4 are drawn, but x is still iconspacerx * i, so they sit where a
			// row starting at slot 0 would place them.
			for (int i = 3; i < 5; i++) {

				Color colori = highlight;
				bool overlaybar = false;
				Texture2D icon = null;

				if (i == 3) {
					if (selecteditem == SELECTED_ITEM_ATTACK) {
						icon = icon_attack;
					} else {
						icon = icon_movement;
					}

				} else if (i == 4) {
					overlaybar = true;
					icon = icon_inventory;
				}

				float scale = bottomiconscale;
				int deltapos = 0;
				if (i != 0 || getCommandMenu () == 0) {
					long switchstatus = 1L;
					// This is the mode-switch flip animation, timed in DateTime ticks (10,000 per
					// ms), so it runs for 100 ms. switchstatus counts milliseconds from 0 to 99.
					// Below 50 the previous icon is shown, and the width factor |s-50|/50 shrinks
					// to zero at 50 ms, then grows back with the new icon. For example, at 25 ms
					// the scale is half with the old icon, and at 75 ms it is half with the new
					// one.
					if (switchingitemmode && i == 3) {
						long uticks = System.DateTime.UtcNow.Ticks - lastmodeswitch;
						if (uticks < 1000000) {
							switchstatus = uticks / 10000;
							if (switchstatus < 50) {
								if (icon == icon_attack) {
									icon = icon_movement;
								} else {
									icon = icon_attack;
								}
							}
							scale = Java.Lang.Math.Abs (scale * (switchstatus - 50) / 50f);

							// deltapos re-centres the narrowed shield: half of the width lost,
							// measured on shield_small.
							deltapos = (int)(((bottomiconscale - scale) / 2f) * shield_small.Width);
						} else {
							// Once 100 ms have passed, the flag and timestamp are cleared, so
							// later frames skip the animation.
							switchingitemmode = false;
							lastmodeswitch = 0;
						}
					}

					// The toggle icon is also dimmed while a move is being dragged or the full
					// inventory is shown.
					if (icon == icon_attack || icon == icon_movement) {
						if (draggingmove || showFullInventory ()) {
							colori = Color.DimGray;
						}
					}

					// The inventory slot has no shield background. For the shield, only the width
					// follows the animated scale, and the height stays at bottomiconscale, which
					// gives the horizontal flip look.
					if (!overlaybar) {
						spriteBatch.Draw (
							shield_small_active, new Rectangle (
							iconspacerx * i + perusleveys + deltapos,
							(iconsypos), (int)(shield_small.Width * scale),
							(int)(shield_small.Height*bottomiconscale)),
							colori);
					}

					if (icon != null) {
						int cuty = 0;
						// The inventory icon is drawn cuty pixels higher and cuty pixels shorter,
						// with cuty about 2 * bottomiconscale.
						if (icon == icon_inventory) {
							cuty = Java.Lang.Math.Round(2f * bottomiconscale);
						}
						// The icon moves by only half of deltapos, because its own width shrinks
						// around its left inset (iconx).
						spriteBatch.Draw (
							icon,
							new Rectangle (
							iconspacerx * i + iconx + perusleveys + deltapos/2,
							iconsypos + icony - cuty, (int)(icon.Width * scale - 10f*bottomiconscale),
							(int)(icon.Height*bottomiconscale - cuty)), 
							colori);
					}
				}
			}

			// getCommandMenu() is treated as the tick time the menu opened, with 0 meaning closed.
			// commandmenuscale rises linearly from 0 to 1 over 500,000 ticks (50 ms). For example,
			// 25 ms after opening it is 0.5.
			if (getCommandMenu () != 0) {

				long block = System.DateTime.UtcNow.Ticks - getCommandMenu ();
				if (block < (500000)) {
					commandmenuscale = block / 500000f;
				} else {
					commandmenuscale = 1;
				}

				int icony2 = 0;

				string commandobject = getCommandObjectName ();
				if (commandobject != null) {
					// The caption sits one large-text line above the stack. The height is ((count
					// - 1.3) * scale + 1) shield heights, so with 4 commands fully open that is
					// 3.7 heights.
					int comany = iconsypos - largetext.LineSpacing -
						(int)(float)((((commandiconlist.Count - 1.3) * commandmenuscale)
							+ 1d) * ((float)shield_small.Height) *
							jokerscale * leftmenuscale);

					DrawText(
						commandobject, 
						10,
						comany,
						largetext,
						Color.White, 
						Color.DarkGray,
						2);
				}

				// Each listed command gets its icon. It is drawn at full opacity only when
				// getActionCommands() contains the matching code, and at 30% otherwise. TALK shows
				// the quest icon when quests are on offer.
				foreach (Commands commandi in commandiconlist) {
					bool activei = false;
					Texture2D texti = null;
					if (commandi == Commands.TALK) {
						if (getActionCommands ().Contains (COMMAND_QUESTS)) {
							texti = icon_myquests;
						} else {
							texti = icon_talk;
						}
						if (getActionCommands ().Contains (COMMAND_TALK)) {
							activei = true;
						}
					} else if (commandi == Commands.EXAMINE) {
						texti = icon_examine;
						if (getActionCommands ().Contains (COMMAND_EXAMINE)) {
							activei = true;
						}
					} else if (commandi == Commands.SEARCH) {
						texti = icon_search;
						if (getActionCommands ().Contains (COMMAND_SEARCH)) {
							activei = true;
						}
					} else if (commandi == Commands.BUY) {
						texti = icon_buy;
						if (getActionCommands ().Contains (COMMAND_BUY)) {
							activei = true;
						}
					} else if (commandi == Commands.JOINED) {
						texti = icon_joined;
						if (getActionCommands ().Contains (COMMAND_JOINED)) {
							activei = true;
						}
					} else if (commandi == Commands.SELL) {
						texti = icon_sell;
						if (getActionCommands ().Contains (COMMAND_SELL)) {
							activei = true;
						}
					} else if (commandi == Commands.USE) {
						texti = icon_use;
						if (getActionCommands ().Contains (COMMAND_USE)) {
							activei = true;
						}
					} else if (commandi == Commands.GETDROP) {
						// GETDROP becomes the drop icon, and sets commangetdropisddrop, when the
						// last command position lies on a ground of type GROUNDTYPE_PEINVENTORY.
						// If GET is not an available action, the icon stays icon_get and the flag
						// keeps its previous value.
						texti = icon_get;
						if (getActionCommands ().Contains (COMMAND_GET)) {
							TouchCoordinates tcoords = getLastCommandPos ();
							if (tcoords != null && tcoords.g != null && tcoords.g.Screentype == Ground.GROUNDTYPE_PEINVENTORY) {
								commangetdropisddrop = true;
								texti = icon_drop;
							} else {
								commangetdropisddrop = false;
							}
							activei = true;
						}

					}

					float shadow = 0.3f;
					if (activei) {
						shadow = 1f;
					}

					// Row k is placed at iconsypos - (k * scale + 1) shield heights (times
					// jokerscale and leftmenuscale). While the menu opens, all rows start stacked
					// one shield above the bar and spread upward as the scale grows.
					spriteBatch.Draw (
						shield_small, new Rectangle (
							perusleveys,
							(int)(iconsypos - (((icony2 * commandmenuscale) + 1f) * shield_small.Height * jokerscale * leftmenuscale)),
							(int)(shield_small.Width * leftmenuscale),
							(int)(shield_small.Height*leftmenuscale)),
						Color.White * (shadow));

					spriteBatch.Draw (
						texti,
						new Rectangle (
							(iconx + perusleveys),
							(int)(iconsypos - ((icony2 * commandmenuscale) + 1f) * shield_small.Height * jokerscale * leftmenuscale + icony),
							(int)(texti.Width * leftmenuscale - 10f * leftmenuscale),
							(int)(texti.Height * leftmenuscale)), 
						Color.LightGray * (shadow));
					icony2++;
				}
				// After the loop icony2 equals the count, so it is stepped back to the top row's
				// index. That makes jokertoppos the top of the highest icon. jokerrightpos is
				// three quarters of a shield's width from the left.
				icony2--;
				jokertoppos = (int)(iconsypos - ((icony2 * commandmenuscale) + 1f) * shield_small.Height * jokerscale * leftmenuscale);
				jokerrightpos = (int)(perusleveys + shield_small.Width * leftmenuscale * 0.75);
				// Drawing the open menu clears draggingmove every frame.
				draggingmove = false;
			}
			// iconsxpos marks slot 5, just right of the inventory slot.
			iconsxpos = iconspacerx * 5 + perusleveys;


			if (getCommandMenu () != 0) {
				textshowing = true;
			}
		}

		/// <summary>
		/// Draws the talk form when it is visible, either as sign boards with no scrolling or as a
		/// dialog box with a scrollable line list and quest buttons, then draws the end_sign close
		/// button and stores its bounds.
		/// </summary>
		public void drawTalk ()
		{
			lock (App.Game1.FormTalk) 
			{
				// sizeref is the texture whose size defines the close-button bounds: talk_bye for
				// dialogs and end_sign for signs.
				Texture2D sizeref = talk_bye;
				if (App.Game1.FormTalk.Visible) 
				{
					textshowing = true;
					if (App.Game1.FormTalk.type == TalkType.SIGN) {
						int starty = screenheight / 3;
						int signcount = 1;
						float signheight = 0.4f;
						// The sign uses one board at 40% of the screen height unless lines + 1
						// exceed that height minus 50 and end_sign's height. In that case it uses
						// two boards of 30% each, starting at a quarter of the screen. For
						// example, with a height of 1000, spacing 30 and an end_sign 100 tall,
						// room is 250, so 8 lines (270) take two boards.
						if ((App.Game1.FormTalk.getLines ().Count + 1) * normaltext.LineSpacing > (int)((screenheight * signheight) - 50 - end_sign.Height)) {
							signcount++;
							starty = screenheight / 4;
							signheight = 0.3f;
						}
						for (int i = 0; i < signcount; i++) {
							spriteBatch.Draw (
								talk_sign, new Rectangle (25, starty + (int)(i * screenheight * signheight),
									(screenwidth - 50), (int)(screenheight * signheight)), Color.White);
						}

						int line = 0;
						// Text starts 68 px below the board top, or 78 px on screens wider than
						// 786, and the caption is centred between x = 60 and screenwidth - 60.
						int dy = starty + 68;
						if (screenwidth > 786) {
							dy += 10;
						}
						if (App.Game1.FormTalk.Caption != null) {
                            spriteBatch.DrawString(
                                largetext,
                                App.Game1.FormTalk.Caption,
                                new Vector2(
                                    60 + ((screenwidth - 120) / 2) - (largetext.MeasureString(App.Game1.FormTalk.Caption).X / 2),
                                    starty
                                ),
                                Color.Black
                            );
						}

						// Items in a line run left to right. dx advances by each item's getWidth
						// of the usable width (screenwidth - 50) and the line's column count.
						// Pictures come from the foreground atlas via getPicture.
						foreach (TalkLine linei in App.Game1.FormTalk.getLines ()) {
							int dx = 0;
							foreach (TalkItem itemi in linei.items) {
								if (itemi is TalkItemPicture) {
									foreach (LinePic pici in ((TalkItemPicture)itemi).pictures) {
										spriteBatch.Draw (
											foreground, new Rectangle (60 + (pici.pos * spritesize) + dx, dy, spritesize, spritesize),
											getPicture (pici.picture),
											Color.White);
									} 
								} else if (itemi is TalkItemText) {
									spriteBatch.DrawString (
										normaltext, ((TalkItemText)itemi).text, new Vector2 (60 + dx, dy + linei.textdeltay), linei.color);
								} else if (itemi is TalkItemImage) {
									// An image named "spacer" draws a divider box spanning its
									// width percent of talkwidth. Other names found in
									// talkpictures are drawn scaled and push dy down by their
									// drawn height. A Java exception is printed and the item
									// skipped.
									try {
										string image = (itemi as TalkItemImage).image;

										int scalex = 60;
										int scaley = (int)(dy + (normaltext.LineSpacing * (1 + linei.yscale))/(2.0));
										float precent = (itemi as TalkItemImage).width / (float)100;
										if (image.ToLower ().Equals ("spacer")) {
											int width = Java.Lang.Math.Round(talkwidth * precent);
											drawMenuBox (scalex, scaley, width, dy + (normaltext.LineSpacing/2), false);
										} else if (talkpictures.ContainsKey (image)) {
											int width = Java.Lang.Math.Round(talkwidth * precent - ((selectionScreenvasenyla.Width + selectionScreenoikeayla.Width) * bottomiconscale));
											scalex += Java.Lang.Math.Round(selectionScreenvasenyla.Width * bottomiconscale);
											Texture2D talki = talkpictures [image];
											if (talki != null) {
												// Height is derived from (width - scalex), not from
												// the drawn width. For example, with talkwidth 600
												// at 100%, side pieces of 20 + 20 at scale 1, and a
												// 240×120 image: width is 560, scalex is 80, neww is
												// 480, so newh is 240.
												float neww = width - scalex;
												int newh = Java.Lang.Math.Round(talki.Height * (neww / (float)(talki.Width)));

												spriteBatch.Draw (
													talki, new Rectangle (
														scalex, scaley,
														width, newh),
													Color.White);
												dy += newh;
											}
										}
									} catch (Java.Lang.Exception error) {
										error.PrintStackTrace ();
									}
								}
								dx += (itemi.getWidth (screenwidth - 50, linei.columns));
							}
							line++;
							dy += (int)(normaltext.LineSpacing * linei.yscale);
						}
						// The close button is placed at the bottom of the last board, lifted by
						// its own scaled height plus 50 * scale.
						byeformtop = starty + (int)((screenheight * signheight * signcount) - (end_sign.Height * bottomiconscale) - 50*bottomiconscale);
						sizeref = end_sign;
					} else {
						// Dialog layout constants come in three width tiers (<490, default,
						// >1079). On wide screens talkformtop itself is overwritten with 180.
						int listtop = 268;
						int otextx = 95;
						int otexty = 10;
						float buttonscale = 1.5f;
						int textbuty = 80;
						if (screenwidth < 490) {
							listtop = 210;
							otextx = 65;
							otexty = 20;
							buttonscale = 1f;
						} else if (screenwidth > 1079) {
							textbuty = (90 * screenwidth) / 1080;
							talkformtop = 180;
						}

						drawMenuBox (45, talkformtop, 45 + talkwidth, talkformtop + talkformheight, true);

						if (App.Game1.FormTalk.Caption != null) {
							spriteBatch.DrawString (
								largetext, App.Game1.FormTalk.Caption,
								new Vector2 (otextx, talkformtop + otexty),
								Color.Black);
						}

						// This second, shorter box draws the caption's header strip, textbuty
						// tall, over the form top.
						drawMenuBox (45, talkformtop, 45 + talkwidth, talkformtop + textbuty, false);

						int line = 0;
						int rows = 0;
						int talkinputy = 260;
						if (screenwidth < 490) {
							talkinputy = 115;
						} else if (screenwidth > 1079) {
							talkinputy = 365;
						}

						// talkinputtop is where the line list must stop. It is 12 px higher when
						// input is hidden. With no visible choices, it is one large-text line
						// above the close button.
						int talkinputtop = talkformtop + talkformheight - talkinputy;
						if (!App.Game1.FormTalk.MyInputVisible) {
							talkinputtop = talkformtop + talkformheight - talkinputy - 12;
						} 

						if (screenwidth > 480) {
							byeformtop = screenheight - (200);
						} else {
							byeformtop = screenheight - (145);
						}

						if (!App.Game1.FormTalk.MyInputVisible || App.Game1.FormTalk.inputchoises.Count == 0) {
                            talkinputtop = Java.Lang.Math.Round(byeformtop - (largetext.MeasureString("A").Y));
						}


						// When new lines have arrived, the list scrolls so the newest are visible,
						// once per batch, since the flag is reset. For example, listtop 268,
						// talkinputtop 568 and spacing 30 give 10 rows, so 25 lines give
						// startlinepos 16. The result is clamped at 0.
						if (App.Game1.FormTalk.newlines) {
							App.Game1.FormTalk.newlines = false;
							int newlineamount = (-listtop + talkinputtop) / normaltext.LineSpacing;
							if (App.Game1.FormTalk.startlinepos + newlineamount < App.Game1.FormTalk.getLines ().Count) {
								App.Game1.FormTalk.startlinepos = App.Game1.FormTalk.getLines ().Count - newlineamount + 1;
							}
							if (App.Game1.FormTalk.startlinepos < 0) {
								App.Game1.FormTalk.startlinepos = 0;
							}
						}

						if (App.Game1.FormTalk.startlinepos > 0) {
							App.Game1.FormTalk.talkscrollable = true;
						}

						int liney = listtop;
						// Lines before startlinepos are skipped by counting rows. The line counter
						// counts rows whose bottom fits above talkinputtop, and it later sizes the
						// scrollbar thumb.
						foreach (TalkLine linei in App.Game1.FormTalk.getLines ()) {
							int ooffset = 0;
							if (screenwidth > 1000) {
								ooffset = 10;
							}

							if (rows >= App.Game1.FormTalk.startlinepos) {
								if (liney + normaltext.LineSpacing < talkinputtop) {
									line++;
								}
								foreach (TalkItem itemi in linei.items) {
									// Items that would cross talkinputtop are not drawn and mark
									// the form scrollable, yet liney still advances for the line.
									if (liney + normaltext.LineSpacing < talkinputtop) {
										if (itemi is TalkItemPicture) {
											foreach (LinePic pici in ((TalkItemPicture)itemi).pictures) {
												spriteBatch.Draw (
													foreground, new Rectangle (60 + (pici.pos * spritesize) + ooffset, liney, spritesize, spritesize),
													getPicture (pici.picture),
													Color.White);
											} 
										} else if (itemi is TalkItemImage) {
											try {
												string image = (itemi as TalkItemImage).image;

												int scalex = 60;
												int scaley = (int)(liney + normaltext.LineSpacing / 2f);
												float precent = (itemi as TalkItemImage).width / (float)100;
												if (image.ToLower ().Equals ("spacer")) {
													int width = Java.Lang.Math.Round(talkwidth * precent);
													drawMenuBox (scalex, scaley, width, liney + (normaltext.LineSpacing/2), false);
												} else {
													int width = Java.Lang.Math.Round(talkwidth * precent - ((selectionScreenvasenyla.Width + selectionScreenoikeayla.Width) * bottomiconscale));
													if (talkpictures.ContainsKey (image)) {
														scalex += Java.Lang.Math.Round(selectionScreenvasenyla.Width * bottomiconscale);
														Texture2D talki = talkpictures [image];
														if (talki != null) {
															float neww = width - scalex;
															int newh = Java.Lang.Math.Round(talki.Height * (neww / (float)(talki.Width)));

															spriteBatch.Draw (
																talki, new Rectangle (
																	scalex, scaley,
																	width, newh),
																Color.White);

															liney += newh;
														}
													}
												}
											} catch (Java.Lang.Exception error) {
												error.PrintStackTrace ();
											}

										} else if (itemi is TalkItemText) {
											spriteBatch.DrawString (
												normaltext, ((TalkItemText)itemi).text, new Vector2 (60 + ooffset, liney + linei.textdeltay), linei.color);
										}
										ooffset += (itemi.getWidth (talkwidth, linei.columns));
									} else {
										App.Game1.FormTalk.talkscrollable = true;
									}
								}
								liney += (int)(normaltext.LineSpacing * linei.yscale);
							}
							rows++;
						}

						// The scrollbar track runs from the header bottom to talkinputtop. The
						// thumb is track * visible/total tall and starts at track *
						// startlinepos/total. For example, with a 300 track, 10 of 25 shown and
						// start 16, the thumb is 120 tall at 192. On screens up to 480 px, the
						// thumb's end is capped at 525.
						if (App.Game1.FormTalk.talkscrollable) {
							int showrectlen = (talkinputtop - (talkformtop + textbuty));
							int showrectheight = (int)((talkinputtop - (talkformtop + textbuty))*(line/(double)App.Game1.FormTalk.getLines().Count));
							int showrecttopy = (int)(showrectlen*(App.Game1.FormTalk.startlinepos/(double)App.Game1.FormTalk.getLines().Count));
							if (screenwidth < 481 && showrectheight + showrecttopy > 525) {
								showrectheight = 525 - showrecttopy;
							}

							spriteBatch.Draw (
								whitepixel_, new Rectangle (45 + talkwidth - 10, talkformtop + textbuty + 2, 10, showrectlen),
								Color.SandyBrown);
							spriteBatch.Draw (
								whitepixel_, new Rectangle (45 + talkwidth - 9, talkformtop + textbuty + 2 + showrecttopy, 8, showrectheight),
								Color.SaddleBrown);
						}

						int nl = 0;
						int toffsety = 0;
						int tspace = 0;
						int talkspace = 20;
						if (screenwidth < 490) {
							toffsety = -5;
							tspace = -10;
						}
						if (screenwidth > 809) {
							talkspace = 30;
						} 
						if (screenwidth > 1079) {
							talkspace = 35;
						}

						// Above 720 px width the buttons scale by 1.5 * width / 1080, so a
						// 1080-wide screen gives 1.5.
						float ratio = 1;
						if (screenwidth > 720) {
							ratio = (1.5f * screenwidth / 1080f);
						}

						if (App.Game1.FormTalk.MyInputVisible && App.Game1.FormTalk.inputchoises.Count > 0) {
							DrawText ("Select Quest?", 60, talkinputtop, normaltext, Color.Black, Color.DarkGray, 3);
							// Quest choices fill a grid three buttons wide, with columns 1.5
							// button widths apart. For example, choice 4 lands in column 1, row 1.
							// Each button's rectangle is saved on its InputLIne.
							foreach (InputLIne lineinput in App.Game1.FormTalk.inputchoises) {
								int posx = nl % 3;
								int posy2 = nl / 3 ;
								int tposx = (int)(talk_blank.Width*ratio*buttonscale*1.5) * posx;
								int tposy = ((int)(talk_blank.Height * ratio * buttonscale * 1.0)*posy2) + (int)(normaltext.LineSpacing*1.0);
								spriteBatch.Draw (
									talk_blank, new Rectangle (70 + tposx + tspace, talkinputtop + tposy, (int)(talk_blank.Width*ratio*buttonscale), (int)(talk_blank.Height*ratio*buttonscale)),
									Color.White);
								spriteBatch.DrawString (
									largetext, lineinput.text,
									new Vector2 (105 + tposx + tspace, talkinputtop + tposy + talkspace + toffsety),
									Color.Black);
								lineinput.rect = new Rectangle (
									70 + tposx + tspace, talkinputtop + tposy, 
									(int)(talk_blank.Width * ratio * buttonscale), 
									(int)(talk_blank.Height * ratio * buttonscale));
								nl++;
							}
						}
					} 

					// bextra is the close button's right margin, smaller on narrow screens.
					int bextra = 80;
					if (screenwidth < 490) {
						bextra = 50;
					}

					byeformbottom = byeformtop + (int)(sizeref.Height * bottomiconscale);
					byeformleft = screenwidth - bextra - ((int)(sizeref.Width * bottomiconscale));
					byeformright = byeformleft + ((int)(sizeref.Width * bottomiconscale));
					spriteBatch.Draw (
						end_sign, new Rectangle (
							byeformleft,
							byeformtop,
							(int)(sizeref.Width * bottomiconscale / (1.3f)),
							(int)(sizeref.Height * bottomiconscale / (1.3f))),
						Color.White);
				}
			}
		}

		/// <summary>
		/// Draws the shop box and caption, then one page of items starting at startindex, each with
		/// name, price, coin icon, buy or sell button and picture, and finally the close button.
		/// </summary>
		public void drawShop()
		{
			lock (App.Game1.FormShop) 
			{
				if (App.Game1.FormShop.visible) 
				{
					textshowing = true;
					TFormShop fs = App.Game1.FormShop;

					int bextra = 80;
					int tspace = 0;
					int listtop = 258;
					int itemlimit = fs.maxshowcount;
					int texty = talkformtop;
					texty += 30;
					int extraoffset = 70;
					int talkspace = 10;
					int ctalkwidth = talkwidth;
					int startx = 45;

					// Layout tiers: above 1079 px the offsets scale with screen width. Below 490
					// px the list starts higher, two more items fit, and the box is wider and
					// further left.
					if (screenwidth > 1079) {
						tspace = 30;
						bextra = (bextra * screenwidth) / 1080;
						extraoffset = (int)((120f * screenwidth) / 1080);
						texty += (90 * screenwidth) / 1080;
						listtop += (120 * screenwidth) / 1080;
					} else if(screenwidth > 719) {
						texty += 30;
						tspace += 5;
						talkspace += 5;
					} else if(screenwidth<490) {
						bextra = 40;
						listtop = 210;
						itemlimit += 2;
						tspace = 155;
						startx = 25;
						ctalkwidth += 25;
						talkspace = 6;
					}

					drawMenuBox (startx, texty, startx + ctalkwidth, texty + shopformheight, true);

					spriteBatch.DrawString (
						normaltext, fs.caption,
						new Vector2 (startx + 50, texty + talkspace),
						Color.Black);

					drawMenuBox (startx, texty, startx + ctalkwidth, texty + bextra, false);

					// The page shows items from start up to min(count, start + itemlimit). For
					// example, limit 5, start 3 and 20 items show indices 3 to 7.
					int start = fs.startindex;
					int end = fs.InventoryGrid.Count;
					if (end - start + 1 > itemlimit) {
						end = itemlimit + start;
					}

					int index = 0;
					// fs.clearRect() runs before the loop, and the loop then assigns item.rect
					// only for items whose button it draws.
					fs.clearRect ();
					for (int i = start; i < end; i++) 
					{
						ShopItem item = fs.InventoryGrid [i];
						// Each item takes two rows (name, then price) plus two spacers. For
						// example, with spacing 30 and spacer 5, item 2 sits 140 px below listtop.
						int deltaypos = (normaltext.LineSpacing + TFormShop.shopitemspacer) * index*2;


						spriteBatch.DrawString (
							normaltext, item.name,
							new Vector2 (startx + 30, listtop + deltaypos),
							Color.Black);

						string pricetext = item.money + "";
				
						Vector2 pricesize = normaltext.MeasureString(pricetext);
						spriteBatch.DrawString (
							normaltext, pricetext,
							new Vector2 (startx + 30, (listtop + normaltext.LineSpacing + 4) + deltaypos),
							Color.Black);
						spriteBatch.Draw (
							icon_coin, new Rectangle (
								(int)(pricesize.X) + startx + 35, (listtop + normaltext.LineSpacing + 9) + deltaypos,
								(int)(32*bottomiconscale),
								(int)(32*bottomiconscale)
							),
							Color.White);

						int xbutton = startx + ctalkwidth - extraoffset - 50 - ((int)(shop_buy.Width*bottomiconscale));
						int ytext = listtop + 35 + deltaypos;
						// ButBuyVisible chooses the buy or sell texture, and the button and its
						// rect appear only when BuyerMoney covers item.money. The sell button uses
						// shop_buy's size.
						if (fs.ButBuyVisible) {
							if (fs.BuyerMoney >= item.money) {
								spriteBatch.Draw (
									shop_buy,
									new Rectangle (xbutton,
										ytext - 30,
										(int)(shop_buy.Width * bottomiconscale),
										(int)(shop_buy.Height * bottomiconscale)),
									Color.White);
								item.rect = new Rectangle (xbutton,
									ytext - 30,
									(int)(shop_buy.Width*bottomiconscale),
									(int)(shop_buy.Height*bottomiconscale));
							}
						} else {

							if (fs.BuyerMoney >= item.money) {
								spriteBatch.Draw (
									shop_sell,
									new Rectangle (xbutton,
										ytext - 30,
										(int)(shop_buy.Width*bottomiconscale),
										(int)(shop_buy.Height*bottomiconscale)),
									Color.White);
								item.rect = new Rectangle (xbutton,
									ytext - 30,
									(int)(shop_buy.Width * bottomiconscale),
									(int)(shop_buy.Height * bottomiconscale));
							}
						}

						// The item picture sits near the right edge over a gray
						// selected-background tile, and is grayed when the buyer cannot afford it.
						int y = listtop + deltaypos + (int)(2 * bottomiconscale);
						int x = 5 + ctalkwidth - extraoffset;
						spriteBatch.Draw (
							foreground,
							new Rectangle (x, y, spritesize + 5, spritesize + 5),
							getPicture (TElement.PICTURE_SELECTEDBACKGROUND),
							Color.Gray);

						if (fs.BuyerMoney >= item.money) {
							spriteBatch.Draw (
								foreground,
								new Rectangle (x, y, spritesize + 5, spritesize + 5),
								getPicture (item.picture),
								Color.White);
						} else {
							spriteBatch.Draw (
								foreground,
								new Rectangle (x, y, spritesize + 5, spritesize + 5),
								getPicture (item.picture),
								Color.Gray);
						}
						index++;
					}

					// The close button is drawn at 65% scale near the bottom right of the shop
					// box. Its top offset uses end_sign's width, and its bounds are stored in the
					// byeform fields.
					byeformtop = texty + shopformheight - (int)((end_sign.Width * bottomiconscale * 0.65f)) - (int)((15 * bottomiconscale));
					byeformleft = screenwidth - (int)((145f * bottomiconscale));
					byeformbottom = byeformtop + (int)(end_sign.Height * bottomiconscale * 0.65f);
					byeformright = byeformleft + (int)(end_sign.Width * bottomiconscale * 0.65f);
					spriteBatch.Draw (
						end_sign, new Rectangle (
							byeformleft,
							byeformtop,
							(int)(end_sign.Width * bottomiconscale * 0.65f),
							(int)(end_sign.Height * bottomiconscale * 0.65f)),
						Color.White);
				}
			}
		}
	}
}
