/*
 * Runs one frame of the game's update logic. It first sets the frame rate from how long ago the
 * user last touched the screen and steps a fade animation. It then handles Back, watches how long
 * the client has waited for a server reply and interpolates map scrolling between rounds. Last, it
 * drains all pending touch gestures, plus any queued hold event, and routes each one by game state
 * and visible dialog into server command strings or local UI state. Screen position is shared
 * through lockscreenpos, the idle timer through a lastusertime lock, and a pending hold through
 * App.Game1.holdevent.
 */
using System;
using Android.OS;
using Java.Lang;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Exception = System.Exception;

namespace JalsaTor
{
    public partial class TelvirioGameOutput
    {
        /// <summary>
        /// The whole body runs inside one try block that catches only Java.Lang.Exception. A caught
        /// exception prints its stack trace and ends input handling for this frame. playWavs and
        /// base.Update still run after it, but other exception types pass straight out of the
        /// method.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            try
            {
                // Reads the last-touch timestamp under its lock. The gesture loop below stamps
                // lastusertime under a lock on every gesture, which is what lets the frame rate
                // return to 60 fps on the next frame after a touch.
                lock (App._game.lastusertimelock)
                {
                    {

                        // DateTime ticks are 100 ns each, so 1e8 * 6 = 6e8 ticks = 60 seconds.
                        // After a minute without touch input the game runs at a slow rate;
                        // otherwise it runs at the usual 60 frames per second.
                        if (DateTime.UtcNow.Ticks - App._game.lastusertime > (long)1e8 * 6)
                        {
                            // 1 / 6.6667 gives 0.15 s per frame, about 6.67 updates a second. The
                            // trailing "* 1" leaves the value unchanged.
                            TargetElapsedTime = TimeSpan.FromSeconds(1f / 6.6666666666666666666666666666667f * 1);
                        }
                        else
                        {
                            TargetElapsedTime = TimeSpan.FromSeconds(1f / 60f);
                        }
                    }
                }
                GamePage.gameGuide.getCurrenItem();
                // The count of sprite tiles needed to cover the screen, plus one for a partly
                // visible tile. For example, with integer sizes a width of 1080 and a spritesize
                // of 100 give 10 + 1 = 11 columns.
                wx = (screenwidth / spritesize) + 1;
                wy = (screenheight / spritesize) + 1;
                // Counts down real elapsed time, so the fade steps at a fixed pace whatever the
                // current frame rate.
                mFadeDelay -= gameTime.ElapsedGameTime.TotalSeconds;
                if (mFadeDelay <= 0)
                {
                    // The fade steps every 0.035 s by mFadeIncrement. When alpha reaches or passes
                    // 0 or 255 the increment's sign flips, so alpha bounces between the two ends.
                    // It can overshoot an end by up to one increment before turning back.
                    mFadeDelay = 0.035;
                    mAlphaValue += mFadeIncrement;
                    if (mAlphaValue >= 255 || mAlphaValue <= 0)
                        mFadeIncrement *= -1;
                }
                mainarea.processText();
                Player.processPicItem();
                // The state is read once for the Back and latency checks. The gesture dispatch
                // below calls getGameState again, because handlers such as toMainScreen or
                // connectToGameServer can change the state partway through the frame.
                int state = App.Game1.getGameState();
                // Back arrives either as the gamepad Back button or as the flag reported by
                // getBackPressed.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || getBackPressed())
                {
                    // On the start screen, Back ends the app process at once.
                    if (state == GamePage.GAMESTATE_APPSTARTED)
                    {
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    }
                    else if (state != GamePage.GAMESTATE_USERCLOSING)
                    {
                        // While playing, Back closes the innermost open layer first: the command
                        // menu, then the status page. From help it goes back to status, then it
                        // closes the full inventory. If none of these is open, it toggles the exit
                        // confirmation dialog. During GAMESTATE_USERCLOSING, Back is ignored.
                        if (state == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING && App._game.getCommandMenu() != 0)
                        {
                            App._game.setCommandMenu(0);
                        }
                        else if (state == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING && App._game.getIsShowingtatusPage() == InfoState.STATUS)
                        {
                            App._game.setIsShowingtatusPage(InfoState.NONE);
                        }
                        else if (state == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING && App._game.getIsShowingtatusPage() == InfoState.HELP)
                        {
                            App._game.setIsShowingtatusPage(InfoState.STATUS);
                        }
                        else if (state == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING && App._game.fullinventoryshown)
                        {
                            App._game.inventorySwitch();
                        }
                        else
                        {
                            App._game.exitshown = !App._game.exitshown;
                        }
                    }
                }
                // Latency is tracked only while a reply is pending. Otherwise the connecting
                // indicator and the slow flag are cleared in the else branch.
                if (App.Game1.WaitingForReply())
                {
                    if (state == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING)
                    {
                        // 5000 * 1000 = 5e6 ticks = 0.5 s without any data from the server marks
                        // the connection as slow. This is computed only while in the playing
                        // state.
                        slowconnection = DateTime.UtcNow.Ticks - GamePage.lastreceived > 5000L * 1000L;
                        // 350 * 1000 * 1000 = 3.5e8 ticks = 35 seconds of silence during play
                        // counts as a lost connection.
                        if (DateTime.UtcNow.Ticks - GamePage.lastreceived > 350 * 1000L * 1000L)
                        {
                            // connectionerrorcatched latches the failure, so the telemetry event,
                            // the alert and the return to the main screen happen once. It is
                            // cleared again when Play is pressed on the start screen. The check is
                            // skipped while a debugger is attached, so pausing at breakpoints does
                            // not drop the session.
                            if (!System.Diagnostics.Debugger.IsAttached && !connectionerrorcatched)
                            {
                                connectionerrorcatched = true;
                                if (App.TelemetryClient_ != null)
                                {
                                    // The event name carries the host and port, so failures can be
                                    // grouped per server.
                                    App.TelemetryClient_.TrackEvent("PLAY_CONNECTION_HANGUP_35S_" + GamePage.host + "_" + GamePage.port);
                                }
                                App._App.ShowAlert("Sorry, connection to Talaria lost. Please try again little later!");
                                // Goes back to the main screen after the alert. The false argument
                                // differs from the true passed when the user confirms exit.
                                App.Game1.toMainScreen(false);
                            }
                        }
                    }
                    {
                        // In any state, 25 * 1000 * 1000 = 2.5e7 ticks = 2.5 s without data sets
                        // reconnecting, which drives the moving connecting marker below.
                        reconnecting = DateTime.UtcNow.Ticks - GamePage.lastreceived > 25 * 1000L * 1000L;
                        try
                        {
                            // Acts only on the falling edge, when the previous frame was
                            // reconnecting and this one is not, and then hides the connecting
                            // indicator.
                            if (reconnecting != lastreconnecting && !reconnecting)
                            {
                                showconnecting = false;
                            }
                        }
                        catch (Java.Lang.Exception ex)
                        {
                            Console.Write(ex.StackTrace);
                        }
                        // Stored for the edge test on the next frame.
                        lastreconnecting = reconnecting;
                        if (reconnecting)
                        {
                            // The marker advances 5 px per update, which is 300 px a second at 60
                            // fps. It wraps back to startconpos once it passes 100 px before the
                            // right edge. It resets to 0 as soon as data arrives again.
                            conpos += 5;
                            if (conpos > screenwidth - 100)
                            {
                                conpos = startconpos;
                            }
                        }
                        else
                        {
                            conpos = 0;
                        }

                    }
                }
                else
                {
                    // No reply is pending, so any connecting indicator left from a wait is hidden.
                    if (showconnecting)
                    {
                        try
                        {
                            showconnecting = false;
                        }
                        catch (Java.Lang.Exception ex)
                        {
                            Console.Write(ex.StackTrace);
                        }
                    }
                    slowconnection = false;
                }
                // While playing, the map scrolls smoothly from the previous tile position to the
                // new one over one round. A round lasts GamePage.roundtime / Player.speed ticks,
                // counted from updatedtltime.
                if (App.Game1.getGameState() == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING)
                {
                    // mainyposdelta is cleared every frame during play.
                    mainyposdelta = 0;
                    // Once the round time has passed, the screen snaps to the main area's tile
                    // origin and processingarea computes the next round. It uses the ground
                    // position shifted by the player's pending delta and the visual distance. If
                    // processingarea is null, the else branch keeps interpolating instead.
                    if (DateTime.UtcNow.Ticks - updatedtltime > GamePage.roundtime / Player.speed && processingarea != null)
                    {
                        // scrolling is false and screenmargin is 0 only on this settled frame.
                        // Every other path in this block sets the margin to 1.
                        scrolling = false;
                        screenmargin = 0;
                        lock (lockscreenpos)
                        {
                            // Both screen coordinates are written together under lockscreenpos, so
                            // a reader holding the same lock never sees one updated and the other
                            // stale.
                            leftscreenpos = (mainarealeft) * spritesize;
                            topscreenpos = (mainareatop) * spritesize;
                        }
                        processingarea.DelayedCalcRound(processingarea.GroundLeft + App.Game1.player.deltaxpos, processingarea.GroundTop + App.Game1.player.deltaypos, processingarea.SurroundVisualDistance);
                    }
                    else
                    {
                        scrolling = true;
                        // part is the fraction of the round that has passed, from 0 at the start
                        // toward 1 at the end. The offset (1 - part) * spritesize * tld starts one
                        // full tile step away and shrinks to zero. For example, with spritesize
                        // 64, tldx 1 and part 0.25, the offset is 48 px plus mainarealeft * 64.
                        float part = (float)(DateTime.UtcNow.Ticks - updatedtltime) / (GamePage.roundtime / Player.speed);
                        lock (lockscreenpos)
                        {
                            leftscreenpos = (int)((1 - part) * spritesize * tldx) + mainarealeft * spritesize;
                            topscreenpos = (int)((1 - part) * spritesize * tldy) + mainareatop * spritesize;
                        }
                        screenmargin = 1;
                    }
                }
                else
                {
                    screenmargin = 1;
                }

                // holdenabled marks that the current loop pass comes from the queued hold event
                // and not from a real gesture. For such a pass, the position is read from
                // holdevent.holdingpos.
                GestureSample gestureSample = default(GestureSample);
                bool holdenabled = false;

                // Drains every gesture queued this frame. The loop also runs for a pending hold
                // event, and because the condition is rechecked each pass, a hold queued by a tap
                // further down is handled in this same frame.
                while (TouchPanel.IsGestureAvailable || App.Game1.holdevent.handle)
                {
                    lock (lastusertimelock)
                    {
                        // Each gesture stamps the activity time that decides the frame rate at the
                        // top of Update.
                        lastusertime = DateTime.UtcNow.Ticks;
                    }
                    if (App.Game1.holdevent.handle)
                    {
                        // The hold is consumed once. The sample is reset to default, so its type
                        // is GestureType.None and its position is (0, 0). That default type does
                        // not match any of the Tap, drag or pinch tests below.
                        App.Game1.holdevent.handle = false;
                        gestureSample = default(GestureSample);
                        holdenabled = true;
                    }
                    else
                    {
                        gestureSample = TouchPanel.ReadGesture();
                    }
                    // notap starts true for each gesture. Opening the command menu by hold sets it
                    // false, and the tap test at the menu requires it to be true.
                    notap = true;
                    // Raw touch positions are scaled by displaySizeCoef into the same coordinate
                    // space as every rectangle and position tested below.
                    float clickx = gestureSample.Position.X * displaySizeCoef;
                    float clicky = gestureSample.Position.Y * displaySizeCoef;
                    // Only one handler runs per gesture, checked in this order: a tap on the guide
                    // text, the exit dialog, the died screen, player selection, character
                    // selection, the start screen, and finally in-game handling.
                    if (gestureSample.GestureType == GestureType.Tap && GamePage.gameGuide.guideTextShown() && guiderectangle.Contains(clickx, clicky))
                    {
                        draggingmove = false;
                        var ig = GamePage.gameGuide.getCurrenItem();
                        lock (ig)
                        {
                            if (ig != null)
                            {
                                // 1e6 * 4 = 4e6 ticks = 0.4 s. A guide item ignores taps until it
                                // has been shown that long, so a tap made just as it appears does
                                // not dismiss it.
                                if (DateTime.UtcNow.Ticks - ig.starttime > (long)1e6 * 4)
                                {
                                    // For a question item, OK runs selectedOK and then clears, and
                                    // the second button only clears. Taps elsewhere in the guide
                                    // leave the question showing. Plain guide text is cleared by
                                    // any tap in its rectangle.
                                    if (GamePage.gameGuide.GuestionShown())
                                    {
                                        if (guide_ok.Contains(clickx, clicky))
                                        {
                                            GamePage.gameGuide.selectedOK();
                                            GamePage.gameGuide.clearCurrent(GameGuide.SHOW_IMMEDIATLY);
                                        }
                                        if (guide_nok.Contains(clickx, clicky))
                                        {
                                            GamePage.gameGuide.clearCurrent(GameGuide.SHOW_IMMEDIATLY);
                                        }
                                    }
                                    else
                                    {
                                        GamePage.gameGuide.clearCurrent(GameGuide.SHOW_IMMEDIATLY);
                                    }
                                }
                            }
                        }
                    }
                    else
                        if (exitshown)
                    {
                        // The exit dialog reacts to any gesture type inside its buttons, not only
                        // taps. Confirm returns to the main screen, and cancel hides the dialog.
                        if (exit_ok.Contains(clickx, clicky))
                        {
                            App.Game1.toMainScreen(true);
                        }
                        else if (exit_cancel.Contains(clickx, clicky))
                        {
                            exitshown = false;
                        }
                    }
                    else
                        if (App.Game1.getGameState() == GamePage.GAMESTATE_SEIKKASERVERDISCONNECT_PLAYERDIED)
                    {
                        // After death, OK returns to the main screen and closes the client. If the
                        // tutorial is finished, autostart is set first. The start-screen branch
                        // then treats autostart as a press on Play at the next gesture it handles
                        // there.
                        if (died_ok.Contains(clickx, clicky))
                        {
                            bool tf = false;
                            // The tutorial flag is copied under its own lock, and the copy is used
                            // after the lock is released.
                            lock (Player.tutorialfinished_lock)
                            {
                                tf = Player.tutorialfinished;
                            }
                            if (tf)
                            {
                                App.Game1.autostart = true;
                            }
                            App.Game1.toMainScreen(false);
                            App.Game1.closeClient();
                        }
                    }
                    else if (App.Game1.getGameState() == GamePage.GAMESTATE_LISTINGPLAYERSOK_SELECTPLAYER)
                    {
                        // Player names are listed from y = 180 down, one per
                        // selectplayertextheight. For example, a tap at y = 260 with rows 40 high
                        // gives (260 - 180) / 40 = 2, the third name. An index past the end of the
                        // list is ignored.
                        if (gestureSample.GestureType == GestureType.Tap && clicky > 180)
                        {
                            int index = (int)(clicky - 180) / selectplayertextheight;
                            lock (App.Game1.players)
                            {
                                if (index < App.Game1.players.Count)
                                {
                                    // Sends the chosen name encoded by enstr, then switches to the
                                    // logging-in state. The list stays locked so the index cannot
                                    // go stale while it is read.
                                    App.Send("pl0" + GamePage.enstr(App.Game1.players[index]));
                                    App.Game1.setGameState(GamePage.GAMESTATE_LOGGININASPLAYER);
                                }
                            }
                        }
                    }
                    else if (App.Game1.getGameState() == GamePage.GAMESTATE_CREATEPLAYERCHOOSECHARACTER)
                    {
                        if (gestureSample.GestureType == GestureType.Tap && clicky > characterselectpos)
                        {
                            // Rows start at characterselectpos, one per
                            // selectercharactertextheight, worked out as for the player list. The
                            // chosen character's dir is passed with the stored player name and an
                            // empty third argument.
                            int index = (int)(clicky - characterselectpos) / selectercharactertextheight;
                            lock (App.Game1.players)
                            {
                                if (index < Player.characters.Count)
                                {
                                    string dir = Player.characters[index].dir;
                                    PlayerCreate(App.Game1.playername, dir, "");
                                }
                            }
                        }
                    }
                    else if (App.Game1.getGameState() == GamePage.GAMESTATE_APPSTARTED)
                    {
                        {
                            // autostart bypasses each tap and box test below, so a pending
                            // autostart starts a game on any gesture that reaches this branch.
                            if ((App.Game1.autostart || gestureSample.GestureType == GestureType.Tap))
                            {
                                if ((App.Game1.autostart || clickx > appstartedboxleft && clickx < appstertedboxright))
                                {
                                    if ((App.Game1.autostart || clicky > appstartedboxplaytop && clicky < appstartedboxplaybottom))
                                    {
                                        // Clears the lost-connection latch and records that the
                                        // start was automatic. It clears autostart so it fires
                                        // once, rebuilds the sprite size, resets the died flag and
                                        // old talk lines, and then connects.
                                        connectionerrorcatched = false;
                                        if (App.Game1.autostart)
                                        {
                                            App.Game1.autostarted = true;
                                        }
                                        App.Game1.autostart = false;
                                        initSPriteSize();
                                        App.Game1.setDied(false);
                                        App.Game1.FormTalk.clearLines();
                                        App.Game1.connectToGameServer();
                                    }
                                    else if (gestureSample.Position.Y * displaySizeCoef > appstartedboxsettingstop && clicky < appstartedboxsettingsbottom)
                                    {
                                        App._App.showAbout();
                                    }
                                }

                                // A tap on the buy banner, when buy buttons are shown, starts a
                                // purchase under productlock. Only a successful purchase sets the
                                // ad-free flag and saves the account.
                                if (gestureSample.GestureType == GestureType.Tap && buybannerrect.Contains(clickx, clicky) && App._App.showBuyButtons())
                                {
                                    lock (App.productlock)
                                    {
                                        if (PlayServices.Billing.Purchase("remove_ads"))
                                        {
                                            App.Game1.setaddsremoved4ever(true);
                                            App.Game1.saveAccount();
                                        }
                                    }
                                }
                            }
                            else if (gestureSample.GestureType == GestureType.FreeDrag)
                            {
                                // Before connecting, dragging pans the map. The delta is
                                // subtracted so the content follows the finger.
                                if (!App.Game1.connected)
                                {
                                    lock (lockscreenpos)
                                    {
                                        topscreenpos -= (int)(gestureSample.Delta.Y * displaySizeCoef);
                                        leftscreenpos -= (int)(gestureSample.Delta.X * displaySizeCoef);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // In game, the talk and shop dialogs are checked first. If either is
                        // visible, anyvisibleDialogs stops the gesture from also acting on the map
                        // below.
                        bool anyvisibleDialogs = false;
                        lock (App.Game1.FormTalk)
                        {
                            if (App.Game1.FormTalk.Visible)
                            {
                                anyvisibleDialogs = true;
                                // The bye button closes talk, sends the close string and stamps
                                // byeclosetime. The map ignores taps for 0.03 s after that, so the
                                // same touch does not also act on the map.
                                if (clickx > byeformleft && clickx < byeformright && clicky > byeformtop && clicky < byeformbottom)
                                {
                                    App.Send("tq 1");
                                    App.Game1.FormTalk.Visible = false;
                                    byeclosetime = DateTime.UtcNow.Ticks;
                                }
                                if (gestureSample.GestureType == GestureType.FreeDrag)
                                {
                                    // A talk drag must begin inside the talk box, which spans x
                                    // from 45 to 45 + talkwidth and the form's height. A drag
                                    // starting elsewhere sets dragerror, so its later samples are
                                    // ignored until DragComplete clears the flag.
                                    if (!draggintalk)
                                    {
                                        Vector2 pos = gestureSample.Position * displaySizeCoef;
                                        if (pos.X > 45 && pos.Y >= talkformtop && pos.X < 45 + talkwidth && pos.Y < (talkformtop + talkformheight))
                                        {
                                            draggintalk = true;
                                            talkdraglastpos = pos;
                                        }
                                        else
                                        {
                                            dragerror = true;
                                        }
                                    }
                                    else if (!dragerror)
                                    {
                                        Vector2 currentpos = dragcurrentpos = gestureSample.Position * displaySizeCoef;
                                        lock (App.Game1.FormTalk)
                                        {
                                            if (App.Game1.FormTalk.talkscrollable)
                                            {
                                                // The list scrolls one line for each LineSpacing of
                                                // finger travel. talkdraglastpos moves only when a
                                                // line is scrolled, so smaller movements add up. For
                                                // example, with LineSpacing 30, moving up 35 px
                                                // advances startlinepos by 1. Moving down does the
                                                // reverse, stopping at 0.
                                                float ysiirtyi = talkdraglastpos.Y - currentpos.Y;
                                                if (ysiirtyi > normaltext.LineSpacing)
                                                {
                                                    // Forward scrolling stops once startlinepos reaches
                                                    // the line count.
                                                    if (App.Game1.FormTalk.getLines().Count > App.Game1.FormTalk.startlinepos)
                                                    {
                                                        App.Game1.FormTalk.startlinepos++;
                                                        talkdraglastpos = currentpos;
                                                    }
                                                }
                                                else if (ysiirtyi < -normaltext.LineSpacing)
                                                {
                                                    if (App.Game1.FormTalk.startlinepos > 0)
                                                    {
                                                        App.Game1.FormTalk.startlinepos--;
                                                        talkdraglastpos = currentpos;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (gestureSample.GestureType == GestureType.DragComplete)
                                {
                                    if (!dragerror)
                                    {
                                        // A finished talk drag is released only while connected.
                                        // After a failed drag, DragComplete just clears dragerror
                                        // for the next drag.
                                        if (App.Game1.connected && draggintalk)
                                        {
                                            draggintalk = false;
                                        }
                                    }
                                    else
                                    {
                                        dragerror = false;
                                    }
                                }
                                if (App.Game1.FormTalk.MyInputVisible)
                                {
                                    bool anyfired = false;
                                    // Every choice containing the point sends its text. If any
                                    // matched, the choice list is cleared and the talk view is set
                                    // to scroll near its end.
                                    foreach (InputLIne line in App.Game1.FormTalk.inputchoises)
                                    {
                                        if (line.withIn((int)clickx, (int)clicky))
                                        {
                                            App.Send("ti " + line.text);
                                            anyfired = true;
                                        }
                                    }
                                    if (anyfired)
                                    {
                                        lock (App.Game1.FormTalk)
                                        {
                                            App.Game1.FormTalk.inputchoises.Clear();
                                            App.Game1.FormTalk.scrolltonearend = true;
                                        }
                                    }
                                }

                            }
                        }
                        lock (App.Game1.FormShop)
                        {
                            if (App.Game1.FormShop.visible)
                            {
                                anyvisibleDialogs = true;
                                // The shop's bye button uses the same rectangle as the talk
                                // dialog's bye button and also stamps byeclosetime.
                                if (clickx > byeformleft && clickx < byeformright && clicky > byeformtop && clicky < byeformbottom)
                                {
                                    App.Send("sE ");
                                    App.Game1.FormShop.visible = false;
                                    byeclosetime = DateTime.UtcNow.Ticks;
                                }
                                if (App.Game1.FormShop.ButBuyVisible)
                                {
                                    // index counts every grid cell, so the number sent is the hit
                                    // cell's position in InventoryGrid. Buy mode takes priority
                                    // over sell mode when both flags are set.
                                    int index = 0;
                                    foreach (var item in App.Game1.FormShop.InventoryGrid)
                                    {
                                        if (item.withIn((int)clickx, (int)clicky))
                                        {
                                            App.Send("sB " + index);
                                        }
                                        index++;
                                    }
                                }
                                else if (App.Game1.FormShop.ButSellVisible)
                                {
                                    int index = 0;
                                    foreach (var item in App.Game1.FormShop.InventoryGrid)
                                    {
                                        if (item.withIn((int)clickx, (int)clicky))
                                        {
                                            App.Send("sS " + index);
                                        }
                                        index++;
                                    }
                                }
                            }
                        }
                        // While playing with the status page open, any gesture moves through the
                        // pages. The help rectangle opens help and sets statusshown. From help,
                        // the next gesture returns to status, and otherwise the page closes.
                        if (getIsShowingtatusPage() != InfoState.NONE && App.Game1.getGameState() == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING)
                        {
                            if (getIsShowingtatusPage() == InfoState.STATUS && helprectangle.Contains(clickx, clicky))
                            {
                                statusshown = true;
                                setIsShowingtatusPage(InfoState.HELP);
                            }
                            else if (statusshown)
                            {
                                statusshown = false;
                                setIsShowingtatusPage(InfoState.STATUS);
                            }
                            else
                            {
                                setIsShowingtatusPage(InfoState.NONE);
                            }
                        }
                        else if (showgetcoordinates)
                        {
                            // While waiting for a picked position, cancel sends the escape command
                            // twice and ends the pick.
                            if (cancel_getCoordinates.Contains(clickx, clicky))
                            {
                                App.Send("ke" + COMMAND_ESC);
                                App.Send("ke" + COMMAND_ESC);
                                showgetcoordinates = false;
                            }
                            else if (clicky > iconsypos && clickx < iconsxpos && (int)((float)((double)clickx / (double)iconsxpos * 5f)) == 4)
                            {
                                inventorySwitch();
                            }
                            else
                            {
                                // Any other gesture picks the map cell under the touch, with half
                                // a tile of tolerance. It sends the cell with enInt and the
                                // ground's identifier, then ends the pick.
                                TouchCoordinates touchCoordinates = worldXYObject(clickx, clicky, spritesize / 2);
                                App.Send("gc0 " + App.Game1.enInt(touchCoordinates.x) + App.Game1.enInt(touchCoordinates.y) + GamePage.enstr(touchCoordinates.g.identifier));
                                showgetcoordinates = false;
                            }
                        }
                        else if (!anyvisibleDialogs)
                        {
                            // A real Hold or a queued hold event is handled only while the command
                            // menu is closed. getCommandMenu holds the tick when the menu opened,
                            // and 0 means closed.
                            if ((gestureSample.GestureType == GestureType.Hold || holdenabled) && getCommandMenu() == 0)
                            {
                                float fclickx = clickx;
                                float fclicky = clicky;
                                if (holdenabled)
                                {
                                    fclickx = App.Game1.holdevent.holdingpos.X;
                                    fclicky = App.Game1.holdevent.holdingpos.Y;
                                }
                                // A hold on slot 0 of the icon bar, within an icon's body, opens
                                // the command menu. The body is where x modulo the slot spacing is
                                // below the scaled icon height minus 30. Opening the menu this way
                                // sends nothing to the server.
                                if (fclicky > iconsypos && fclickx < iconsxpos)
                                {
                                    if (fclickx % iconspacerx < shield_small.Height * displaySizeCoef - 30 && (int)((float)((double)fclickx / (double)iconsxpos * 5f)) == 0)
                                    {
                                        setCommandMenu(DateTime.UtcNow.Ticks);
                                        notap = false;
                                        commandmenuscale = 0.99f;
                                    }
                                }
                                else if (getCommandMenu() == 0)
                                {
                                    // Map holds are throttled to one per 3e6 ticks = 0.3 s.
                                    if ((DateTime.UtcNow.Ticks - lastcommandtime > 3000000))
                                    {
                                        TouchCoordinates se = worldXYObject(fclickx, fclicky, spritesize / 2);
                                        ClearMovement();
                                        // If the ground reports hasPT at that cell, a "pt" string
                                        // with kilo-encoded coordinates is sent and no menu opens.
                                        // Otherwise the command menu opens at that cell and the
                                        // position is kept for the later command tap.
                                        if (se.g.hasPT(se.x, se.y) && se.g.identifier != null)
                                        {
                                            lasttapos = null;
                                            App.Send("pt " + App.Game1.enKilo(se.x) + App.Game1.enKilo(se.y) + GamePage.enstr(se.g.identifier));
                                        }
                                        else
                                        {
                                            setCommandMenu(DateTime.UtcNow.Ticks);
                                            notap = false;
                                            commandmenuscale = 0.99f;
                                            setLastCommandPos(se);
                                            setCommandObjectName(-1, -1, null, null);
                                            Ground topinventory = null;
                                            // The last entry of inventoryareas is taken as the top
                                            // inventory. With the full inventory open, a hold
                                            // outside it sends escape. Otherwise a ground with an
                                            // identifier receives an "lc" request, and a ground
                                            // without one sends escape.
                                            if (inventoryareas.Count > 0)
                                            {
                                                topinventory = inventoryareas[inventoryareas.Count - 1];
                                            }
                                            if (showFullInventory() && se.g != topinventory)
                                            {
                                                App.Send("ke" + COMMAND_ESC);
                                            }

                                            else
                                                if (se.g.identifier != null)
                                            {
                                                App.Send("lc " + App.Game1.enKilo(se.x) + App.Game1.enKilo(se.y) + GamePage.enstr(se.g.identifier));
                                            }
                                            else
                                            {
                                                App.Send("ke" + COMMAND_ESC);
                                            }
                                        }
                                        lastcommandtime = DateTime.UtcNow.Ticks;
                                    }
                                }
                            }
                            else if (getCommandMenu() != 0)
                            {
                                if (gestureSample.GestureType == GestureType.Tap)
                                {
                                    if (notap && clickx < jokerrightpos && clicky > jokertoppos && clicky < screenheight - shield_small.Height * bottomiconscale * 0.666)
                                    {
                                        // Rows are counted from jokertoppos + 20 *
                                        // displaySizeCoef, each one scaled icon height tall. The
                                        // command is the icon count minus the row, so the top row
                                        // maps to the highest value. For example, with 8 icons,
                                        // row 3 gives 5. Values below 2 become EXAMINE, and values
                                        // above the count become USE.
                                        int takeindex = (int)((clicky - jokertoppos - 20 * displaySizeCoef) / (shield_small.Height * jokerscale * leftmenuscale));
                                        Commands command = (Commands)(commandiconlist.Count - takeindex);
                                        if ((int)command < 2)
                                        {
                                            command = Commands.EXAMINE;
                                        }
                                        if (command > (Commands)commandiconlist.Count)
                                        {
                                            command = Commands.USE;
                                        }
                                        // A command with no case leaves commandStr null, so
                                        // nothing is sent and the menu stays open.
                                        string commandStr = null;
                                        switch (command)
                                        {
                                            case Commands.EXAMINE:
                                                commandStr = COMMAND_EXAMINE;
                                                break;
                                            case Commands.TALK:
                                                commandStr = COMMAND_TALK;
                                                break;
                                            case Commands.SEARCH:
                                                commandStr = COMMAND_SEARCH;
                                                break;
                                            case Commands.BUY:
                                                commandStr = COMMAND_BUY;
                                                break;
                                            case Commands.JOINED:
                                                commandStr = COMMAND_JOINED;
                                                break;
                                            case Commands.SELL:
                                                commandStr = COMMAND_SELL;
                                                break;
                                            case Commands.USE:
                                                commandStr = COMMAND_USE;
                                                break;
                                            case Commands.GETDROP:
                                                if (commangetdropisddrop)
                                                {
                                                    commandStr = COMMAND_DROP;
                                                }
                                                else
                                                {
                                                    commandStr = COMMAND_GET;
                                                }
                                                break;
                                        }
                                        if (commandStr != null)
                                        {
                                            TouchCoordinates command_ObjectPos = getLastCommandPos();
                                            // Sends the command with the coordinates and ground
                                            // identifier saved when the menu opened, then closes
                                            // the menu.
                                            App.Send("ke" + commandStr + " " + App.Game1.enInt(command_ObjectPos.x) + App.Game1.enInt(command_ObjectPos.y) + GamePage.enstr(command_ObjectPos.g.identifier));
                                            lasttapos = null;
                                            setCommandMenu(0);
                                        }
                                    }
                                    // For a Tap, the first test always passes because a Tap is
                                    // never a drag or a hold. A tap within 300000 ticks = 0.03 s
                                    // of lastholdtime is taken as part of that hold and keeps the
                                    // menu open. Any later tap closes it.
                                    if ((getCommandMenu() == 0) || (gestureSample.GestureType != GestureType.FreeDrag && gestureSample.GestureType != GestureType.DragComplete && gestureSample.GestureType != GestureType.Hold))
                                        if (gestureSample.GestureType == GestureType.Tap)
                                        {
                                            if (DateTime.UtcNow.Ticks - lastholdtime < 300000)
                                            {
                                                notTapFired = false;
                                            }
                                            else
                                            {
                                                setCommandMenu(0);
                                            }
                                        }
                                }

                            }
                            else if (gestureSample.GestureType == GestureType.Tap)
                            {
                                // Taps within 0.03 s of closing a talk or shop dialog are ignored.
                                if (DateTime.UtcNow.Ticks - byeclosetime > 300000)
                                {
                                    if (statusrect.Contains(clickx, clicky))
                                    {
                                        setIsShowingtatusPage(InfoState.STATUS);
                                    }
                                    else if ((clicky > iconsypos && clickx < iconsxpos))
                                    {
                                        // The 15 * bottomiconscale shift moves slot edges before
                                        // the five-slot split. Only slots above 1 are handled, and
                                        // slot 0 is reached only by hold. With the full inventory
                                        // open, the attack and walk slots are ignored.
                                        if ((clickx - 30 * bottomiconscale) % iconspacerx < shield_small.Height * bottomiconscale - 30)
                                        {
                                            int storeindex = selecteditem;
                                            int selecteditemIndex = (int)((float)((double)(clickx - 15 * bottomiconscale) / (double)iconsxpos * 5f));
                                            if (selecteditemIndex > 1 && !(showFullInventory() && (selecteditemIndex == SELECTED_ITEM_ATTACK || selecteditemIndex == SELECTED_ITEM_WALK)))
                                            {
                                                selecteditem = selecteditemIndex;
                                                if (selecteditem < 0)
                                                {
                                                    selecteditem = 0;
                                                }
                                                if (selecteditem == SELECTED_ITEM_ATTACK || selecteditem == SELECTED_ITEM_INVENTORY)
                                                {
                                                    // The attack slot toggles the mode. If attack was
                                                    // already selected, it switches back to walk;
                                                    // otherwise it selects attack. Either way
                                                    // lastmodeswitch is stamped.
                                                    if (selecteditem == SELECTED_ITEM_ATTACK)
                                                    {
                                                        switchingitemmode = true;
                                                        if (storeindex == SELECTED_ITEM_ATTACK)
                                                        {
                                                            selecteditem = SELECTED_ITEM_WALK;
                                                        }
                                                        else
                                                        {
                                                            selecteditem = SELECTED_ITEM_ATTACK;
                                                        }
                                                        lastmodeswitch = DateTime.UtcNow.Ticks;
                                                    }


                                                    // The inventory slot toggles the inventory only when
                                                    // connected. It then restores the previous
                                                    // selection, so inventory never stays the selected
                                                    // item.
                                                    if (selecteditem == SELECTED_ITEM_INVENTORY)
                                                    {
                                                        if (App.Game1.connected)
                                                        {
                                                            inventorySwitch();
                                                        }
                                                        selecteditem = storeindex;
                                                    }
                                                    else
                                                    if (selecteditem == SELECTED_ITEM_ATTACK)
                                                    {
                                                        // The sound tells the two modes apart: one clip for
                                                        // entering attack and another for going back to
                                                        // walk.
                                                        playWav("wearsword", 0, -1200);
                                                    }
                                                    else
                                                    {
                                                        playWav("naks", 0, -1600);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Map taps pick with a quarter-tile tolerance, tighter
                                        // than the half tile used for holds.
                                        TouchCoordinates clickedmap = worldXYObject(clickx, clicky, spritesize / 4);
                                        Ground topinventory = null;
                                        if (inventoryareas.Count > 0 && showFullInventory())
                                        {
                                            topinventory = inventoryareas[inventoryareas.Count - 1];
                                        }
                                        // With the full inventory open, a tap anywhere outside the
                                        // top inventory closes it.
                                        if (showFullInventory() && clickedmap.g != topinventory)
                                        {
                                            inventorySwitch();
                                        }
                                        else
                                            if (selecteditem == SELECTED_ITEM_ATTACK && clickedmap.g == mainarea)
                                        {
                                            // lastattacktime also blocks starting a drag for 0.3 s
                                            // after an attack.
                                            lastattacktime = DateTime.UtcNow.Ticks;
                                            App.Send("ke" + COMMAND_ATTACK + " " + App.Game1.enInt(clickedmap.x) + App.Game1.enInt(clickedmap.y) + GamePage.enstr(clickedmap.g.identifier));
                                        }
                                        else
                                            if (selecteditem == SELECTED_ITEM_WALK || clickedmap.g != mainarea)
                                        {
                                            if (App.Game1.getGameState() == GamePage.GAMESTATE_LOGGININASPLAYEROKPLAYING)
                                            {
                                                // If the player is not moving and the cell holds an
                                                // item, a tap queues a hold event at the tap point.
                                                // It does this at most once per 0.3 s after the last
                                                // move. canHold decides whether the loop will handle
                                                // it, possibly in this same frame.
                                                if (!App.Game1.hasMovement() && hasItem(clickedmap))
                                                {
                                                    if (DateTime.UtcNow.Ticks - lastmovetime > 3000000)
                                                    {
                                                        lock (App.Game1.holdevent)
                                                        {
                                                            App.Game1.holdevent = new HoldEvent();
                                                            App.Game1.holdevent.holdingpos = new Point();
                                                            App.Game1.holdevent.holdingpos.X = (int)clickx;
                                                            App.Game1.holdevent.holdingpos.Y = (int)clicky;
                                                            App.Game1.holdevent.handle = canHold();
                                                            lastholdtime = DateTime.UtcNow.Ticks;
                                                            notTapFired = false;
                                                        }
                                                    }
                                                }
                                                else if (clickedmap.g == mainarea)
                                                {
                                                    // getPath gives an empty string when there is no
                                                    // route. In that case a single movement key from the
                                                    // gesture is used. A non-empty path sets the GoTo
                                                    // target and draws the movement marker at the
                                                    // destination.
                                                    string path = getPath(gestureSample);
                                                    ClearMovement();
                                                    if (path.Length == 0)
                                                    {
                                                        path = getMovementKey(gestureSample).ToString();
                                                    }
                                                    else
                                                    {
                                                        App.Game1.GoTo(clickedmap);
                                                        clickedmap.g.AddDP(clickedmap.x, clickedmap.y, TelvirioGameOutput.PICTURE_MOVEMENT, true, true, true);
                                                    }
                                                    App.Game1.movement(path);
                                                    // lastmovetime also spaces out the item hold above
                                                    // by 0.3 s.
                                                    lastmovetime = DateTime.UtcNow.Ticks;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (gestureSample.GestureType == GestureType.FreeDrag)
                            {
                                // When not connected, dragging pans the map, as on the start
                                // screen.
                                if (!App.Game1.connected)
                                {
                                    lock (lockscreenpos)
                                    {
                                        topscreenpos -= (int)(gestureSample.Delta.Y * displaySizeCoef);
                                        leftscreenpos -= (int)(gestureSample.Delta.X * displaySizeCoef);
                                    }
                                }
                                else
                                {
                                    if (!draggingmove)
                                    {
                                        // The first sample of a drag is refused after an attack
                                        // made less than 0.3 s before, and on the player's own
                                        // cell in the main area. Otherwise it records the top item
                                        // and the start place for the drop at DragComplete.
                                        TouchCoordinates touchCoordinates = worldXYObject(clickx, clicky, spritesize);
                                        if (selecteditem == SELECTED_ITEM_ATTACK && DateTime.UtcNow.Ticks - lastattacktime < 3000000)
                                        {
                                            dragerror = true;
                                        }
                                        else if ((touchCoordinates.x != playerXY().X || touchCoordinates.y != playerXY().Y || touchCoordinates.g != mainarea))
                                        {
                                            dragitem = touchCoordinates.g.getTopItem(touchCoordinates.x, touchCoordinates.y);
                                            draggingmove = true;
                                            dragstartplace = touchCoordinates;
                                            // With the full inventory open, a drag that starts on
                                            // the game area is cancelled at once, and the item
                                            // picture is cleared.
                                            if (showFullInventory() && touchCoordinates.g.Screentype == Ground.GROUNDTYPE_GAMEAREA)
                                            {
                                                draggingmove = false;
                                                dragerror = true;
                                                dragitem.picture = 0;
                                            }
                                        }
                                        else
                                        {
                                            dragerror = true;
                                        }
                                    }
                                    else
                                    {
                                        if (!dragerror)
                                        {
                                            // Later samples track the finger and close any command
                                            // menu.
                                            dragcurrentpos = gestureSample.Position * displaySizeCoef;
                                            setCommandMenu(0);
                                        }
                                    }
                                }

                            }
                            else if (gestureSample.GestureType == GestureType.DragComplete && getCommandMenu() == 0)
                            {
                                if (!dragerror)
                                {
                                    if (App.Game1.connected)
                                    {
                                        if (draggingmove)
                                        {
                                            // The drop cell is picked with zero tolerance at the
                                            // last tracked finger position.
                                            TouchCoordinates destination = worldXYObject(dragcurrentpos.X, dragcurrentpos.Y, 0);
                                            Ground topinventory = null;
                                            if (inventoryareas.Count > 0)
                                            {
                                                topinventory = inventoryareas[inventoryareas.Count - 1];
                                            }
                                            // An item from the top inventory released over the
                                            // fifth icon slot sends a get with the "KE" prefix.
                                            // Released anywhere else in the main area, it sends a
                                            // drop.
                                            if (dragstartplace.g == topinventory && destination.g == mainarea)
                                            {
                                                if (dragcurrentpos.X % iconspacerx < (shield_small.Height - 30) && (int)((float)((double)dragcurrentpos.X / (double)iconsxpos * 5f)) == 4 && dragcurrentpos.Y > iconsypos)
                                                {
                                                    App.Send("KE" + COMMAND_GET + " " + App.Game1.enInt(dragstartplace.x) + App.Game1.enInt(dragstartplace.y) + GamePage.enstr(dragstartplace.g.identifier));
                                                }
                                                else
                                                {
                                                    App.Send("ke" + COMMAND_DROP + " " + App.Game1.enInt(dragstartplace.x) + App.Game1.enInt(dragstartplace.y) + GamePage.enstr(dragstartplace.g.identifier));
                                                }
                                            }
                                            else if (dragstartplace.g == mainarea && destination.g == topinventory)
                                            {
                                                // From the main area into the top inventory, the
                                                // move is sent only when the finger ends over the
                                                // fifth icon slot. The string carries both cells and
                                                // both ground identifiers.
                                                if (dragcurrentpos.X % iconspacerx < (shield_small.Height * bottomiconscale - 30) && (int)((float)((double)dragcurrentpos.X / (double)iconsxpos * 5f)) == 4)
                                                {
                                                    App.Send("KE" + COMMAND_MOVE + " " + App.Game1.enInt(dragstartplace.x) + App.Game1.enInt(dragstartplace.y) + GamePage.enstr(dragstartplace.g.identifier) + App.Game1.enInt(destination.x) + App.Game1.enInt(destination.y) + GamePage.enstr(destination.g.identifier));
                                                }
                                            }
                                            else if (dragstartplace.g.identifier != null)
                                            {
                                                // On the same ground and above the icon bar, a drop
                                                // on a different cell sends a move. That move has no
                                                // destination identifier. A release over the fifth
                                                // icon slot sends a get.
                                                if (dragstartplace.g == destination.g && dragcurrentpos.Y < iconsypos)
                                                {
                                                    if (dragstartplace.x != destination.x || dragstartplace.y != destination.y)
                                                    {
                                                        App.Send("KE" + COMMAND_MOVE + " " + App.Game1.enInt(dragstartplace.x) + App.Game1.enInt(dragstartplace.y) + GamePage.enstr(dragstartplace.g.identifier) + App.Game1.enInt(destination.x) + App.Game1.enInt(destination.y));
                                                    }
                                                }
                                                else if (dragcurrentpos.Y > iconsypos && dragcurrentpos.X < iconsxpos && dragcurrentpos.X % iconspacerx < (shield_small.Height * bottomiconscale - 30) && (int)((float)((double)dragcurrentpos.X / (double)iconsxpos * 5f)) == 4)
                                                {
                                                    App.Send("ke" + COMMAND_GET + " " + App.Game1.enInt(dragstartplace.x) + App.Game1.enInt(dragstartplace.y));
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    dragerror = false;
                                }
                                // After every completed drag, including failed ones, the dragged
                                // item's picture is cleared and the drag state is reset.
                                dragitem.picture = 0;
                                draggingmove = false;
                            }
                            else if (gestureSample.GestureType == GestureType.Pinch)
                            {
                                Vector2 a = gestureSample.Position;
                                Vector2 a2 = gestureSample.Position2;

                                float new_dist = Vector2.Distance(a, a2);

                                // The previous finger positions are the current ones minus their
                                // deltas, so old_dist is the spread before this sample.
                                Vector2 b = gestureSample.Position - gestureSample.Delta;
                                Vector2 b2 = gestureSample.Position2 - gestureSample.Delta2;

                                float old_dist = Vector2.Distance(b, b2);


                                // The first pinch sample records the start values. f_spritesize
                                // stays a float, so small changes add up instead of being rounded
                                // away on each sample.
                                if (!pinching)
                                {
                                    pinching = true;
                                    pinchInitialDistance = old_dist;
                                    pinchstartspritesize = spritesize;
                                    f_spritesize = spritesize;
                                }

                                // Spreading the fingers makes new_dist larger, so dd is negative
                                // and tiles grow. For example, with width 1000, old 300 and new
                                // 350, dd = -0.05 and the size is multiplied by 1.05.
                                float dd = (old_dist - new_dist) / screenwidth;
                                f_spritesize = (f_spritesize) * (1 - dd);

                                // The tile size is held between a twentieth and a ninth of the
                                // screen width. For a width of 1000 with integer sizes, that is 50
                                // to 111.
                                if (f_spritesize < (screenwidth / 20)) f_spritesize = (screenwidth / 20);
                                if (f_spritesize > (screenwidth / 9)) f_spritesize = (screenwidth / 9);

                                spritesize = Java.Lang.Math.Round(f_spritesize);
                            }
                            else if (gestureSample.GestureType == GestureType.PinchComplete)
                            {
                                // When the pinch ends, the zoom state is reset and
                                // updateScreenSize runs on the final sprite size.
                                pinching = false;
                                App.Game1.updateScreenSize();
                            }
                        }

                    }
                }

            }
            catch (Java.Lang.Exception ex)
            {
                // Only the stack trace is printed, and the game carries on with the next frame.
                ex.PrintStackTrace();
            }
            // Runs every frame after input handling, including frames where a Java exception was
            // caught above.
            playWavs();
            // Passes the frame on to the framework's own update of game components.
            base.Update(gameTime);
        }
    }
}
