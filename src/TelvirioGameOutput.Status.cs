/*
 * Draws the in-game overlay screens: the status or help page with a scaled map of explored tiles,
 * the death and exit dialogs, the top HUD with its message list, and the picked-item row. showInfo
 * and drawStatus read shared player, area and echo-text state, locking each list or object while
 * they iterate or change it. drawStatus also pushes a message for the current connection state
 * onto echotexts before drawing that list. The two getters at the end return command fields under
 * commandobjectlock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Android.OS;

namespace JalsaTor {
	public partial class TelvirioGameOutput : Game {

		/// <summary>
		/// Does nothing for the status page unless a page is chosen and the player exists, but the
		/// picked-item row at the end is drawn on every call. The STATUS page stacks label/value
		/// rows, then fits a map of the seen cells into the space left below them.
		/// </summary>
		public void showInfo () {

			Player player = App.Game1.player;


			if (getIsShowingtatusPage () != InfoState.NONE && player != null && player.exists) {

				// The help page is one image stretched to screen size, starting 120 px above
				// talkformtop.
				if (getIsShowingtatusPage () == InfoState.HELP) {
					spriteBatch.Draw (help, new Rectangle (0, talkformtop - 120, screenwidth, screenheight), Color.White);
				} else if (getIsShowingtatusPage () == InfoState.STATUS) {

					spriteBatch.Draw (emptyscroll, new Rectangle (0, talkformtop - 120,
						                                              screenwidth, screenheight), Color.White);
					spriteBatch.Draw (icon_help, helprectangle, Color.White);



					// Rows start three line heights below talkformtop + ytop. Widths over 1023
					// move the value column to x=400 and the picture down to 80. Widths under 600
					// use 200, and 601 to 1023 use 350. A width of exactly 600 keeps 300.
					int linespace = 3;
					int keyxpos = 300;
					int ypos = 40;
					if (screenwidth > 1023) {
						keyxpos = 400;
						ypos = 80;
					} else if (screenwidth < 600) {
						keyxpos = 200;
					} else if (screenwidth > 600) {
						linespace = 3;
						keyxpos = 350;
					}

					// The picture is looked up by the player's surround key and is skipped when
					// absent. It is drawn at its natural size, centred horizontally.
					if (timepictures.ContainsKey (player.surround)) {
						Texture2D surroundpic = timepictures [player.surround];
							spriteBatch.Draw (surroundpic, new Rectangle (screenwidth / 2 - surroundpic.Width / 2,
								talkformtop + ypos, surroundpic.Width, surroundpic.Height), Color.White);
					}
					int ytop = 60;
					// Each row draws a gray label at x=100 and a black value at keyxpos, both at
					// talkformtop + ytop + linespace line heights. Bumping linespace after each
					// row moves the next row down one line.
					spriteBatch.DrawString (normaltext, "Name", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.personname, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;

					spriteBatch.DrawString (normaltext, "Date", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.datetime, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;

					spriteBatch.DrawString (normaltext, "Food", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.food, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;

					spriteBatch.DrawString (normaltext, "Level", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.getLevel () + "/" + player.levelname + "/" + player.moralname, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					// Incrementing twice leaves an empty line between Level and Deaths.
					linespace++;linespace++;
					spriteBatch.DrawString (normaltext, "Deaths", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, "" + Player.deaths, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;
					spriteBatch.DrawString (normaltext, "Total Exp.", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, "" + Player.totalexperience, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;
					spriteBatch.DrawString (normaltext, "Tot. PlayTime", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, Player.totalplaytimetext ?? "", new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);


					linespace++;
					spriteBatch.DrawString (normaltext, "Strength", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.str, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;
					spriteBatch.DrawString (normaltext, "Dexterity", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.dex, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;
					spriteBatch.DrawString (normaltext, "Intelligence", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.intelligence, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);

					linespace++;
					spriteBatch.DrawString (normaltext, "Wisdom", new Vector2 (100, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Gray);
					spriteBatch.DrawString (normaltext, player.wis, new Vector2 (keyxpos, talkformtop + ytop + linespace * normaltext.LineSpacing), Color.Black);
					// Skipping three lines leaves room for the map title above the map.
					linespace+=3;

					Color ch =  Color.White;
					// yp and xp are negated offsets: a cell is drawn at cellIndex*size - xp, so
					// the map's top edge is at -yp and xp = -50 gives a 50 px left margin.
					int yp = -(talkformtop + ytop + linespace * normaltext.LineSpacing);
					int xp = -50;

					int seenareawidth = (mainarea.maxseenx - mainarea.minseenx) + 1;
					int seenareaheight = (mainarea.maxseeny - mainarea.minseeny) + 1;

					// Both sizes use integer division before the float store. Example: width 800
					// gives 800-100=700; 700/20 seen columns gives 35 px per cell. Height uses
					// whatever is left below the map top, minus 10.
					float pictursewidth = (screenwidth + xp * 2) / seenareawidth;
					float pictureseheight = (screenheight + yp - 10)/seenareaheight;

					if (mainarea.DisplayName != null) {
						string text = "Map of " + mainarea.DisplayName;
						int xpos = (int)(screenwidth / 2 - normaltext.MeasureString(text).X / 2);
						// The title is centred and placed one line plus 10 px above the map's top
						// edge.
						DrawText (text, xpos, -yp - normaltext.LineSpacing - 10, normaltext, Color.White, Color.Black, 3);

					}

					// The smaller of the width-fit and height-fit sizes keeps the map
					// square-celled and on screen.
					int picturesize = (int) Math.Floor(pictursewidth);

					if (pictureseheight < pictursewidth) {
						picturesize =  (int) Math.Floor(pictureseheight);
						// When height limits the size, the map is centred horizontally. Example:
						// 800 px wide, 20 cells of 25 px is 500, so xp = -150 and the map spans
						// 150 to 650.
						xp = -((screenwidth - seenareawidth * picturesize) / 2);

					}

			// The end_sign is scaled by bottomiconscale*0.65 and placed 1.25 times its own size
			// away from the right and bottom edges.
			spriteBatch.Draw (end_sign, new Rectangle ((int)(screenwidth - (int)(end_sign.Width * bottomiconscale* 0.65f)*1.25), (int)(screenheight - (int)(end_sign.Height* bottomiconscale * 0.65f)*1.25), (int)(end_sign.Width* bottomiconscale * 0.65f), (int)(end_sign.Height* bottomiconscale * 0.65f)),
				Color.White);

					// Only cells in the seen bounding box are visited, and only those marked 1 in
					// groundXYSeen are drawn. That array is indexed row-major as x + y*width.
					for (int y = mainarea.minseeny; y <= mainarea.maxseeny; y++)
						for (int x = mainarea.minseenx; x <= mainarea.maxseenx; x++) {
							// Only Java.Lang.Exception is caught and its stack trace printed;
							// other exceptions leave the method.
							try {
								if (mainarea.groundXYSeen [x + y * mainarea.getWidth ()] == 1) {
								List<TPicture> tlist = mainarea.getDP (x, y);
									if (tlist != null) {
										// The tile list is held locked while enumerated, so code
										// that locks the same list cannot change it mid-loop.
										// Tiles draw in list order, later ones over earlier.
										lock (tlist) {
											foreach (TPicture pp in tlist) {
										ch = Color.White;
												//blasewalls are shown small
												if (!pp.mask) {
													// Non-mask tiles come from the background sheet.
													// Opaque masks come from the foreground sheet at
													// full colour, and transparent masks from foreground
													// at half alpha.
													spriteBatch.Draw (background, new Rectangle ((x - mainarea.minseenx) * picturesize - xp, (y - mainarea.minseeny) * picturesize - yp, picturesize, picturesize), getPicture (pp.picture), ch);
												//masks
												} else if (!pp.trans) {
													spriteBatch.Draw (foreground, new Rectangle ((x - mainarea.minseenx) * picturesize - xp, (y - mainarea.minseeny) * picturesize - yp, picturesize, picturesize), getPicture (pp.picture), ch);
												//transparent pictures like trees and actors
												} else {
													spriteBatch.Draw (foreground, new Rectangle ((x - mainarea.minseenx) * picturesize - xp, (y - mainarea.minseeny) * picturesize - yp, picturesize, picturesize), getPicture (pp.picture), (ch)*0.5f);
												}

											}
										}
								}
							}
						} catch (Java.Lang.Exception e) {
								System.Console.Write (e.StackTrace);
						}

						}
					//player 
					Point playerpos = playerXY ();
					// The marker defaults to two cells before the seen minimum. It moves to the
					// player's coordinate once that coordinate reaches the minimum. Beyond the
					// maximum it is pinned two cells past it, so an off-map player shows just
					// outside the edge.
					int xx2 = mainarea.minseenx-2;
					int yy2 = mainarea.minseeny-2;
					int pposx = playerpos.X;
					int pposy = playerpos.Y;

					if (pposx >= mainarea.minseenx && xx2 <= mainarea.maxseenx) {
						xx2 = pposx;
					}

					if (pposy >= mainarea.minseeny && yy2 <= mainarea.minseeny) {
						yy2 = pposy;
					}

					if (pposx > mainarea.maxseenx) {
						xx2 = mainarea.maxseenx+2;
					}

					if (pposy > mainarea.maxseeny) {
						yy2 = mainarea.maxseeny+2;
					}
					// The marker size comes from the target texture height, not torso. It is drawn
					// one cell up and left of its cell, with alpha mAlphaValue clamped to 0..255.
					int shw = (int)(target.Height * displaySizeCoef * bottomiconscale / 2);
					spriteBatch.Draw (torso, new Rectangle ((xx2 - mainarea.minseenx) * picturesize - xp - picturesize, (yy2 - mainarea.minseeny) * picturesize - yp - picturesize, shw, shw), new Color(255, 255, 255, Microsoft.Xna.Framework.MathHelper.Clamp(mAlphaValue, 0, 255)));

					// When the compass is on for this area, a frame is drawn 5 px outside the map.
					// The route's current point gets the same clamping as the player marker, so
					// currentpoint must have a value here.
					if (GamePage.gameGuide.IsCompassShowing (mainarea.filename)) {
						drawMenuBox (-xp - 5, -yp - 5, seenareawidth * picturesize - xp+ 5, seenareaheight * picturesize - yp + 5, false);

						int xx3 = mainarea.minseenx-2;
					int yy3 = mainarea.minseeny-2;
					int pposx2 = GamePage.gameGuide.currentroute.currentpoint.Value.x;
					int pposy2 = GamePage.gameGuide.currentroute.currentpoint.Value.y;

					if (pposx2 >= mainarea.minseenx && xx3 <= mainarea.maxseenx) {
						xx3 = pposx2;
					}

					if (pposy2 >= mainarea.minseeny && yy3 <= mainarea.minseeny) {
						yy3 = pposy2;
					}

					if (pposx2 > mainarea.maxseenx) {
						xx3 = mainarea.maxseenx+2;
					}

					if (pposy2 > mainarea.maxseeny) {
						yy3 = mainarea.maxseeny+2;
					}
						int shw2 = (int)(target.Height * displaySizeCoef * bottomiconscale / 2);
						spriteBatch.Draw (target, new Rectangle ((xx3 - mainarea.minseenx) * picturesize - xp - picturesize, (yy3 - mainarea.minseeny) * picturesize - yp - picturesize, 
							shw2, shw2),
							new Color(255, 255, 255, Microsoft.Xna.Framework.MathHelper.Clamp(mAlphaValue, 0, 255)));
					}

				}
			}


			// The list is locked while counted and iterated, so the layout width matches the items
			// drawn.
			lock (Player.pickitems) {
				Vector2 textsize = normaltext.MeasureString ("as");
				//drawa player pick item sprites 
				int ps = 0;
				int yps1 = this.echotexttoppos + 5;
				int pspritesize = spritesize * 2;
				// Sprites are twice spritesize and right-aligned 5 px from the edge. Example:
				// width 800, spritesize 32, 3 items gives 800-192-5=603, so sprites sit at 603,
				// 667 and 731.
				int pxps1 = this.screenwidth  - Player.pickitems.Count *pspritesize - 5 ;
				foreach (PickItem r in Player.pickitems) {
					int xps = pxps1 + (ps) * pspritesize;
					spriteBatch.Draw (foreground, new Rectangle (xps, yps1, pspritesize, pspritesize), getPicture (TElement.PICTURE_SELECTEDBACKGROUND), Color.Gray);
					spriteBatch.Draw (foreground, new Rectangle (xps, yps1, pspritesize, pspritesize), getPicture (r.picture), Color.White);
					textsize = normaltext.MeasureString (r.name);
					// Each name ends 10 px left of its sprite's right edge and sits ps lines
					// higher than the first, so names stack upward.
					int xps2 = (int)(xps - textsize.X + pspritesize - 10);
					int yps2 = yps1 - normaltext.LineSpacing * ps - 10;
					// guiderectangle is overwritten on every pass, so it ends as the last item's
					// label box.
					guiderectangle = new Rectangle (xps2 - 2, yps2 - 2, (int)(textsize.X + 2), (int)(textsize.Y + 2));
					// The label backing is Chocolate at 0.64 alpha (0.8 * 0.8).
					spriteBatch.Draw (whitepixel_, guiderectangle, (Color.Chocolate) * 0.8f * 0.8f );
					DrawText (r.name, xps2, yps2, normaltext, Color.White, Color.Black, 2);
					ps++;
				}
				}
			}

		/// <summary>
		/// The panel starts a quarter down the screen and is 60% of its height. The OK sign is
		/// drawn at the died_ok rectangle.
		/// </summary>
		public void drawDiedOk () {

			int ypos = screenheight/4;
			int height = (int)(screenheight*0.6f);

			spriteBatch.Draw (talk_sign, new Rectangle (25, ypos,
				screenwidth-50, height), Color.Gray);

			spriteBatch.Draw (ok_sign, died_ok,
				Color.White * 0.65f);


			string text = "Game over - you have died";
			// Clears showgetcoordinates every time this dialog is drawn.
			showgetcoordinates = false;
			string ctext = "Reason: " + Player.getKillReason ();
			// A finished tutorial replaces the death title and blanks the reason line.
			if (Player.tutorialfinished) {
				text = "Great! - tutorial finished";
				ctext = "";
			}
			int ttoppadding = 38;
			int tXpadding = 80;
			// Screens narrower than 768 move the title down and left; the reason line always
			// starts at x=80.
			if (screenwidth < 768) {
				ttoppadding = 48;
				tXpadding =  39;
			}
			DrawText (text, tXpadding  , ypos + ttoppadding, largetext, Color.Black, Color.DarkGray, 4);
			DrawText (ctext, 80  , ypos + ttoppadding + (int)(largetext.LineSpacing * 1.5), normaltext, Color.Black, Color.DarkGray, 4);
		}

		/**
		 * Player say that he wan to exit
		 * */
		public void drawExit () {

			// The panel starts a third down the screen and is 30% of its height. OK and cancel are
			// drawn at exit_ok and exit_cancel.
			int ypos = screenheight/3;
			int height = (int)(screenheight*0.3f);

			spriteBatch.Draw (talk_sign, new Rectangle (25, ypos,
				screenwidth-50, height), Color.Beige);

			spriteBatch.Draw (ok_sign, exit_ok,
				Color.White * 0.65f);

			spriteBatch.Draw (cancel_sign, exit_cancel,
				Color.White * 0.65f);
		
			string text = "Stop playing?";
			int ltop = 38;
			if (screenwidth < 1024) {
				ltop = 48;
			}
			// The title is centred on the screen using the large font's measured width.
			int xpos = (int)(screenwidth /2-largetext.MeasureString (text).X/2);
			DrawText (text, xpos , ypos + ltop, largetext, Color.Black, Color.DarkGray, 4);

			// The two resume lines appear only in the playing state, stacked under the title.
			if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING) {
				text = "When you come back " ;
				string text2 = "you start from the same place" ;
				DrawText (text, 80, ypos + ltop + (int)(largetext.LineSpacing * 1.5), normaltext, Color.Black, Color.DarkGray, 4);
				DrawText (text2, 80, ypos + ltop + (int)(largetext.LineSpacing * 1.5 +normaltext.LineSpacing), normaltext, Color.Black, Color.DarkGray, 4);
			}
			// The frame matches the panel: x from 25 to screenwidth-25, y from ypos to
			// ypos+height.
			drawMenuBox (25 , ypos, 25+(screenwidth-50), ypos + height, false); 

		}
		public void drawSign(int xpos, int ypos, int width, int height)
		{
			int numOfdr = 1 ;
			// The count is height divided by texture height plus one, each copy full texture
			// height, so the stack covers at least height. Example: height 250, texture 100 gives
			// 3 copies covering 300.
			numOfdr = height / talk_sign.Height + 1;
			for (int ds = 0; ds < numOfdr ; ds++) {
				spriteBatch.Draw (talk_sign, new Rectangle (xpos, ypos + talk_sign.Height*ds,
					width, talk_sign.Height), Color.White);
			}
		}

		/*
		 * Status of game. Show Echo texsts and game state
		 */
		public void drawStatus () {

			// Outside the playing state each frame maps the state to a message, falling back to
			// the state's number. A new message is added only when it differs from the current
			// first entry, so repeated frames add nothing.
			if (App.Game1.getGameState () != GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING) {
				textshowing = true;
				lock (echotexts) {
					String ecotext;
					if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININASPLAYER) {
						ecotext = "Entering to Talaria...";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININ_CREATEACCOUNT) {
						ecotext = "Creating a new account";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LISTPLAYER) {
						ecotext = "Asking character list";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININ) {
						ecotext = "Logging in to Talaria";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_USERCLOSING) {
						ecotext = "Leaving Talaria";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_APPSTARTED) {
						ecotext = "";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_CREATEPLAYERLOADLIST) {
						ecotext = "Getting Available characters";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININFAILEDNOACCOUNT) {
						ecotext = "Account doesn't exists";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_CREATEPLAYCER_ASKINTOBECREATED) {
						ecotext = "Creating you player character";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER) {
						ecotext = "Selecting you player character";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGINTOGAMESERVER) {
						ecotext = "Connecting to Telvirio Worlds";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_CREATEPLAYERCREATEPLAYER_OK) {
						ecotext = "Player created";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING) {
						ecotext = "Loading player";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_LOGGININFAILEDACCOUNTPASSWORD) {
						ecotext = "Sorry authentication failed. Starting a new player.";
					} else if (App.Game1.getGameState () == GamePage.GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED) {
						ecotext = "Ending game";
					} else {	
						ecotext = "" + App.Game1.getGameState ();
					}
					if (echotexts.Count == 0 || !echotexts [0].Equals (ecotext)) {
						// Inserting at index 0 puts the newest message first, which is drawn at
						// the top of the list.
						echotexts.Insert (0, ecotext);
					}
				}
			}

			Player player = App.Game1.player;

			// Rows are pushed below the ad height scaled by displaySizeCoef. Screens narrower than
			// 490 take back 30 px when the ad is taller than 30.
			int adHeight = (int)(App._App.getAdHeight () * displaySizeCoef);
			if (adHeight > 30 && screenwidth < 490) {
				adHeight -= 30;
			}

			if (player != null && player.exists ) {

			lock (player) {

					int columns = background.Width / imagesize;
						spriteBatch.DrawString (normaltext, "Exp " + player.exp, new Vector2 (10, 10 + adHeight), Color.White);
						spriteBatch.DrawString (normaltext, "Lvl " + player.getLevel (), new Vector2 (10, 10 + normaltext.LineSpacing + adHeight), Color.White);

					lock (App.Game1.player) {
						// timer holds an absolute DateTime tick value (100 ns units); once passed
						// it is zeroed and the stopwatch disappears.
						if (App.Game1.player.timer < System.DateTime.UtcNow.Ticks) {
							App.Game1.player.timer = 0;
						}
						if (App.Game1.player.timer != 0) {

							spriteBatch.Draw (stopwatch, new Rectangle ((int)(10*2f*wicomilscale), 10+normaltext.LineSpacing *2 + adHeight, (int)(stopwatch.Width*wicomilscale), (int)(stopwatch.Height * wicomilscale)), Color.White);
						// Integer division of the remaining ticks runs before the cast, so
						// Math.Round sees a whole number. Example: 43,000,000 ticks left gives
						// seconds 43,000,000/10,000,000=4 and tenths (43,000,000/1,000,000)%10=3.
						int tenths = (int)Math.Round((float)((App.Game1.player.timer - System.DateTime.UtcNow.Ticks) / 1000000)) % 10;
						int seconds = (int)Math.Round((float)((App.Game1.player.timer - System.DateTime.UtcNow.Ticks) / 10000000));
						Vector2 tw = normaltext.MeasureString ("1");

						String msg = "" + seconds;
						// A tenths digit is added only under five seconds, so 4.3 shows but 12
						// does not.
						if (seconds < 5) {
							msg += "."+tenths;
						}
						DrawText (msg, (int)((30+stopwatch.Width)*wicomilscale), (int)(10+adHeight + normaltext.LineSpacing *2 + stopwatch.Height *wicomilscale/2 - tw.Y /2), largetext, Color.Yellow, Color.Silver, 2);
						// The event text starts after the count's width plus two extra characters
						// of padding.
						tw = normaltext.MeasureString (msg+"__");
						DrawText (" "+App.Game1.player.eventtext, (int)((30+stopwatch.Width)*wicomilscale+tw.X), (int)(10+adHeight + normaltext.LineSpacing *2 + stopwatch.Height *wicomilscale/2 - tw.Y /2), largetext, Color.DarkGray , Color.Silver, 2);
					}
				}
				
			
					// HP, MP and AC values are right-aligned 20 px from the edge. Their 32 px
					// icons start 55*bottomiconscale px left of the value's start.
					Vector2 ew = normaltext.MeasureString (player.hp);

						spriteBatch.Draw (icon_heart, new Rectangle ((int)(screenwidth - 55f*bottomiconscale - ew.X), 10 + adHeight, (int)(32*bottomiconscale), (int)(32 * bottomiconscale)),
							Color.White);


						spriteBatch.DrawString (normaltext, player.hp, new Vector2 (screenwidth - 20 - ew.X, 10 + adHeight), Color.White);

						ew = normaltext.MeasureString (player.mp);

						spriteBatch.Draw (icon_magic, new Rectangle ((int)(screenwidth - 55f*bottomiconscale - ew.X), 10 + normaltext.LineSpacing + adHeight, (int)(32*bottomiconscale), (int)(32 * bottomiconscale)),
							Color.White);

						spriteBatch.DrawString (normaltext, player.mp, new Vector2 (screenwidth - 20 - ew.X, 10 + normaltext.LineSpacing + adHeight), Color.White);
					
					int scale = 1;

					// Screens wider than 1079 double the scale factor in statusrect's left edge
					// and height.
					if (screenwidth > 1079) {
						scale = 2;
					}
					statusrect = new Rectangle (screenwidth - 20 - (int)normaltext.MeasureString (player.hp).X * scale, adHeight, screenwidth, normaltext.LineSpacing + 30 * scale + adHeight);

					int l = (int)(screenwidth * 0.3);
					// The icon is tile 261 of a sheet with columns tiles per row. Example: with 16
					// columns, row 16 and column 261-256=5 give a source at (5*imagesize,
					// 16*imagesize).
					int row = (261) / columns;
					int column = (261) - row * columns;

					//ac and armor
					ew = normaltext.MeasureString (player.ac);
					Rectangle pictsrc = new Rectangle (imagesize*column, imagesize*row, imagesize, imagesize);

						spriteBatch.Draw (foreground, new Rectangle ((int)(screenwidth - (int)(55*bottomiconscale) - ew.X), (10 + normaltext.LineSpacing *2 + adHeight), (int)(32*bottomiconscale), (int)(32 * bottomiconscale)),
						pictsrc, Color.White);

						spriteBatch.DrawString (normaltext, player.ac, new Vector2 (screenwidth - 20 - ew.X, (10 + normaltext.LineSpacing *2+ adHeight)), Color.White);


					


						// The coin icon plus money text is centred as a group. The text starts
						// 36*leftmenuscale px after the icon.
						l = (int)((screenwidth - 32 * leftmenuscale - normaltext.MeasureString (player.money).X)*0.5);

						spriteBatch.Draw (icon_coin, new Rectangle (l, (10 + adHeight), (int)(32 * leftmenuscale), (int)(32 * leftmenuscale)),
							Color.White);
						spriteBatch.DrawString (normaltext, player.money, new Vector2 (l + 36*leftmenuscale, (10 + adHeight)), Color.White);

					// The area name is centred one line below the top row of the HUD.
					if (mainarea.DisplayName != null) {
						int xpos = (int)(screenwidth / 2 - normaltext.MeasureString (mainarea.DisplayName).X / 2);
						DrawText (mainarea.DisplayName, xpos, 10 + normaltext.LineSpacing + 10 + adHeight, normaltext, Color.White, Color.Silver, 2);
					}

				}

			}

			Color ec = Color.DarkGray;

			// All echo texts are drawn from echotexttoppos downward, one line each, in every game
			// state.
			lock (echotexts) {
				int ecy = echotexttoppos;
				foreach (string echotext in echotexts) {
					DrawText (echotext, 10, ecy, normaltext, ec, Color.Black, 4);
					ecy += normaltext.LineSpacing;
				}
			}
		}

		/// <summary>
		/// Returns an empty string when no commands are set, otherwise the commands uppercased. The
		/// lock pairs with code that changes fcommands under commandobjectlock.
		/// </summary>
		public String getActionCommands() {
			lock (commandobjectlock) {
				if (fcommands == null) {
					return "";
				}
				return fcommands.ToUpper();
			}
		}

		/// <summary>
		/// Returns the field as stored, null included, read under the same lock as the commands.
		/// </summary>
		public String getCommandObjectName() {
			lock (commandobjectlock) {
				return fcommandobjectname;
			}
		}


	}
}
