/*
 * Handles Android in-app purchases of coin and crown packs through GoogleIAB and GetJar. Two
 * tables map purchase button indexes to short product ids, and an inventory query built from them
 * fills the products array and the price cache. PurchaseProduct turns a button into a full store
 * id and asks the native activity to show a dialog offering both payment routes. The dialog
 * answers through ObjCDispatcher events that start a GetJar or Google purchase. Both routes end in
 * FinalizeInappPurchase, which maps the id back to a currency and button index for
 * HotRodInterface; failures and aborts show popups instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Norronor;

[AddComponentMenu("HotRod/HotRodInAppManager")]
public class HotRodInAppManager : MonoBehaviour 
{
	/// <summary>
	/// This is returned for any product id that has no cached price.
	/// </summary>
	public const string PRICE_NOT_AVAILABLE = "---";
	public const int EDITOR_FREE_COINS_REWARD = 10;
	/// <summary>
	/// This is button 1 in the coins table, and AndroidOnGetFreeCoinsPressed also buys it directly
	/// through GetJar.
	/// </summary>
	private const string FREE_COINS_PRODUCT_ID = "purchase_money_0";
	
	public const string ANDROID_PUBLIC_KEY = "YOUR_ANDROID_PUBLIC_KEY";
	
	/// <summary>
	/// Only a successful inventory query sets this. Until then it is null, and GetProductFromName
	/// returns null.
	/// </summary>
	private inAppPurchProduct[] products;
	/// <summary>
	/// Coin packs use keys 1 to 5 and crown packs use keys 0 to 5. The values are short ids,
	/// meaning the text after the last dot, and every lookup compares against them.
	/// </summary>
	private Dictionary<int, string> moneyIdsByButtonIndex;
	private Dictionary<int, string> crownsIdsByButtonIndex;
	/// <summary>
	/// Store-formatted price strings keyed by short product id, filled after the inventory query
	/// succeeds.
	/// </summary>
	private Dictionary<string, string> pricesByProductIds;
	/// <summary>
	/// Short id of the product whose buy dialog is open. The GetJar and Google buy handlers read it
	/// when the native dialog replies.
	/// </summary>
	private string productNameInProgress = string.Empty;
	
	/// <summary>
	/// True while a purchase is pending; onEndProcessing reads it to decide whether to report an
	/// abort.
	/// </summary>
	private bool isProcessing;
	
	private bool getJarReceivedSuccessEvent;
	
	// Andrioid In App Manager Bridge
	private bool androidIsBillingSupported;
	/// <summary>
	/// Set when a query is sent and cleared when it succeeds, so AndroidOnApplicationResumed won't
	/// send another query while one is pending.
	/// </summary>
	private bool androidIsQueryInventoryLocked;
	private bool androidIsQueryInventoryOk;
	
	// Callbacks
	private static Action<string> provideContentCallback;
	private static Action<string> finishTransactionCallback;
	
	private static Action<string> processingCallback;
	private static Action<string> endProcessingCallback;
	
	protected static HotRodInAppManager instance = null;
	public static HotRodInAppManager Instance
	{
		get { return instance; }
	}
	
	void Awake()
	{
		Asserts.Assert(null == instance);
		instance = this;
		
		InitializeMoneyIdsByButtonIndex();
		InitializeCrownIdsByButtonIndex();
		pricesByProductIds = new Dictionary<string, string>();
		isProcessing = false;
	}
	
	private void InitializeMoneyIdsByButtonIndex()
	{
		moneyIdsByButtonIndex = new Dictionary<int, string>();
		
		moneyIdsByButtonIndex.Add(1, FREE_COINS_PRODUCT_ID);
		moneyIdsByButtonIndex.Add(2, "purchase_money_1");
		moneyIdsByButtonIndex.Add(3, "purchase_money_2");
		moneyIdsByButtonIndex.Add(4, "purchase_money_3");
		moneyIdsByButtonIndex.Add(5, "purchase_money_4");
	}
	
	private void InitializeCrownIdsByButtonIndex()
	{
		crownsIdsByButtonIndex = new Dictionary<int, string>();
		
		crownsIdsByButtonIndex.Add(0, "purchase_crowns_0");
		crownsIdsByButtonIndex.Add(1, "purchase_crowns_1");
		crownsIdsByButtonIndex.Add(2, "purchase_crowns_2");
		crownsIdsByButtonIndex.Add(3, "purchase_crowns_3");
		crownsIdsByButtonIndex.Add(4, "purchase_crowns_4");
		crownsIdsByButtonIndex.Add(5, "purchase_crowns_5");
	}
	
	void Start () 
	{						
	}
	
	private void provideContent(string productIdentifier)
	{
		isProcessing = false;
		// The app now should provide the content... send it to the OnGUI/State machine	
		FinalizeInappPurchase(productIdentifier);
	}
	
	private void restoreContent(string productIdentifier)
	{
	}
	
	private void onFinishTransaction(string param)
	{
		// Only a leading '1' counts as success; any other first character shows the failed popup.
		bool isSuccessful = (param[0] == '1');
		
		isProcessing = false;
		
		if(!isSuccessful)
		{
			HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppFailed);
		}
	}
	
	private void onProcessing(string productId)
	{
		isProcessing = true;
		HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppWaiting);
	}
	
	private void onEndProcessing(string productId)
	{	
		// If the flag is still set at this point, nothing cleared it on success, so the purchase
		// is reported as aborted.
		if(isProcessing)
		{
			HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppAborted);
		}
		
		isProcessing = false;
	}
	
	
	/// Android Bridge
	// AndroidInitializeInapps
	// This method should be called right after Start (to authomatically sync with buy / get jar managers) or whenever the user clicks the purchase button.
	public void AndroidInitializeInapps()
	{
		GoogleIABManager.Init();
		GoogleIAB.init(ANDROID_PUBLIC_KEY);
		
		// The inventory is queried only from this event, so products and prices stay empty until
		// billing support is confirmed.
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
		
		AndroidRegisterToGoogleIabManagerEvents();
		AndroidRegisterToGetJarAndroidManagerEvents();
		AndroidRegisterToObjDispatcherEvents();
	}
	
	
	
	private void BillingSupportedEvent() 
	{
		androidIsBillingSupported = true;
		
		AndroidQueryInventory();
	}
	
	// Should be called from onApplicationResumed()
	public void AndroidOnApplicationResumed()
	{
		// Call query inventory if the billing is supported, the query inventory and not success (user permission, internet connection, etc)
		if(androidIsBillingSupported && !androidIsQueryInventoryOk && !androidIsQueryInventoryLocked)
		{
			AndroidQueryInventory();
		}
	}

	private void AndroidQueryInventory()
	{
		// Locking the query inventory, so we won't call it multiple times when calling androidInitializeInapps or onApplicationResumed()
		androidIsQueryInventoryLocked = true;
		
		// Registering for queryInventory callbacks
		GoogleIABManager.queryInventorySucceededEvent += AndroidQueryInventorySucceded;
		// These handlers are added for each query and removed by both result handlers, so each
		// result is handled once.
		GoogleIABManager.queryInventoryFailedEvent += AndroidQueryInventoryFailed;
		
		// Sending query inventory
		GoogleIAB.queryInventory(GetProductsSkusList(string.Empty).ToArray());
	}
	
	private void AndroidQueryInventorySucceded(List<GooglePurchase> purchases, List<GoogleSkuInfo> infos)
	{
		// We should release the queryInventory event lock.
		androidIsQueryInventoryLocked = false;
		androidIsQueryInventoryOk = true;
		
		// Setting the inventory
		AndroidSetInventory(infos);
		// This must come after AndroidSetInventory, because restoring looks each purchase up in
		// the new products array.
		AndroidRestorePurchases(purchases);
		SetPricesFromInappPurchaseProducts();
		
		AndroidRemoveQueryInventoryEvents();
	}

	private void AndroidQueryInventoryFailed(string error)
	{
		androidIsQueryInventoryOk = false;
		AndroidRemoveQueryInventoryEvents();
	}
	
	private void AndroidRemoveQueryInventoryEvents()
	{
		GoogleIABManager.queryInventorySucceededEvent -= AndroidQueryInventorySucceded;
		GoogleIABManager.queryInventoryFailedEvent -= AndroidQueryInventoryFailed;
	}

	private void AndroidRegisterToGoogleIabManagerEvents()
	{
		// Purchase Failed
		GoogleIABManager.purchaseFailedEvent += (error) => 
		{
			HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppFailed);
		};
		
		// Purchase Succeeded
		GoogleIABManager.purchaseSucceededEvent += (purchase) =>
		{
			// A Google success does not grant the product here. It consumes the product first, and
			// the consume-succeeded handler below grants it.
			AndroidPurchaseSucceeded(true, purchase);
		};
		
		// Consume Purchase Failed
		GoogleIABManager.consumePurchaseFailedEvent += (error) =>
		{
			HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppFailed);
		};
		
		// Consume Purchase Success
		GoogleIABManager.consumePurchaseSucceededEvent += (purchase) =>
		{
			// This is where Google purchases are granted, after consumeProduct in
			// AndroidPurchaseSucceeded.
			FinalizeInappPurchase(purchase.productId);
		};
	}
	
	private void AndroidRegisterToGetJarAndroidManagerEvents()
	{
		GetJarAndroidManager.Instance.purchaseSucceededEvent += (name) =>
		{
			getJarReceivedSuccessEvent = true;
			FinalizeInappPurchase(name);
		};
		
		GetJarAndroidManager.Instance.purchaseCancelledEvent += () =>
		{
			if(!getJarReceivedSuccessEvent)
			{
				HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppAborted);
			}
		};
		
		GetJarAndroidManager.Instance.purchaseFailedEvent += (name) =>
		{
			HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppFailed);
		};
	}
	
	private void AndroidRegisterToObjDispatcherEvents()
	{
		// These events come from the native buy dialog opened in AndroidPurchaseProduct. Each one
		// routes to the store the user picked, using productNameInProgress.
		ObjCDispatcher.Instance.RegisterEvent("getJarBuyWithGetJar", (str) => 
		{
			AndroidBuyWithGetJar();
		});
		
		ObjCDispatcher.Instance.RegisterEvent("getJarBuyWithGoogle", (str) => 
		{
			AndroidBuyWithGoogle();
		});
		
		ObjCDispatcher.Instance.RegisterEvent("getJarDismiss", (str) => 
		{
		});
	}
	
	private void AndroidSetInventory(List<GoogleSkuInfo> infos)
	{
		string debugStr = "#### #### AndroidSetInventory - infos.Count: " + infos.Count + "\n";
		
		// Replaces any earlier array with one entry per SKU the store returned, in the store's
		// order.
		products = new inAppPurchProduct[infos.Count];
		
		int i = 0;
		
		foreach(GoogleSkuInfo info in infos)
		{
			inAppPurchProduct item = new inAppPurchProduct();
			item.id = info.productId;
			item.price = info.price;
			item.title = info.title;
			item.description = info.description;
			item.type = info.type;
			item.isConsumable = true; // Always true!
			
			debugStr += "-] id: " + item.id + ", price: " + item.price + ", title: " + item.title + ", description: " + item.description + ", type: " + item.type + "\n";
			
			products[i++] = item;
		}
		
		Debug.Log(debugStr);
	}
	
	private void AndroidRestorePurchases(List<GooglePurchase> purchases)
	{
		foreach(GooglePurchase purchase in purchases)
		{
			AndroidPurchaseSucceeded(false, purchase);
		}
	}
	
	private void AndroidPurchaseSucceeded(bool showPopup, GooglePurchase purchase)
	{
		// Keeps only the text after the last dot, so a.b.purchase_money_2 becomes
		// purchase_money_2. An id with no dot stays whole, because LastIndexOf returns -1.
		string productId = purchase.productId.Substring(purchase.productId.LastIndexOf('.') + 1);
		

		inAppPurchProduct p = GetProductFromName(productId);
		
		if(p == null)
		{
			return;		// Is not a game product! - It must not need verification.
		}

		if(p.isConsumable)
		{
			// Every matched product is consumed, because AndroidSetInventory marks all products
			// consumable. Restored purchases pass through here too, so their consumption also
			// reaches FinalizeInappPurchase.
			GoogleIAB.consumeProduct(p.id);
		}
	}
	
	// Android - Based on the message sent from Native code, we'll ask Getjar or Google what method the user wants to use.
	// Getjar will open a web-view a redirects the user to Getjar's checkout page 
	// Google will open google's checkout page.
	
	// IMPORTANT: AndroidInitializeInapps must be called (once), to request the products inventory. AndroidPurchaseProduct is the actual purchase, and can be called as many times as needed...
	private void AndroidPurchaseProduct(string productId)
	{	
		// Without confirmed billing support this method does nothing: no dialog appears, and
		// isProcessing keeps the value PurchaseProduct gave it.
		if(androidIsBillingSupported)
		{
			productNameInProgress = productId.Substring(productId.LastIndexOf('.') + 1);
			
			// Null when GetJar has no price for the product; the dialog then receives an empty
			// GetJar price.
			int? getJarVipProducPrice = GetJarAndroidManager.Instance.GetProductPrice(productNameInProgress);
			
			using(AndroidJavaClass jc = new AndroidJavaClass("com.norronor.hotrod.HotRodActivity")) 
			{
				inAppPurchProduct product = GetProductFromName(productNameInProgress);
				
				string productName = product.title;
				string getJarVipPrice = getJarVipProducPrice.HasValue ? getJarVipProducPrice.Value.ToString() : string.Empty;
				string googlePriceFormatted = product.price;
				
				// Sends the title and both prices to a static method of the native activity, which
				// shows the choice dialog.
				jc.CallStatic("unityShowBuyDialog", productName, getJarVipPrice, googlePriceFormatted);
			}
		}
	}
	
	private void AndroidBuyWithGetJar()
	{
		HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppWaiting);
		
		inAppPurchProduct product = GetProductFromName(productNameInProgress);
		GetJarAndroidManager.Instance.BuyProduct(productNameInProgress, product.title, product.description);
	}
	
	private void AndroidBuyWithGoogle()
	{
		HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppWaiting);
		
		// Maps the short id back to the store's full id. An empty result means no purchase request
		// is sent.
		string fullyQualifiedProductId = GetFullyQualifiedProductIdForProduct(productNameInProgress);
		
		if(!string.IsNullOrEmpty(fullyQualifiedProductId))
		{
			GoogleIAB.purchaseProduct(fullyQualifiedProductId);
		}
	}
	
	public void AndroidOnGetFreeCoinsPressed()
	{
		// If the manager is null the press is ignored. If the user is not logged in, an alert is
		// shown instead of a purchase.
		if(GetJarAndroidManager.Instance != null)
		{
			if(GetJarAndroidManager.Instance.IsLogged)
			{
				inAppPurchProduct product = GetProductFromName(FREE_COINS_PRODUCT_ID);
				GetJarAndroidManager.Instance.BuyProduct(FREE_COINS_PRODUCT_ID, product.title, product.description);
			}
			else
			{
				AlertViewBindings.AlertBox(string.Empty, "No internet connection detected!", "OK");
			}	
		}
	}

	private List<string> GetProductsSkusList(string skuHeader)
	{
		// Coins come first, then crowns, and skuHeader is prefixed to each id; for example, header
		// "x." turns purchase_money_1 into x.purchase_money_1.
		List<string> productsSkuList = new List<string>();
		
		foreach(KeyValuePair<int, string> kvp in moneyIdsByButtonIndex)
		{
			productsSkuList.Add(kvp.Value);
		}
		
		foreach(KeyValuePair<int, string> kvp in crownsIdsByButtonIndex)
		{
			productsSkuList.Add(kvp.Value);
		}
		
		for(int i = 0; i < productsSkuList.Count; i++)
		{
			productsSkuList[i] = skuHeader + productsSkuList[i];
		}
		
		return productsSkuList;
	}
	
	private inAppPurchProduct GetProductFromName(string productName)
	{
		// Matching uses the short id, so any prefix before the last dot is ignored. The result is
		// null when no inventory has loaded or no id matches.
		if(products == null) return null;
		
		foreach(inAppPurchProduct product in products)
		{
			string id = product.id.Substring(product.id.LastIndexOf('.') + 1);
			
			if(productName == id)
			{
				return product;
			}
		}
		
		return null;
	}
	
	private void FinalizeInappPurchase(string productIdentifier)
	{
		HotRodInterface.Instance.ShowInAppPopup(HotRodInterface.InAppPopupType.InAppSuccess);
		
		string productId = productIdentifier.Substring(productIdentifier.LastIndexOf('.') + 1);
		
		// The currency comes from whichever table holds the id, and the button index is its key
		// there; for example, purchase_crowns_3 gives Crowns and button 3.
		HotRodInterface.Instance.InAppPurchaseCompleted(GetCurrencyTypeFromProductId(productId), GetButtonIndexFromProductId(productId));
	}
	
	private void SetPricesFromInappPurchaseProducts()
	{
		// This runs right after AndroidSetInventory has filled products. Each price goes through
		// iOSUtils._YenHack before it is cached.
		foreach(inAppPurchProduct product in products)
		{
			string price = string.Empty;
			
			if(product != null)
			{
				price = iOSUtils._YenHack(product.price);
			}
			else
			{
				price = PRICE_NOT_AVAILABLE;
			}
			
			AddProductPrice(product.id.Substring(product.id.LastIndexOf('.') + 1), price);
		}
	}
	
	private void AddProductPrice(string productId, string price)
	{
		// A short id must appear in one of the two tables. An id that is already cached has its
		// price overwritten rather than added again.
		Asserts.Assert(moneyIdsByButtonIndex.ContainsValue(productId) || crownsIdsByButtonIndex.ContainsValue(productId), "HotRodInAppData.AddProductCost(" + productId + ", " + price + ")");
		
		if(pricesByProductIds.ContainsKey(productId))
		{
			pricesByProductIds[productId] = price;
		}
		else
		{
			pricesByProductIds.Add(productId, price);
		}
	}
	
	public string GetPriceForPurchaseButton(HotRodInterface.CurrencyType buttonCurrencyType, int buttonIndex)
	{
		// For example, Coins with button 2 reads the cached price of purchase_money_1, or
		// PRICE_NOT_AVAILABLE if the inventory hasn't supplied one.
		Dictionary<int, string> productIdsByButtonIndex;
		
		if(buttonCurrencyType == HotRodInterface.CurrencyType.Coins)
		{
			productIdsByButtonIndex = moneyIdsByButtonIndex;
		}
		else
		{
			productIdsByButtonIndex = crownsIdsByButtonIndex;
		}
		
		// Any currency other than Coins selects the crowns table. An index missing from that table
		// fails this assertion.
		Asserts.Assert(productIdsByButtonIndex.ContainsKey(buttonIndex), "HotRodInAppData.GetCostForPurchaseButton(" + buttonCurrencyType + ", " + buttonIndex + ")");
		
		return GetPriceForProductId(productIdsByButtonIndex[buttonIndex]);
	}
	
	private string GetPriceForProductId(string productId)
	{
		if(pricesByProductIds.ContainsKey(productId))
		{
			return pricesByProductIds[productId];
		}
		
		return PRICE_NOT_AVAILABLE;
	}

	
	// IMPORTANT: AndroidInitializeInapps must be called (once), to request the products inventory. AndroidPurchaseProduct is the actual purchase, and can be called as many times as needed...
	public void PurchaseProduct(HotRodInterface.CurrencyType buttonCurrencyType, int buttonIndex)
	{
		Dictionary<int, string> productIdsByButtonIndex;
		
		if(buttonCurrencyType == HotRodInterface.CurrencyType.Coins)
		{
			productIdsByButtonIndex = moneyIdsByButtonIndex;
		}
		else
		{
			productIdsByButtonIndex = crownsIdsByButtonIndex;
		}
		
		Asserts.Assert(productIdsByButtonIndex.ContainsKey(buttonIndex), "HotRodInAppData.GetCostForPurchaseButton(" + buttonCurrencyType + ", " + buttonIndex + ")");
		
		// Set before the dialog is shown; onEndProcessing later reads it to decide whether to show
		// the aborted popup.
		isProcessing = true;
		
		// The lookup walks the products array, so the inventory must have loaded before any
		// purchase.
		string fullyQualifiedProductId = GetFullyQualifiedProductIdForProduct(productIdsByButtonIndex[buttonIndex]);
		
		AndroidPurchaseProduct(fullyQualifiedProductId);
	}
	
	private string GetFullyQualifiedProductIdForProduct(string productName)
	{
		// Returns the first product whose short id matches; with no match it asserts and returns
		// an empty string.
		foreach(inAppPurchProduct product in products)
		{
			if(productName.Equals(product.id.Substring(product.id.LastIndexOf('.') + 1)))
			{
				return product.id;
			}
		}
		
		Asserts.Assert(false, "HotRodInAppData.GetFulltyQualifiedProductIdForProduct(" + productName + ")");
		return string.Empty;
	}
	
	IEnumerator EditorPurchaseSuccessCoroutine(string productId)
	{
		// After a 0.25 second wait it completes through provideContent, which clears isProcessing
		// and grants the product.
		yield return new WaitForSeconds(0.25f);
		provideContent(productId);
	}
	
	
	private HotRodInterface.CurrencyType GetCurrencyTypeFromProductId(string productId)
	{
		// The coins table is checked first. An id found in neither table asserts and falls back to
		// Coins.
		if(moneyIdsByButtonIndex.ContainsValue(productId))
		{
			return HotRodInterface.CurrencyType.Coins;
		}
		else if(crownsIdsByButtonIndex.ContainsValue(productId))
		{
			return HotRodInterface.CurrencyType.Crowns;	
		}
		
		Asserts.Assert(false, "HotRodInAppData.GetCurrencyTypeFromProductId(" + productId + ")");
		return HotRodInterface.CurrencyType.Coins;
	}
	
	private int GetButtonIndexFromProductId(string productId)
	{
		Dictionary<int, string> productIdsByButtonIndex;
		
		if(moneyIdsByButtonIndex.ContainsValue(productId))
		{
			productIdsByButtonIndex = moneyIdsByButtonIndex;
		}
		else if(crownsIdsByButtonIndex.ContainsValue(productId))
		{
			productIdsByButtonIndex = crownsIdsByButtonIndex;
		}
		else
		{
			Asserts.Assert(false, "HotRodInAppData.GetButtonIndexFromProductId(" + productId + ")");
			return -1;
		}
		
		// Returns the key of the matching entry, so purchase_money_3 gives 4. If neither table
		// holds the id, the result is -1.
		foreach(KeyValuePair<int, string> kvp in productIdsByButtonIndex)
		{
			if(productId.Equals(kvp.Value))
			{
				return kvp.Key;
			}
		}
			
		Asserts.Assert(false, "HotRodInAppData.GetButtonIndexFromProductId(" + productId + ")");
		return -1;
	}
	
	/// <summary>
	/// One store SKU as copied from GoogleSkuInfo. price holds the store's formatted string, not a
	/// number.
	/// </summary>
	public class inAppPurchProduct
	{
		public string description;
		public string title;
		public string price;
		public string id;
		public string type;
		public bool isConsumable;
		
		public override string ToString()
		{
			return id + ", " + title + " (" + description + "), price: " + price + ", type: " + type;
		}
	}
}
