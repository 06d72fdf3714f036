/*
 * Holds the state of one on-screen note as public fields with no behavior of its own: a font or
 * texture, position offsets and per-step increments, rotation, fade and transparency, an optional
 * text or health value, and a deletion time.
 */
namespace JalsaTor
{
    public class TNoteImage
    {
        public long deletetime;
        public Microsoft.Xna.Framework.Graphics.SpriteFont font;
        public Microsoft.Xna.Framework.Graphics.Texture2D image;

        /// <summary>
        /// Selects the kind of content a note carries; NONE is the value a new instance's texttype
        /// field starts with.
        /// </summary>
        public enum Texttype
        {
            NONE,
            HOVERTEXT,
            HEALTHBAR,
            TEXTVALUE
        }

        public float enddeltax;
        public float enddeltay;
        public bool fade;
        public float rotation;
        public string value;
        public int health;
        public Texttype texttype;
        public Microsoft.Xna.Framework.Color color;
        public float dx;
        public float dy;
        public float stepx;
        public float stepy;
        public int degree;
        public float steppicturex;
        public float steppicturey;
        public float transparency;
        public int width;
        public int height;
        public float anitime;
        public float imagedeltax;
        public float imagedeltay;
        public float scale;
        public float picturex;
        public float picturey;
        /// <summary>
        /// The only field with an initializer; every other field starts at zero, false or null.
        /// </summary>
        public int imagesize = 100;
    }
}
