/*
 * Holds the state of a shop window. TFormShop keeps ShopItem entries with a name, an amount of
 * money and a picture, plus captions, flags and a start index into the list. Each item has a
 * screen rectangle that withIn tests against, and clearRect zeroes every rectangle so that no item
 * matches until it is laid out again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace JalsaTor
{
  public class ShopItem
  {
    public string name;
    public int money;
    public int picture;
    public Rectangle rect;
    /// <summary>
    /// Points on the rectangle's edge do not count as inside.
    /// </summary>
    public bool withIn(int x, int y)
    {
      return x > rect.Left && x < rect.Right &&
              y > rect.Top && y <   rect.Bottom;
    }

  }

  public class PickItem
  {
    public string name;
    public int picture;
    public long createtime;
  }
  public class TFormShop
  {
    public bool visible;
    public bool browse;
    public string caption;
    public string youhave;
    public int BuyerMoney;
    public bool ButBuyVisible;
    public bool ButSellVisible;
    public bool CanSelect;
    public string Label1;
    public string TLabel;
    public List<ShopItem> InventoryGrid = new List<ShopItem>();
    public int maxshowcount = 1;
    /// <summary>
    /// Static, so every shop shares this spacing.
    /// </summary>
    public static int shopitemspacer = 10;
    public int startindex;

    public void clearRect()
    {
      foreach(ShopItem si in InventoryGrid)
      {
        si.rect = new Rectangle(0, 0, 0, 0);
      }
    } // clearRect()

  } // TFormShop
}
