// Stand-in for the OpenIAB in-app billing plugin (OnePF): a store that answers at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	public enum OptionsVerifyMode { VERIFY_ONLY_KNOWN }
	public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

	public class Options
	{
		public int checkInventoryTimeoutMs, discoveryTimeoutMs;
		public bool checkInventory;
		public OptionsVerifyMode verifyMode;
		public string[] prefferedStoreNames;
		public Dictionary<string, string> storeKeys;
		public SearchStrategy storeSearchStrategy;
	}

	public static class OpenIAB_Android { public const string STORE_GOOGLE = "com.google.play"; }
	public static class OpenIAB_iOS { public const string STORE = "appstore"; }

	public class Purchase
	{
		public string Sku;
		public override string ToString() { return "SKU:" + Sku; }
	}

	public class Inventory
	{
		/// <summary>
		/// Always empty; the plugin's inventory lists owned purchases.
		/// </summary>
		public List<Purchase> GetAllPurchases() { return new List<Purchase>(); }
	}

	public static class OpenIAB
	{
		// Off: purchases fail unpaid. Only a test turns it on.
		public static bool testStorePays;

		/// <summary>
		/// Answers inside the call; the plugin answers later by message, so handlers here run
		/// before init returns.
		/// </summary>
		public static void init(Options options) { OpenIABEventManager.OnBillingSupported(); }
		public static void mapSku(string sku, string storeName, string storeSku) {}
		public static void queryInventory() { OpenIABEventManager.OnQueryInventorySucceeded(new Inventory()); }
		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (testStorePays) OpenIABEventManager.OnPurchaseSucceeded(new Purchase { Sku = sku });
			else OpenIABEventManager.OnPurchaseFailed(1, "Unpaid");
		}
		public static void consumeProduct(Purchase purchase) { OpenIABEventManager.OnConsumePurchaseSucceeded(purchase); }
	}

	// The store's answers arrive here and are raised as events, as the plugin does.
	public class OpenIABEventManager : MonoBehaviour
	{
		public static event Action billingSupportedEvent;
#pragma warning disable CS0067 // never raised: the stand-in store does not fail these
		public static event Action<string> billingNotSupportedEvent, queryInventoryFailedEvent, consumePurchaseFailedEvent;
#pragma warning restore CS0067
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<Purchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;

		void Awake() { DontDestroyOnLoad(gameObject); }

		internal static void OnBillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void OnQueryInventorySucceeded(Inventory inventory) { queryInventorySucceededEvent?.Invoke(inventory); }
		internal static void OnPurchaseSucceeded(Purchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		internal static void OnPurchaseFailed(int code, string message) { purchaseFailedEvent?.Invoke(code, message); }
		internal static void OnConsumePurchaseSucceeded(Purchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
	}
}
