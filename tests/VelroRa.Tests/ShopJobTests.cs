using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The Shop job as a player does it: the title's Shop button, two draws with the shop's start button,
	// the collection (FileMenu SHOP_LOAD) showing what is owned, then Create's shop-load menu item loads an owned
	// item into the editor. Ownership is kept in Preference (a new Preference reads it back).
	[Collection("Game")]
	public class ShopJobTests
	{
		readonly GameHost game;

		public ShopJobTests(GameHost game)
		{
			this.game = game;
		}

		static string Scene(StageGacha stage)
		{
			return Screen.Field(stage, "scene").ToString();
		}

		// taps thumbnails on the file menu's 3-D shelf (of those on the screen, the nearest to the target)
		// until the target is the chosen one
		void Choose(FileMenu menu, int target)
		{
			// At most ten taps, each bringing the selection nearer the target.
			for (int k = 0; k < 10 && game.Do(() => menu.GetSelectedThumbNail()) != target; k++)
			{
				game.Tap(game.Do(() =>
				{
					Camera cam = (Camera)Screen.Field(menu, "cam1");
					Rectangle rc = (Rectangle)Screen.Field(menu, "vpRect");
					Viewport vp = new Viewport(rc);
					// The shelf is three wide, spaced 40 apart. Item i is at column i%3 and row
					// i/3, so item 7 sits at (40, -80). The nearest item on screen that lies well
					// inside the viewport is the one tapped.
					return Enumerable.Range(0, menu.GetFileThumbnailList().Count)
						.OrderBy(i => Math.Abs(i / 3 - target / 3) + Math.Abs(i % 3 - target % 3))
						.Select(i => vp.Project(new Vector3(i % 3 * 40, -(i / 3) * 40, 0), cam.ProjectionMatrix, cam.ViewMatrix, Matrix.Identity))
						.Select(v => new Vector2(v.X, v.Y))
						.First(v => rc.Contains(v) && Vector2.Distance(v, rc.Center.ToVector2()) < rc.Height / 2 - 60);
				}));
				// Waits up to 120 frames for the shelf to stop moving, then two more frames before
				// checking the selection.
				game.RunUntil(() => ((Vector3)Screen.Field(menu, "targetPos")).X < 0 && (float)Screen.Field(menu, "animCount") <= 0, 120);
				game.RunUntil(() => false, 2);
			}
			Assert.Equal(target, game.Do(() => menu.GetSelectedThumbNail()));
		}

		[Fact]
		public void DrawTwiceThenLoadAnOwnedItemInCreate()
		{
			game.Do(() =>
			{
				Preference preference = Game1.instance.preference;
				// Clears every shop's ownership, so only these draws set bits.
				preference.SetGacha(new int[preference.GetGacha().Length]);
				preference.SaveData();
			});
			StageGacha shop = Screen.FromTitle<StageGacha>(game, "ShopButton");
			Assert.True(game.RunUntil(() => Scene(shop) == "SELECT" && ((ButtonObject)Screen.Field(shop, "gachaButton")).Enable, 300));
			int no = game.Do(() => (int)Screen.Field(shop, "shopNo"));
			int coins = game.Do(() => Game1.instance.coin.GetCoinNum());
			for (int k = 0; k < 2; k++)
			{
				game.Tap(game.Do(() => Screen.Center(Screen.Field(shop, "gachaButton"))));
				Assert.True(game.RunUntil(() => Scene(shop) == "RESULT", 300));
				// A tap away from the buttons closes the result back to SELECT.
				game.Tap(new Vector2(10, 400));
				Assert.True(game.RunUntil(() => Scene(shop) == "SELECT", 10));
			}
			// Each of the two draws costs the shop's price.
			Assert.Equal(coins - 2 * game.Do(() => Game1.instance.shop.GetShopPrice(no)), game.Do(() => Game1.instance.coin.GetCoinNum()));
			// Ownership is a bitmask, with bit i for item i. Two draws may give the same item, so
			// one or two bits are set.
			int owned = game.Do(() => new Preference().GetGacha()[no]);
			Assert.InRange(Enumerable.Range(0, 31).Count(i => (owned >> i & 1) != 0), 1, 2);

			// the collection: the owned items are drawn in colour, the others black (Shop.HasItem)
			game.Tap(game.Do(() => Screen.Center(Screen.Field(shop, "collectionButton"))));
			Assert.True(game.RunUntil(() => Scene(shop) == "COLLECTION" && (int)Screen.Field(Screen.Field(shop, "fileMenu"), "shopPhase") == 1, 300));
			int n = game.Do(() => Game1.instance.shop.GetItemNum(no));
			Assert.Equal(Enumerable.Range(0, n).Select(i => (owned >> i & 1) != 0),
				game.Do(() => Enumerable.Range(0, n).Select(i => Game1.instance.shop.HasItem(no, i) > 0).ToArray()));

			// Create, its menu, shop-load: the first owned item
			StageEditModel create = Screen.FromTitle<StageEditModel>(game, "CreateButton");
			// Taken before loading, to show that the load changed the editor.
			string empty = game.Do(() => create.MakeSaveString());
			MenuObject menu = game.Do(() => (MenuObject)Screen.Field(create, "stageMenu"));
			game.Tap(Screen.MenuItem(game, menu, 0));
			// Item 0 opens the ButtonMenu submenu, and its item 2 is shop-load.
			game.Tap(Screen.MenuItem(game, game.Do(() => menu.GetSubMenu(MenuObject.EnumMenuItems.ButtonMenu)), 2));
			FileMenu files = game.Do(() => (FileMenu)Screen.Field(create, "fileMenu"));
			Assert.True(game.RunUntil(() => (int)Screen.Field(files, "shopPhase") == 1 && files.GetFileThumbnailList().Count == n, 300));
			// The lowest owned bit is the first owned item.
			int item = Enumerable.Range(0, 31).First(i => (owned >> i & 1) != 0);
			Choose(files, item);
			game.Tap(Screen.MenuItem(game, game.Do(() => (MenuObject)Screen.Field(files, "saveLoadBtn")), 0));
			// The file menu is cleared once the load completes.
			Assert.True(game.RunUntil(() => Screen.Field(create, "fileMenu") == null, 60));

			// the editor holds the owned item's model, as loading its asset gives it
			string loaded = game.Do(() => create.MakeSaveString());
			Assert.NotEqual(empty, loaded);
			string asset = game.Do(() => FileMenu.LoadfromAssetDirect(Game1.instance.shop.GetItemAssetName(no, item)));
			// Loading the asset straight into the editor must give the same save string.
			Assert.Equal(loaded, game.Do(() => create.LoadString(asset) ? create.MakeSaveString() : null));
		}
	}
}
