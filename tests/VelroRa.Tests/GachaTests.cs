using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelroRa;
using Xunit;

namespace VelroRa.Tests
{
	// The shop's rules, on the game as it runs: StageGacha draws from the shop the player has chosen
	// (the first open one), paying that shop's price in coins and marking the drawn item owned (Shop and the
	// Preference bitmask); with fewer coins than the price there is no draw.
	[Collection("Game")]
	public class GachaTests
	{
		const int PRICE = 10;	// the offline catalog's price is 0: the tests give the chosen shop a price

		readonly GameHost host;

		public GachaTests(GameHost host)
		{
			this.host = host;
		}

		// Enters the shop and waits until the chosen shop's items and the coins are known; the shop then gets
		// PRICE, and none of its items is owned.
		StageGacha EnterShop(out int no)
		{
			host.Do(() => { Game1.instance.gameStateSignal = EnumGameStateSignal.ChangeToTitle; });
			StageGacha stage = host.Enter<StageGacha>(EnumGameStateSignal.ChangeToStageGacha);
			Shop shop = Game1.instance.shop;
			// GetOpenShopNo(0) is the chosen shop, the first open one.
			Assert.True(host.RunUntil(() => shop.IsShopReady && shop.IsShopItemReady(shop.GetOpenShopNo(0)) && Game1.instance.coin.IsCoinChecked()));
			int n = host.Do(() => shop.GetOpenShopNo(0));
			host.Do(() =>
			{
				SetPrice(shop, n, PRICE);
				// No item owned before the draw, so Owned finds only what the draw gives.
				for (int i = 0; i < shop.GetItemNum(n); i++) shop.SetItemNum(n, i, 0);
				Game1.instance.preference.GetGacha(false)[n] = 0;
			});
			no = n;
			return stage;
		}

		static void SetPrice(Shop shop, int no, int price)
		{
			// The price is kept in both shopList and shopInfo, so both are set.
			var flags = BindingFlags.NonPublic | BindingFlags.Instance;
			((List<APIShopListShop>)typeof(Shop).GetField("shopList", flags).GetValue(shop))[no].price = price;
			((APIShopInfoList[])typeof(Shop).GetField("shopInfo", flags).GetValue(shop))[no].price = price;
		}

		static int[] Owned(int no)
		{
			Shop shop = Game1.instance.shop;
			return Enumerable.Range(0, shop.GetItemNum(no)).Where(i => shop.HasItem(no, i) > 0).ToArray();
		}

		[Fact]
		public void DrawCostsTheShopsPriceAndMarksOneItemOwned()
		{
			StageGacha stage = EnterShop(out int no);
			try
			{
				host.Do(() => Game1.instance.coin.SetCoin(1000));

				Assert.True(host.Do(() => stage.StartGacha()));

				Assert.Equal(1000 - PRICE, host.Do(() => Game1.instance.coin.GetCoinNum()));
				int[] owned = host.Do(() => Owned(no));
				Assert.Single(owned);
				// One bit per item: item k owned sets 1 << k.
				Assert.Equal(1 << owned[0], host.Do(() => Game1.instance.preference.GetGacha(false)[no]));
				// saved: a fresh Preference reads the same bit
				Assert.Equal(1 << owned[0], host.Do(() => new Preference().GetGacha()[no]));
			}
			finally
			{
				// The price goes back to the catalog's 0 so later tests see the shop as it was.
				host.Do(() => SetPrice(Game1.instance.shop, no, 0));
			}
		}

		[Fact]
		public void WithTooFewCoinsThereIsNoDraw()
		{
			StageGacha stage = EnterShop(out int no);
			try
			{
				host.Do(() => Game1.instance.coin.SetCoin(PRICE - 1));

				Assert.False(host.Do(() => stage.StartGacha()));

				// A refused draw leaves the coins as they were.
				Assert.Equal(PRICE - 1, host.Do(() => Game1.instance.coin.GetCoinNum()));
				Assert.Empty(host.Do(() => Owned(no)));
				Assert.Equal(0, host.Do(() => Game1.instance.preference.GetGacha(false)[no]));
			}
			finally
			{
				host.Do(() => SetPrice(Game1.instance.shop, no, 0));
			}
		}
	}
}
