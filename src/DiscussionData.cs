/*
 * Holds the dialogue text shown in a talk window. TalkData turns incoming text into wrapped
 * TalkLine rows, each split on '|' into text columns, and collects answer choices from parts
 * shaped like "1) Yes". Items report a layout width from the screen width and column count, using
 * font and sprite sizes from TelvirioGameOutput. addTextLine relies on WrapText for line breaking
 * and sets newlines after every call.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalsaTor
{
    public enum TalkType {PERSON, SIGN, BOOK}

    public class TalkItemText : TalkItem
    {

        public string text;

        /// <summary>
        /// With several columns each gets an equal share, e.g. 720 / 3 = 240; otherwise the
        /// measured text width plus 20% of a sprite as padding, or 0 for empty text.
        /// </summary>
        public override int getWidth(int screenwidth, int columns)
        {
          if(columns > 1)
          {
            return screenwidth / columns;
          }
          
          int width = (int) TelvirioGameOutput.normaltext.MeasureString(text).X;
          if(width > 0) { width += (int) (TelvirioGameOutput.spritesize * 0.2f); }


          return width;
        }


      public string getValue()
      {
        return text;
      }
    }
    public class TalkItemPicture : TalkItem
    {
      public LinkedList<LinePic> pictures = new LinkedList<LinePic>();

      /// <summary>
      /// One past the highest pos, e.g. positions 0 and 2 give 3; an empty list gives 0.
      /// </summary>
      public int getMaxPicturePos()
      {
        int maxpos = 0;
        foreach(LinePic pt in pictures)
          if(pt.pos + 1 > maxpos) { maxpos = pt.pos + 1; }
        return maxpos;
      }

      public override int getWidth(int screenwidth, int columns)
      {
        int width = TelvirioGameOutput.spritesize * getMaxPicturePos();
        if(width > 0) { width += (int) (TelvirioGameOutput.spritesize * 0.2f); }

        return width;
      }
    }

    public class TalkItemImage : TalkItem
    {
      public string image;
      public int width;

      /// <summary>
      /// Fixed 100 pixels up to a 720-wide screen, scaled above it, e.g. 1440 gives 200.
      /// </summary>
      public override int getWidth(int screenwidth, int columns)
      {
        float rel = 1;
        if(screenwidth > 720) rel = (float) screenwidth / 720.0f;

        return (int) (100.0f * rel);
      }
    }



    public struct LinePic
    {
      public int picture;
      public int pos;
    }

    public class TalkLine
    {

      public LinkedList<TalkItem> items = new LinkedList<TalkItem>();
      /// <summary>
      /// Reads c as 0xBBGGRR: the lowest byte is red, so 0x0000FF is pure red.
      /// </summary>
      public void setColor(int c)
      {
        color = new Color(c & 0xff, (c >> 8) & 0xff, (c >> 16) & 255);
      }

      public Color color;
      public float textdeltay = 0;
      public float yscale = 1f;


      public int columns = 1;


  }
    public class InputLIne
    {
      public string text;
      public Rectangle rect;

      /// <summary>
      /// Strict comparisons leave the border out, so a zero-sized rectangle contains no point.
      /// </summary>
      public bool withIn(int x, int y)
      {

        return  x > rect.Left && x < rect.Right &&
                y > rect.Top  && y < rect.Bottom;
      }
    }

    public class TalkData
    {
       protected List<TalkLine> DiscussionLines = new List<TalkLine>();


      public List<InputLIne> inputchoises = new List<InputLIne>();

      public string Caption;
      public TalkType type;
      public bool MyInputVisible;
      public bool PlayerInputVisible;
      public bool SayVisible;
      public bool Visible;
      public string PlayerInput;
      public int startlinepos;
      public bool talkscrollable;
      public bool newlines;
      public bool scrolltonearend;



      static float GetWidth(string text, SpriteFont font)
      {
        return font.MeasureString(text).X;
      }

      /// <summary>
      /// Null stays null; U+0002, newlines and carriage returns become spaces before spaces are
      /// trimmed.
      /// </summary>
      public static string checkString(string value)
      {
        if(value == null) return null;
        return value.Replace('\u0002', ' ').Replace('\n', ' ').Replace('\r', ' ').Trim(' ');
      }

      /// <summary>
      /// Greedy wrap: words are added until the line is wider than textWidth - 20. A word longer
      /// than that still fills a line of its own. Empty text returns one empty string.
      /// </summary>
      public static string[] WrapText(string text, SpriteFont font, int textWidth, bool special)
      {
        List<SplitInfo> word_list = new List<SplitInfo>(text.Split(' ').Select(x => new SplitInfo { SplitChar = " ", Word = x }));
        StringBuilder lines = new StringBuilder();

        string str = string.Empty;

        var word = new SplitInfo { Word = string.Empty, SplitChar = string.Empty };
        bool spec = false;
        do
        {
          var line = checkString((str + word.SplitChar).TrimStart(' ') + word_list[0].Word);
      
          // A word starting with "[" also starts a new line, unless a bracketed run is open.
          if (str != string.Empty && ((GetWidth(line, font) > (textWidth - 20) || word_list[0].Word.StartsWith("["))) && !spec)
          {
            if(word_list[0].Word.StartsWith("[")) spec = false;
            lines.Append(str.TrimEnd() + "\n");
            str = string.Empty;
            continue;
          }

          word = word_list[0];
          var wordstr = word.Word;

          // In special mode, a word opening with "[" starts a run that is never broken until a
          // word ending in "]".
          if(special)
          {
            if(wordstr.Length > 0)
            {
              if(wordstr[0] == '[')
              {
                spec = true;
              }
              else
              if(wordstr[wordstr.Length - 1] == ']') spec = false;

            }
          }

          word_list.RemoveAt(0);
          str = line;
          if (word_list.Count == 0) break;
        } while (true);

        // The last partial line is flushed here, because the loop leaves without appending it.
        lines.Append(str.TrimEnd() + "\n");
        return lines.ToString().TrimEnd().Split('\n');
      }

      public void addTextLine(string text, int c)
      {

        if(scrolltonearend)
        {
           scrolltonearend = false;
           // One-shot: with 25 lines shown this gives 15, and it is clamped to 0 for short logs.
           startlinepos = App.Game1.FormTalk.getLines().Count - 10;
           if(startlinepos < 0) startlinepos = 0;
        }

        foreach(string line in text.Split('\r'))
        {         
  
         // Each '\r' segment is wrapped on its own to the talk width less a margin scaled by the
         // icon scale.
         int  twidth = TelvirioGameOutput.talkwidth - (int) (20 * TelvirioGameOutput.bottomiconscale);

          var lines = WrapText(line,  TelvirioGameOutput.normaltext,  twidth, false);

          foreach (var temp_line in lines)
          {

            TalkLine l = new TalkLine();
            // "a|b|c" gives three text items in one row, and columns = 3 makes each item take a
            // third of the width.
            var parts = temp_line.Split('|');
            l.columns = parts.Length;
            DiscussionLines.Add(l);

            foreach(var part in parts)
            {
              TalkItemText ti = new TalkItemText();
              ti.text = part;
              l.items.AddLast(ti);
              l.setColor(c);

              // setting up answers for the input
              string gtemp = ti.text.Trim().Replace(" ", "");

              // After spaces are removed, "1) Yes" becomes "1)Yes" and adds the choice "1". Text
              // holding "(" or starting with ")" adds nothing.
              int pos  = gtemp.IndexOf(")");
              int pos2 = gtemp.IndexOf("(");
              if(pos > 0 && pos2 == -1)
              {

                InputLIne il = new InputLIne();
                il.text = gtemp.Substring(0, pos);
                inputchoises.Add(il);
              }

            }
          }
        }
        newlines = true;
      }



      /// <summary>
      /// Choices are cleared with the lines because they were taken from them.
      /// </summary>
      public void clearLines()
      {  DiscussionLines.Clear();
         inputchoises.Clear();
      }

      /// <summary>
      /// Returns the live list, so callers see later additions.
      /// </summary>
      public List<TalkLine> getLines()
      {
        return DiscussionLines;
      }

      /// <summary>
      /// Only the input and say flags are reset; Visible and the lines stay as they are.
      /// </summary>
      public void TalkEnd()
      {
        MyInputVisible = false;
        PlayerInputVisible = false;
        SayVisible = false;
      }
    }
}
