/*
 * Groups a picture number with three flags: mask, trans and allways.
 */
using Microsoft.Xna.Framework;

namespace JalsaTor
{
  public struct TPicture
  {
    public int picture;
    public bool mask;
    public bool trans;
    public bool allways;
  }
}
