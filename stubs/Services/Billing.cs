// Stand-in for the Google in-app billing and GetJar plug-ins: billing is never supported, nothing is sold or granted.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
}

public class GoogleSkuInfo
{
	public string productId, price, title, description, type;
}

/// <summary>Billing calls are logged and answered by nothing.</summary>
public static class GoogleIAB
{
	public static void init(string publicKey)
	{
		Debug.Log("GoogleIAB.init: billing not supported");
	}

	public static void queryInventory(string[] skus)
	{
		Debug.Log("GoogleIAB.queryInventory: no products");
	}

	public static void purchaseProduct(string sku)
	{
		Debug.Log("GoogleIAB.purchaseProduct " + sku + ": not paid");
	}

	public static void consumeProduct(string sku)
	{
		Debug.Log("GoogleIAB.consumeProduct " + sku);
	}
}

/// <summary>The billing events; nothing here raises them.</summary>
public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent, purchaseFailedEvent, consumePurchaseFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;

	public static void Init()
	{
	}
}

namespace GetJar.Android.SDK.Unity
{
	public class Pricing
	{
		public int price;

		public Pricing(int price)
		{
			this.price = price;
		}
	}
}

/// <summary>Never logged in; knows no prices; buys nothing.</summary>
public class GetJarAndroidManager
{
	public static readonly GetJarAndroidManager Instance = new GetJarAndroidManager();

	public event Action<string> purchaseSucceededEvent, purchaseFailedEvent;
	public event Action purchaseCancelledEvent;

	public bool IsLogged
	{
		get { return false; }
	}

	public void StartUserAuth(Dictionary<string, GetJar.Android.SDK.Unity.Pricing> prices)
	{
		Debug.Log("GetJar.StartUserAuth: not logged in");
	}

	public int? GetProductPrice(string product)
	{
		return null;
	}

	public void BuyProduct(string id, string title, string description)
	{
		Debug.Log("GetJar.BuyProduct " + id + ": not paid");
	}
}
