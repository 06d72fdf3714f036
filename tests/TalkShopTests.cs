/*
 * Tests of talking to Old Tomas, buying from the trader and Wixomil's guide texts, each run on the
 * shared game. Before an action, a test takes a mark in the server log, and afterwards it waits
 * with ServerGot until the expected client command appears after that mark. The screen is checked
 * with Shot against the placeholder colours. The rate test saves an account value and resets it in
 * finally. TapYes is shared by two tests and waits out the guide's tap delay.
 */
using System;
using System.Linq;
using JalsaTor;
using Microsoft.Xna.Framework;
using Xunit;
using static TelvirioTests.GameFixture;
using static TelvirioTests.Play;

namespace TelvirioTests
{
	// Talking and a quest that leads with the compass, the shop, the guide's texts
	[Collection("game")]
	public class TalkShopTests
	{
		[Fact]
		public void TalkAnswerGivesAQuestWhoseYesShowsTheCompass()
		{
			NewPlayer();
			WalkTo(18, 14);
			// Row 4 of the command menu is talk, aimed at Old Tomas at (17,13) from the tile
			// diagonal to him.
			Command(17, 13, 4);
			Until(() => App.Game1.FormTalk.Visible && App.Game1.FormTalk.MyInputVisible && App.Game1.FormTalk.inputchoises.Count == 3);
			Assert.Equal("Old Tomas", App.Game1.FormTalk.Caption);
			Assert.True(new Shot().Has(new Rectangle(560, 140, 80, 30), Color.Wheat), "the talk form");

			int mark = Mark();
			// The second of the three answers is index 1 here, and the server logs it as "ti 2".
			Tap(App.Game1.FormTalk.inputchoises[1].rect);
			ServerGot(mark, "ti 2");
			Until(() => GamePage.gameGuide.GuestionShown(), 20);
			Assert.Equal("Kill the giant rat", GamePage.gameGuide.getCurrenItem().texts[0]);
			TapYes();
			Until(() => GamePage.gameGuide.IsCompassShowing("village"));
			// The compass leads to (25,24), near where the giant rat is.
			Assert.Equal((25, 24), (GamePage.gameGuide.currentroute.currentpoint.Value.x, GamePage.gameGuide.currentroute.currentpoint.Value.y));

			// The bye button is taken 20 px inside the form's top left corner; the server then
			// gets "tq 1".
			Tap(Field<int>(Output, "byeformleft") + 20, Field<int>(Output, "byeformtop") + 20);
			ServerGot(mark, "tq 1");
			Until(() => !App.Game1.FormTalk.Visible);
			Vector2 arrow = Field<Vector2>(Output, "lastcompasspos");
			// A 32 px square around where the compass arrow was last drawn must show the arrow's
			// colour.
			Assert.True(new Shot().Has(new Rectangle((int)arrow.X - 16, (int)arrow.Y - 16, 32, 32), ColourOf("graphics/arrow")), "the compass arrow");
		}

		/// <summary>
		/// Yes, once the question has shown for a moment (a tap takes a guide's text only after 0.4 s)
		/// </summary>
		static void TapYes()
		{
			GuideItemText question = GamePage.gameGuide.getCurrenItem();
			// Ticks are 100 ns, so 6000000 is 0.6 s, past the 0.4 s before a tap counts; a
			// zero-width guide_ok means the button is not yet laid out.
			Until(() => DateTime.UtcNow.Ticks - question.starttime > 6000000 && Field<Rectangle>(Output, "guide_ok").Width > 0);
			Tap(Field<Rectangle>(Output, "guide_ok"));
		}

		[Fact]
		public void TheTraderSellsForMoney()
		{
			NewPlayer();
			WalkTo(24, 14);
			WalkTo(28, 14);
			WalkTo(29, 11);
			// Row 3 is buy, on the trader at (29,9), two tiles above the last walk's end.
			Command(29, 9, 3);
			TFormShop shop = App.Game1.FormShop;
			Until(() => shop.visible && shop.ButBuyVisible && shop.InventoryGrid.Count == 7);
			Assert.Equal(60, shop.BuyerMoney);
			ShopItem apple = shop.InventoryGrid.Single(i => i.name == "Apple");
			Assert.Equal(2, apple.money);
			Until(() => apple.rect.Width > 0);
			Assert.True(new Shot().Has(apple.rect, ColourOf("graphics/shop/shop_buy")), "the buy button");

			int mark = Mark();
			Tap(apple.rect);
			// The server gets the apple's index in the shop's grid after "sB ".
			ServerGot(mark, "sB " + shop.InventoryGrid.IndexOf(apple));
			// The apple's price of 2 takes the money from 60 to 58, both on the player and in the
			// shop.
			Until(() => Me.money == "58" && shop.BuyerMoney == 58);
			lock (Player.pickitems)
				Assert.Contains(Player.pickitems, p => p.picture == 206);

			Tap(Field<int>(Output, "byeformleft") + 20, Field<int>(Output, "byeformtop") + 20);
			ServerGot(mark, "sE");
			Assert.False(shop.visible);
		}

		[Fact]
		public void TheRateQuestionsYesIsSaved()
		{
			ToTitle();
			try
			{
				// A rate question is shown at once with No and Yes choices; for a rate task, Yes
				// sets rated to 4.
				GamePage.gameGuide.displayText("Would you like to rate Telvirio? <BR>        |No            |Yes", 0, 100, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, true, 1, false);
				Until(() => GamePage.gameGuide.GuestionShown());
				TapYes();
				Until(() => App.Game1.rated == 4);
				// Zeroed before loading, so the 4 must come from the saved account; the finally
				// block saves 0 again for later tests.
				App.Game1.rated = 0;
				App.Game1.loadAccount();
				Assert.Equal(4, App.Game1.rated);
			}
			finally
			{
				App.Game1.rated = 0;
				App.Game1.saveAccount();
			}
		}

		[Fact]
		public void AGuideTextGoesAfterItsTimeAndTheNextFollows()
		{
			ToTitle();
			GuideGone();
			GamePage.gameGuide.displayText("A short note", 0, 5, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_GOOD, GameGuide.TASKTYPE_RATE, true, 1, false);
			// The second text waits behind the first instead of replacing it, so the first is
			// still current right after both calls.
			GamePage.gameGuide.displayText("The next note", 0, 5, GameGuide.SHOW_WHENPOSSIBLE, GameGuide.TYPE_BAD, GameGuide.TASKTYPE_RATE, false, 1, false);
			Assert.Equal("A short note", GamePage.gameGuide.getCurrenItem().texts[0]);
			Until(() => GamePage.gameGuide.getCurrenItem()?.texts[0] == "The next note", 3);
			// Once the next note shows, the guide's colour is that of its type, not of the first
			// note's.
			Assert.Equal(GameGuide.TYPE_BAD, GamePage.gameGuide.getColor());
			GuideGone();
		}

		[Fact]
		public void AGuideAnimationShowsTheHandTapping()
		{
			NewPlayer();
			// The animation places a tapping hand on the sign's tile (22,12).
			GamePage.gameGuide.displayText("[type=guide;action=tap;startx=22;starty=12;time=300]", 0, 0, GameGuide.SHOW_IMMEDIATLY, GameGuide.TYPE_INFO, GameGuide.TASKTYPE_RATE, true, 1, false);
			Until(() => GamePage.gameGuide.getCurrenItem()?.animationguide != null);
			Point sign = OnScreen(22, 12);
			// Gives the hand 300 ms to be drawn before the screen is read.
			System.Threading.Thread.Sleep(300);
			Shot shot = new Shot();
			int s = TelvirioGameOutput.spritesize;
			// The searched square starts a quarter sprite right of the tile's left edge, at the
			// tile's top, and is 40 px on each side.
			Assert.True(shot.Has(new Rectangle(sign.X - s / 2 + s / 4, sign.Y - s / 2, 40, 40), ColourOf("graphics/largehand_hold")), "the hand on the sign");
		}
	}
}
