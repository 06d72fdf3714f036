/*
 * Declares an abstract talk item, which reports its width for a screen width and column count, and
 * a word-and-separator pair.
 */
using System;

namespace JalsaTor
{
    public abstract class TalkItem
    {
        public abstract int getWidth(int screenwidth, int columns);
    }

    struct SplitInfo
    {
        public String Word;
        public String SplitChar;

        public override string ToString()
        {
            return Word;
        }
    }

}
