/*
 * Maps Android touch input to game positions and movement. worldXYObject first tries worldXYTAP
 * and keeps that result when a teleportation point is there. Otherwise it takes worldXY and, when
 * no item is drawn at that cell, probes nearby screen points at widening distances for a cell that
 * has a top item. getMovementKeys turns a gesture's offset from the screen centre into a string of
 * one-character steps, one per sprite-sized unit, with diagonal steps first.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using Android;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace JalsaTor
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class TelvirioGameOutput : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// XNA can give false information on which TCoordinates were touched - if you have several layers of graphics.
        /// Therefore the backtracing to identify the touched item of the right graphic bit is done.
        /// Additionally, difference to TelvirioGame is that here the drawing coordinates (which are
        /// minimum 5 different to map coordinates (as these are changed when touching a PC) can be given. 
        /// </summary>
        protected TouchCoordinates worldXYObject(float xpos, float ypos, float maxdelta)
        {
            TouchCoordinates tc;
            TPicture firstitem = default(TPicture);
            try
            {
                
                tc = worldXYTAP(xpos, ypos,maxdelta);
                    if(tc.g.hasPT(tc.x,tc.y)) return tc; // if we have a Teleportation Point then we take the worldXY result without deviation

                tc = worldXY(xpos, ypos);

                if (maxdelta > 0)
                {
                    firstitem.picture = 0;
                    if(tc.g != null) firstitem = tc.g.getTopItem( tc.x , tc.y );
                    if (firstitem.picture == 0 && !tc.g.hasPT(tc.x,tc.y) )
                    {
                        TouchCoordinates tc2;
                        // Delta doubles on each pass, so with maxdelta 30 the probe distances are
                        // 5, 10 and 20, and 40 fails the bound. All three loops stop as soon as a
                        // probe finds an item with picture above 0.
                        for (int delta = 5; delta < maxdelta && firstitem.picture == 0; delta += delta )
                        { 
                            for (int i = -1; i < 2 && firstitem.picture == 0; i++)
                            {
                                for (int j = -1; j < 2 && firstitem.picture == 0; j++)
                                {
                                    // Probes nine points at offsets of -delta, 0 and +delta on
                                    // each axis, starting at (-delta,-delta). The (0,0) offset
                                    // repeats the original point.
                                    tc2 = worldXY(xpos + i * delta, ypos + j * delta);
                                    firstitem = tc2.g.getTopItem( tc2.x , tc2.y );
                                    // Only a hit replaces tc, so if no probe finds an item, the
                                    // unshifted worldXY result is returned.
                                    if (firstitem.picture > 0) tc = tc2;
                                }
                            }
                        }
                    }
                }
                return tc;
            }
            catch (Java.Lang.Exception e)
            {
                Console.Write(e.StackTrace);
                // Only Java exceptions are caught here, and callers then receive null instead of
                // coordinates.
                return null;
            }

        }
       
        public string getMovementKeys(GestureSample gesture)
        {
            int movementX;
            int movementY;
            // Scales the touch by displaySizeCoef and subtracts half the screen size, which gives
            // an offset from the screen centre.
            movementX = (int)(gesture.Position.X * displaySizeCoef) - (screenwidth / 2);
            movementY = (int)(gesture.Position.Y * displaySizeCoef) - (screenheight / 2);

            string moment = "";
            int deltax;
            int deltay;
            // Integer division truncates toward zero, so an axis within one spritesize of the
            // centre gives 0, and a touch near the centre yields an empty string.
            deltax = movementX / spritesize;
            deltay = movementY / spritesize;
            // Each pass moves at least one counter one step toward zero, so the loop emits
            // max(|deltax|,|deltay|) characters. For example, deltax 3 and deltay -1 give "!" and
            // then two "'", which makes "!''".
            while (deltax != 0 || deltay != 0)
            {

                // While both axes are nonzero, one character uses up a unit of each: "$" when both
                // are negative, "!" for positive x with negative y, "\"" when both are positive,
                // and "#" for negative x with positive y.
                if (deltax != 0 && deltay != 0)
                {
                    if (deltax < 0 && deltay < 0)
                    {
                        moment += "$";
                        deltax++;
                        deltay++;
                    }
                    else if (deltax > 0 && deltay < 0)
                    {
                        moment += "!";
                        deltax--;
                        deltay++;
                    }
                    else if (deltax > 0 && deltay > 0)
                    {
                        moment += "\"";
                        deltax--;
                        deltay--;
                    }
                    else
                    {
                        moment += "#";
                        deltax++;
                        deltay--;
                    }

                }

                else if (deltay == 0)
                {
                    // Remaining horizontal units give "%" for negative x and "'" for positive x.
                    if (deltax < 0)
                    {
                        moment += "%";
                        deltax++;
                    }
                    else
                    {
                        moment += "'";
                        deltax--;
                    }
                }
                else if (deltax == 0)
                {
                    // Remaining vertical units give "&" for negative y and "(" for positive y.
                    if (deltay < 0)
                    {
                        moment += "&";
                        deltay++;
                    }
                    else
                    {
                        moment += "(";
                        deltay--;
                    }
                }
            }
            
            return moment;
        }


    }

}
