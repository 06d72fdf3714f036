/*
 * Drives an on-screen hand that demonstrates gestures from an ordered list of AnimationGuidePoint
 * steps, each lasting a number of hundredths of a second. getHandPoss works out the hand and
 * finger-shadow placement afresh on each call from the current time. getCurrentPoint finds the
 * active step from the time elapsed since Start, and that step's action chooses tap, hover, drag
 * or repeat placement. GuidePos tile coordinates are turned into pixels relative to the caller's
 * view origin and scroll offsets, while absolute positions are used as given. Start must run
 * before the first query, since it supplies both the start time and the text item that reStart
 * extends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace JalsaTor
{
    public class AnimationGuide
    {
        AnimationGuidePoint current;
        /// <summary>
        /// Start time in DateTime ticks; it may lie in the future when the owning note has a start
        /// delay.
        /// </summary>
        double starttime;
        /// <summary>
        /// The note this animation belongs to; reStart pushes back its close time so the note stays
        /// up while the animation loops.
        /// </summary>
        public GuideItemText guidetext;

        /// <summary>
        /// Steps play in list order, and each step's time is consumed one after another by
        /// getCurrentPoint.
        /// </summary>
        public LinkedList<AnimationGuidePoint> items = new LinkedList<AnimationGuidePoint>();
        /// <summary>
        /// -1 turns the check off; otherwise getHandPoss shows nothing unless the top item at the
        /// active step's start tile has this picture.
        /// </summary>
        public int conditionpicture = -1;
        public int conditionx = -1;
        public int conditiony = -1;

        /// <summary>
        /// Needs to run before getHandPoss; fstarttime uses the same tick scale as
        /// DateTime.UtcNow.Ticks.
        /// </summary>
        public void Start(double fstarttime, GuideItemText t)
        {
            guidetext = t;
            starttime = fstarttime;
        }

        private void reStart()
        {
            // Restarting from now replays the whole list, so a REPEAT step loops the animation.
            Start(DateTime.UtcNow.Ticks, guidetext);
            // Adds one full display length (tenths of a second times 1,000,000 ticks) to the
            // current close time rather than resetting it from now.
            guidetext.closetime += guidetext.display10thseconds * 1000000;
            foreach (AnimationGuidePoint a in items)
            {
                // Clearing firsttime makes each DRAG step recompute its pixel endpoints on its
                // next frame.
                a.xy.firsttime = true;
            }
        }

        private AnimationGuidePoint getCurrentPoint()
        {
            // An item with a start delay returns no step until its start time is reached.
            if (starttime > DateTime.UtcNow.Ticks)
                return null;
            int currenttime = 0;
            // Dividing ticks by 100,000 gives hundredths of a second, the unit of
            // AnimationGuidePoint.time.
            int runtime = (int)((DateTime.UtcNow.Ticks - starttime) / 100000f);
            bool first = true;

            foreach (AnimationGuidePoint agp in items)
            {
                // Step times are subtracted in turn until the elapsed time falls inside one; with
                // times 50 and 100 and 80 elapsed, 80-50=30 and 30-100=-70, so the second step is
                // active.
                runtime -= agp.time;
                // first stays true up to and including the first HOVER or DRAG step, because the
                // flag is stored before it is cleared.
                agp.first = first;
                if (agp.action == AnimationGuidePoint.Actiontype.HOVER || agp.action == AnimationGuidePoint.Actiontype.DRAG)
                    first = false;
                if (runtime < 0)
                {
                    // currenttime is always 0, so runtime holds the time left in the step (70 in
                    // the example above), not the time spent in it.
                    agp.runtime = currenttime - runtime;
                    return agp;
                }
            }

            // Past the end of the list nothing is active, so the hand is not drawn.
            return null;
        }


        /// <summary>
        /// Eases a progress value between 0 and 1: 0 gives 0, 0.5 gives cos=0 so 1-0.25=0.75, and 1
        /// gives 1.
        /// </summary>
        public float getScale(float scale)
        {
            float tmp = (float)Math.Cos(scale * Math.PI);
            tmp = 1 - ((tmp + 1) / 2) * ((tmp + 1) / 2);
            return tmp;
        }

        /// <summary>
        /// Adds one full map height to a tile row when the visible window runs past the ground's
        /// bottom edge, so the row is measured in the same range as the view origin.
        /// </summary>
        public int getY(int y, Ground g)
        {
            if (g.GroundTop + g.DisplayHeight > g.getHeight())
            {
                y += g.getHeight();
            }
            return y;
        }
        /// <summary>
        /// Same adjustment as getY, applied to columns with the map width.
        /// </summary>
        public int getX(int x, Ground g)
        {
            if (g.GroundLeft + g.DisplayWidth > g.getWidth())
            {
                x += g.getWidth();
            }
            return x;
        }

        public HandGraphics getHandPoss(int currentx, int currenty, Ground g, int ddx, int ddy)
        {
            HandGraphics hg = new HandGraphics();

            // When no step is active or the picture condition fails, these default positions are
            // what the caller receives.
            hg.handpos = new Point(10000, 10000);
            hg.fingershadowpos = new Point(10000, 10000);
            hg.holding = false;

            AnimationGuidePoint agp = getCurrentPoint();
            if (agp == null)
                return hg;

            if (conditionpicture != -1)
            {
                if (g.getTopItem(agp.xy.startx, agp.xy.starty).picture != conditionpicture)
                {
                    return hg;
                }
            }

            // REPEAT restarts the animation only once the top item at its start tile shows
            // dragpicture; otherwise the step just waits out its time while the hand stays at the
            // default positions.
            if (agp.action == AnimationGuidePoint.Actiontype.REPEAT)
            {
                if (g.getTopItem(agp.xy.startx, agp.xy.starty).picture == agp.xy.dragpicture)
                {
                    reStart();
                }

            } else
                if (agp.action == AnimationGuidePoint.Actiontype.NONE)
                {
                    return hg;
                }
                else
                    if (agp.action == AnimationGuidePoint.Actiontype.TAP)
                    {


                        // Converts the tile offset from the view origin into pixels, nudging the
                        // hand a quarter tile right and then subtracting the scroll offset.
                        int x = (int)((getX(agp.xy.startx, g) - currentx + 0.25f) * TelvirioGameOutput.spritesize - ddx);
                        int y = (getY(agp.xy.starty, g) - currenty) * TelvirioGameOutput.spritesize - ddy;
                        if (agp.xy.startabsolute)
                        {
                            x = agp.xy.startxpos;
                            y = agp.xy.startypos;
                        }
                        hg.handpos = new Point(x, y);
                        // The finger shadow sits half a tile below the hand.
                        hg.fingershadowpos = new Point(x - 0 * TelvirioGameOutput.spritesize, (int)(y + TelvirioGameOutput.spritesize * 0.5f));

                        hg.holding = true;
                    }
                    else
                        if (agp.action == AnimationGuidePoint.Actiontype.HOVER)
                        {
                            if (agp.first)
                            {
                                // runtime counts down, so this is below 0 for the first half of
                                // the step and climbs to 1 at its end; only the first HOVER/DRAG
                                // step fades like this.
                                float invisibility = 1 - (float)agp.runtime / (float)agp.time * 2;
                                if (invisibility < 0)
                                    invisibility = 0;
                                hg.invisibility = invisibility;
                            }

                            int x = (int)((getX(agp.xy.startx, g) - currentx + 0.5) * TelvirioGameOutput.spritesize - ddx);
                            int y = (getY(agp.xy.starty, g) - currenty) * TelvirioGameOutput.spritesize - ddy;
                            if (agp.xy.startabsolute)
                            {
                                x = agp.xy.startxpos;
                                y = agp.xy.startypos;
                            }
                            hg.handpos = new Point(x, y);
                            hg.fingershadowpos = new Point((int)(x + 0.25 * TelvirioGameOutput.spritesize), (int)(y + 0.25 * TelvirioGameOutput.spritesize));
                        }
                        else
                            if (agp.action == AnimationGuidePoint.Actiontype.DRAG)
                            {
                                // An absolute end is computed once and then kept until reStart,
                                // which also freezes a relative start; a relative end is
                                // recomputed every frame so it follows scrolling.
                                if (agp.xy.firsttime || !agp.xy.endabsolute)
                                {
                                    if (!agp.xy.startabsolute)
                                    {
                                        agp.xy.startxpos = (getX(agp.xy.startx, g) - currentx) * TelvirioGameOutput.spritesize - ddx;
                                        agp.xy.startypos = (getY(agp.xy.starty, g) - currenty) * TelvirioGameOutput.spritesize - ddy;
                                    }
                                    if (!agp.xy.endabsolute)
                                    {
                                        agp.xy.endxpos = (getX(agp.xy.endx, g) - currentx) * TelvirioGameOutput.spritesize - ddx;
                                        agp.xy.endypos = (getY(agp.xy.endy, g) - currenty) * TelvirioGameOutput.spritesize - ddy;
                                    }
                                    agp.xy.firsttime = false;
                                }

                                // Turns the remaining time into progress that runs from 0 at the
                                // step's start to 1 at its end, then eases it with getScale.
                                float time = 1 - (float)agp.runtime / (float)agp.time;
                                time = getScale(time);

                                // Linear move from start to end pixel, with the hand offset half a
                                // tile right.
                                int x = (int)((agp.xy.endxpos - agp.xy.startxpos) * time + agp.xy.startxpos + TelvirioGameOutput.spritesize * 0.5f);
                                int y = (int)((agp.xy.endypos - agp.xy.startypos) * time + agp.xy.startypos + TelvirioGameOutput.spritesize * 0f);
                                hg.handpos = new Point(x, y);
                                hg.holding = true;
                                // Shows the dragged picture in the hand; the same field is the
                                // picture REPEAT waits for.
                                hg.dragpicture = agp.xy.dragpicture;
                            }
            return hg;
        }
    }

    public class GuidePos
    {
        public int startx;
        public int starty;

        public int origstartxpos;
        public int origstartypos;
        public int startxpos;
        public int startypos;

        /// <summary>
        /// When set, startxpos/startypos are used as given and never recomputed from tiles.
        /// </summary>
        public bool startabsolute = false;

        public int endx;
        public int endy;

        public int currentendx;
        public int currentendy;


        public int endxpos;
        public int endypos;
        public bool endabsolute = false;
        /// <summary>
        /// Lets a DRAG step compute its pixel endpoints on its first frame; reStart sets it again.
        /// </summary>
        public bool firsttime = true;
        public int dragpicture = -1;
    }

    public class AnimationGuidePoint
    {
        public enum Actiontype { NOTDEFINED = 0, TAP = 1, DRAG = 2, HOLD = 3, HOVER = 4, NONE = 7, HOLDIN = 5, HOLDOUT = 6, REPEAT = 8 }
        public enum Targettype { WORLD = 1, INVENTORY = 2, MINIINVENTORY = 3, STATUS = 4, MOVEATTACK = 5 }

        public Actiontype action;
        public string areaname;
        public GuidePos xy = new GuidePos();
        /// <summary>
        /// Step length in hundredths of a second; REPEAT steps are given 100 by the parser.
        /// </summary>
        public int time;
        /// <summary>
        /// Written by getCurrentPoint as the time left in this step when it is active.
        /// </summary>
        public int runtime;
        /// <summary>
        /// Written by getCurrentPoint; true for steps up to and including the first HOVER or DRAG.
        /// </summary>
        public bool first;
        public Targettype targettype = Targettype.WORLD;
    }
}
