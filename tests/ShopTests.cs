/*
 * Drives the shop screens through GameRun commands, once with no billing data and once with
 * billing events and native dialog answers injected by reflection. Start clears the billing
 * managers' fields before starting a world. Raise fires an event field of GoogleIABManager, and
 * Dispatch calls a named handler of ObjCDispatcher. Each test calls Start first, so that the later
 * helper calls act on that test's world.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The coin and crown shops on the unpaid billing stand-ins, and a purchase answered by the test's own billing calls.</summary>
	public class ShopTests
	{
		/// <summary>
		/// Covers public and non-public, static and instance members, so private event fields can
		/// be read and written.
		/// </summary>
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		/// <summary>A fresh world whose billing events reach only this world's in-app manager.</summary>
		static void Start(params string[] prefs)
		{
			// Nulls every static field, dropping handlers that worlds from earlier tests
			// subscribed; this runs before GameRun.Start so the new world's own subscriptions are
			// kept.
			foreach (FieldInfo f in typeof(GoogleIABManager).GetFields(Any))
			{
				f.SetValue(null, null);
			}
			// Does the same for the non-public instance fields of the shared GetJarAndroidManager
			// instance.
			foreach (FieldInfo f in typeof(GetJarAndroidManager).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				f.SetValue(GetJarAndroidManager.Instance, null);
			}
			GameRun.Start(prefs);
		}

		/// <summary>Raises a billing event as the billing service would.</summary>
		static void Raise(string name, params object[] args)
		{
			// If nothing has subscribed, the field is null and the call throws
			// NullReferenceException; the arguments must match the delegate's parameters.
			Delegate d = (Delegate)typeof(GoogleIABManager).GetField(name, Any).GetValue(null);
			d.DynamicInvoke(args);
		}

		/// <summary>The native buy dialog's answer.</summary>
		static void Dispatch(string name)
		{
			var handlers = (Dictionary<string, Action<string>>)typeof(ObjCDispatcher).GetField("handlers", Any).GetValue(ObjCDispatcher.Instance);
			// The handler gets an empty string; an unknown name throws KeyNotFoundException.
			handlers[name]("");
		}

		[Fact]
		public void ShopsOpenFromTheStatusBarShowUnpaidLotsAndTheFreeLotEndsInTheNoConnectionAlert()
		{
			Start();
			// Captures the player loop log so alerts and native calls can be checked; the finally
			// block puts the previous writer back even when an assert fails.
			TextWriter log = PlayerLoop.Log;
			StringWriter seen = new StringWriter();
			PlayerLoop.Log = seen;
			try
			{
				string coins = GameRun.Do("tap mcMoneyBar/btPlus", "screen");
				Assert.Contains("tfText: Coin shop", coins);
				Assert.Contains("tfValue: Free", coins);
				Assert.Contains("tfValue: 200,000", coins);
				// Split yields one more piece than there are separators, so five unpriced lots
				// give six pieces.
				Assert.Equal(5, coins.Split("tfValue: ---").Length - 1);

				// Neither tap may open the native buy dialog; the log must show the no-connection
				// alert instead.
				GameRun.Do("tap mcItem2/btItemBuy", "tap mcItem1/btItemBuy");
				Assert.Contains("Alert:  No internet connection detected!", seen.ToString());
				Assert.DoesNotContain("unityShowBuyDialog", seen.ToString());

				string crowns = GameRun.Do("tap btToggleCrowns", "screen");
				Assert.Contains("tfText: Crown shop", crowns);
				Assert.Equal(6, crowns.Split("tfValue: ---").Length - 1);
				GameRun.Do("tap mcItem1/btItemBuy", "tap btShopClose");

				string closed = GameRun.Do("tap mcCrownBar/btPlus", "tap btShopClose", "screen");
				Assert.DoesNotContain("mcPanelShopClass", closed);
				Assert.StartsWith("page: 0 StartPage", closed);
				Assert.Equal(0, GameCore.Instance.Money);
				Assert.Equal(5, GameCore.Instance.Crowns);
				Assert.DoesNotContain("Error", seen.ToString());
			}
			finally
			{
				PlayerLoop.Log = log;
			}
		}

		[Fact]
		public void APaidLotIsGrantedOnceOnlyWhenTheBillingServiceConfirmsTheConsumedPurchase()
		{
			Start();
			// Marks billing as supported, then supplies an inventory with no owned purchases and
			// twelve products, priced $i.99 for purchase_crowns_i and $i.49 for purchase_money_i.
			Raise("billingSupportedEvent");
			var infos = new List<GoogleSkuInfo>();
			for (int i = 0; i < 6; i++)
			{
				infos.Add(new GoogleSkuInfo { productId = "purchase_crowns_" + i, price = "$" + i + ".99", title = "crowns " + i, type = "inapp" });
				infos.Add(new GoogleSkuInfo { productId = "purchase_money_" + i, price = "$" + i + ".49", title = "coins " + i, type = "inapp" });
			}
			Raise("queryInventorySucceededEvent", new List<GooglePurchase>(), infos);

			string shop = GameRun.Do("tap mcCrownBar/btPlus", "screen");
			// Crown lot 2 shows $1.99, the price of purchase_crowns_1.
			Assert.Contains("tfValue: $1.99", shop);
			GooglePurchase bought = new GooglePurchase { productId = "purchase_crowns_1" };

			// Refused: the waiting popup gives way to the failure popup, and nothing is granted.
			GameRun.Do("tap mcItem2/btItemBuy");
			Dispatch("getJarBuyWithGoogle");
			Assert.DoesNotContain("mcPopupNegativePubPageOk", GameRun.Do("screen"));
			Raise("purchaseFailedEvent", "not paid");
			GameRun.Do("tap mcPopupNegativePubPageOk");
			Assert.Equal(5, GameCore.Instance.Crowns);
			Assert.Contains("mcPanelShopClass", GameRun.Do("screen"));

			// Paid: the purchase is only consumed; the confirmed consumption grants lot 2 once and closes the shop.
			GameRun.Do("tap mcItem2/btItemBuy");
			Dispatch("getJarBuyWithGoogle");
			Raise("purchaseSucceededEvent", bought);
			// A successful purchase alone grants nothing; only the consumption event adds 15
			// crowns, taking them from 5 to 20.
			Assert.Equal(5, GameCore.Instance.Crowns);
			Raise("consumePurchaseSucceededEvent", bought);
			Assert.Equal(20, GameCore.Instance.Crowns);
			string done = GameRun.Do("tap mcPopupNegativePubPageOk", "screen");
			Assert.DoesNotContain("mcPanelShopClass", done);
			Assert.DoesNotContain("mcPopupNegativePubPageOk", done);
			Assert.Contains("tfLabel: 20", done);
			// Closing the shop after the grant must also leave the master time source running.
			Assert.False(TimeManager.Instance.MasterSource.IsPaused);
			Assert.Equal(20, GameCore.Instance.Crowns);

			// Coin lots start at button 1 with purchase_money_0: the third lot sells purchase_money_1 for 5,000.
			Assert.Contains("tfValue: $1.49", GameRun.Do("tap mcMoneyBar/btPlus", "tap mcItem3/btItemBuy", "screen"));
			Dispatch("getJarBuyWithGoogle");
			Raise("consumePurchaseSucceededEvent", new GooglePurchase { productId = "purchase_money_1" });
			// Money goes from 0 to 5000 on the consumption event alone, with no
			// purchaseSucceededEvent raised first.
			Assert.Equal(5000, GameCore.Instance.Money);
			GameRun.Do("tap mcPopupNegativePubPageOk");
		}
	}
}
