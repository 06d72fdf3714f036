using Microsoft.Xna.Framework;

namespace JalsaTor
{
    /// <summary>
    /// A text of the guide: its lines, Yes/No selections, route or hand animation and its times in ticks
    /// </summary>
    public class GuideItemText
    {
        public long starttime;
        public long closetime;
        public int startdelay;
        public int display10thseconds;
        /// <summary>
        /// Unlike starttime and closetime, which the summary gives in ticks, this counts tenths of
        /// a second.
        /// </summary>
        public Color color;
        public bool modal;
        public Route route;
        public AnimationGuide animationguide;
        public string[] texts;
        public string[][] selections;
    }
}
