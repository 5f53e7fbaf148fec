/*
 * Sells fixed coin packs through the OpenIAB plugin and credits the coins only after a purchase
 * has been consumed. Awake pairs each product id with its coin amount. OnEnable and OnDisable
 * attach and detach the store event handlers. Start registers the ids for the Google and iOS
 * stores, then initializes. Once billing is supported, the inventory is queried and every owned
 * purchase is consumed, just as a new purchase is. A successful consume plays a sound, adds the
 * coins, sets the purchase flag and posts a notification.
 */
using System.Collections.Generic;
using OnePF;
using UnityEngine;

public class IabScript : MonoBehaviour
{
	/// <summary>
	/// Parallel to COINS: the product at each index grants the coin amount at the same index.
	/// </summary>
	public readonly string[] SKUS = new string[] {
		"com.game.racing.coin.tier2",
		"com.game.racing.coin.tier3",
		"com.game.racing.coin.tier6",
		"com.game.racing.coin.tier10",
		"com.game.racing.coin.tier15",
		"com.game.racing.coin.tier50"
	};
	public readonly int[] COINS = new int[] {
		150000,
		300000,
		750000,
		2000000,
		4000000,
		20000000
	};
	
	private bool mBInitialized;
	private Dictionary<string,int> mSkuCoinMap = new Dictionary<string,int>();

	void Awake() {
		for ( int i = 0; i < SKUS.Length; i++ ) {
			// Dictionary.Add throws if an id appears twice, so ids must stay unique.
			mSkuCoinMap.Add ( SKUS[i], COINS[i] );
		}
	}
	
	void OnEnable()
	{
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}

	void OnDisable()
	{
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}
	
	void Start()
	{
		//add sku mappings
		foreach (string sku in SKUS)
		{
			// Each id is registered under the same name for both stores.
			OpenIAB.mapSku(sku, OpenIAB_Android.STORE_GOOGLE, sku);
			OpenIAB.mapSku(sku, OpenIAB_iOS.STORE, sku);
		}
		
		Initialize();
	}

	//events
	private void billingSupportedEvent()
	{
		mBInitialized = true;
		OpenIAB.queryInventory();
		Debug.Log("billingSupportedEvent");
	}
	
	private void billingNotSupportedEvent( string error )
	{
		Debug.Log("billingNotSupportedEvent: " + error);
	}
	
	private void queryInventorySucceededEvent( Inventory inventory )
	{
		Debug.Log("queryInventorySucceededEvent: " + inventory);
		if(inventory!=null)
		{
			// Owned items left from an earlier purchase are consumed here, which routes them
			// through the same crediting path as new purchases.
			List<Purchase> purchases = inventory.GetAllPurchases();
			foreach (Purchase purchase in purchases)
			{
				OpenIAB.consumeProduct(purchase);
			}
		}
	}
	
	private void queryInventoryFailedEvent(string error)
	{
		Debug.Log("queryInventoryFailedEvent: " + error);
	}

	private void purchaseSucceededEvent( Purchase purchase )
	{
		Debug.Log( "purchaseSucceededEvent: " + purchase );
		// Coins are not granted here but in the consume success handler, so a purchase that fails
		// to consume credits nothing.
		OpenIAB.consumeProduct( purchase );
	}
	
	private void purchaseFailedEvent( int errorCode, string errorMessage )
	{
		Debug.Log( "purchaseFailedEvent: " + errorMessage );
	}
	
	private void consumePurchaseSucceededEvent( Purchase purchase )
	{
		Debug.Log( "consumePurchaseSucceededEvent: " + purchase );
		UIAudioManager.instance.PlayPurchaseSound();
		string sku = purchase.Sku;
		// Throws KeyNotFoundException for an id not listed in SKUS.
		int coins = mSkuCoinMap[sku];
		DBHandler.instance.AddCoin( coins );
		DBHandler.instance.iap = true;

		NotificationCenter.DefaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
	}
	
	private void consumePurchaseFailedEvent( string error )
	{
		Debug.Log("consumePurchaseFailedEvent: " + error);
	}

	public void Initialize()
	{
		string AndroidPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        
        Options options = new Options();
        // Timeouts are in milliseconds: 20 seconds for the inventory check, 10 for store
        // discovery.
        options.checkInventoryTimeoutMs = 20000;
        options.discoveryTimeoutMs = 10000;
        options.checkInventory = false;
        options.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
        options.prefferedStoreNames =  new string[] {OpenIAB_Android.STORE_GOOGLE};
        options.storeKeys = new Dictionary<string, string> {{OpenIAB_Android.STORE_GOOGLE, AndroidPublicKey}};
        options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
		
		OpenIAB.init(options);
	}
	
	public void Purchase( int skuIndex )
	{
		// skuIndex indexes SKUS directly; a value outside 0–5 throws before any store call.
		OpenIAB.purchaseProduct( SKUS[skuIndex], string.Empty );
	}
}
