using Microsoft.Xna.Framework;

namespace JalsaTor
{
    /// <summary>
    /// Where the animation guide's hand is drawn now
    /// </summary>
    public class HandGraphics
    {
        public Point handpos;
        public Point fingershadowpos;
        public bool holding;
        public float invisibility;
        /// <summary>
        /// Defaults to -1 rather than the int default of 0.
        /// </summary>
        public int dragpicture = -1;
    }
}
