// Stand-in for the OpenIAB Unity plugin (OnePF) and the app store behind it: a plain store that answers unpaid.
// Its answers reach the game as the plugin's do, through OpenIABEventManager's events, on that object's next Update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OnePF {
  public enum OptionsVerifyMode { VERIFY_EVERYTHING, VERIFY_SKIP }
  public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

  public class Options {
    public string[] prefferedStoreNames;
    public string[] availableStoreNames = new string[0];
    public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
    public OptionsVerifyMode verifyMode = OptionsVerifyMode.VERIFY_SKIP;
    public SearchStrategy storeSearchStrategy;
  }

  public static class OpenIAB_Android {
    public const string STORE_GOOGLE = "com.google.play";
    public const string STORE_AMAZON = "com.amazon.apps";
  }

  public class Purchase {
    public int PurchaseState;
    public string Sku, Token, OriginalJson, Signature;
    public override string ToString() => $"SKU:{Sku};state:{PurchaseState};token:{Token}";
  }

  public class SkuDetails {
    public string Sku, Price;
    public override string ToString() => $"[SkuDetails: sku = {Sku}, price = {Price}]";
  }

  public class Inventory {
    readonly List<Purchase> purchases;
    readonly List<SkuDetails> skus;
    internal Inventory(List<Purchase> purchases, List<SkuDetails> skus) { this.purchases = purchases; this.skus = skus; }
    public List<Purchase> GetAllPurchases() => purchases;
    public List<SkuDetails> GetAllAvailableSkus() => skus;
    public Purchase GetPurchase(string sku) => purchases.FirstOrDefault(p => p.Sku == sku);
    public override string ToString() => $"{{purchases: [{string.Join(", ", purchases)}], skus: [{string.Join(", ", skus)}]}}";
  }

  public class OpenIABEventManager : MonoBehaviour {
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<Inventory> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<Purchase> purchaseSucceededEvent;
    public static event Action<int, string> purchaseFailedEvent;
    public static event Action<Purchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;
    public static event Action<string> transactionRestoredEvent;

    internal static readonly List<Action> s_Pending = new List<Action>();

    void Update() {
      var due = s_Pending.ToArray();
      s_Pending.Clear();
      foreach (var message in due) message();
    }

    internal static void billingSupported(bool supported) {
      if (supported) billingSupportedEvent?.Invoke(); else billingNotSupportedEvent?.Invoke("Billing isn't supported");
    }
    internal static void queryInventory(Inventory inventory, string error) {
      if (error == null) queryInventorySucceededEvent?.Invoke(inventory); else queryInventoryFailedEvent?.Invoke(error);
    }
    internal static void purchase(Purchase p, int code, string error) {
      if (p != null) purchaseSucceededEvent?.Invoke(p); else purchaseFailedEvent?.Invoke(code, error);
    }
    internal static void consume(Purchase p, string error) {
      if (error == null) consumePurchaseSucceededEvent?.Invoke(p); else consumePurchaseFailedEvent?.Invoke(error);
    }
    internal static void restored(string sku) => transactionRestoredEvent?.Invoke(sku);

    internal static void clear() {
      billingSupportedEvent = null; billingNotSupportedEvent = null;
      queryInventorySucceededEvent = null; queryInventoryFailedEvent = null;
      purchaseSucceededEvent = null; purchaseFailedEvent = null;
      consumePurchaseSucceededEvent = null; consumePurchaseFailedEvent = null;
      transactionRestoredEvent = null;
      s_Pending.Clear();
    }
  }

  public static class OpenIAB {
    static void send(Action message) => OpenIABEventManager.s_Pending.Add(message);

    public static void enableDebugLogging(bool enabled, string tag) => AppStore.calls.Add($"enableDebugLogging({enabled}, {tag})");

    // Supported when a store the options name is on the device, with its key for Google Play.
    public static void init(Options options) {
      AppStore.calls.Add($"init({string.Join(",", options.availableStoreNames)}, {options.verifyMode})");
      var supported = options.availableStoreNames.Any(name =>
        AppStore.deviceStores.Contains(name) && (name != OpenIAB_Android.STORE_GOOGLE || options.storeKeys.ContainsKey(name))
      );
      send(() => OpenIABEventManager.billingSupported(supported));
    }

    public static void queryInventory(string[] skus) {
      AppStore.calls.Add($"queryInventory({string.Join(",", skus)})");
      var error = AppStore.queryFailures.Count > 0 ? AppStore.queryFailures.Dequeue() : null;
      var details = skus.Where(AppStore.catalogue.ContainsKey)
        .Select(sku => new SkuDetails { Sku = sku, Price = AppStore.catalogue[sku] }).ToList();
      var inventory = new Inventory(AppStore.held.ToList(), details);
      send(() => OpenIABEventManager.queryInventory(inventory, error));
    }

    public static void purchaseProduct(string sku, string developerPayload = "") => purchase(sku);
    public static void purchaseSubscription(string sku, string developerPayload = "") => purchase(sku);

    static void purchase(string sku) {
      AppStore.calls.Add($"purchase({sku})");
      var code = AppStore.purchaseAnswers.Count > 0 ? AppStore.purchaseAnswers.Dequeue() : -1005;
      var paid = code == 0 ? AppStore.hold(sku) : null;
      send(() => OpenIABEventManager.purchase(paid, code, AppStore.responseText(code)));
    }

    public static void consumeProduct(Purchase purchase) {
      AppStore.calls.Add($"consumeProduct({purchase.Sku})");
      var error = AppStore.held.Remove(purchase) ? null : "Item not owned (response: 8:Item not owned)";
      send(() => OpenIABEventManager.consume(purchase, error));
    }

    public static void restoreTransactions() {
      AppStore.calls.Add("restoreTransactions()");
      foreach (var p in AppStore.held.ToArray()) send(() => OpenIABEventManager.restored(p.Sku));
    }
  }

  // Not OpenIAB API: the host's side of the store. It holds nothing and every purchase ends "User canceled"
  // until the host's own calls say otherwise.
  public static class AppStore {
    // Store SKU → price text, for queryInventory.
    public static readonly Dictionary<string, string> catalogue = new Dictionary<string, string>();
    // The stores on the device.
    public static readonly HashSet<string> deviceStores = new HashSet<string> { OpenIAB_Android.STORE_GOOGLE };
    // The purchases the store holds for this user.
    public static readonly List<Purchase> held = new List<Purchase>();
    // Answers to the next purchases: 0 pays, another number fails with that response code.
    public static readonly Queue<int> purchaseAnswers = new Queue<int>();
    // Errors for the next inventory queries.
    public static readonly Queue<string> queryFailures = new Queue<string>();
    // What the game asked, in order.
    public static readonly List<string> calls = new List<string>();

    // The store holds a paid purchase of the SKU (PurchaseState 0), as after a payment.
    public static Purchase hold(string sku) {
      var n = held.Count + calls.Count;
      var token = $"token-{sku}-{n}";
      var p = new Purchase {
        PurchaseState = 0, Sku = sku, Token = token, Signature = $"signature-{n}",
        OriginalJson = $"{{\"productId\":\"{sku}\",\"purchaseToken\":\"{token}\",\"purchaseState\":0}}"
      };
      held.Add(p);
      return p;
    }

    internal static string responseText(int code) {
      switch (code) {
        case -1005: return "User canceled";
        case 6: return "Error";
        case 7: return "Item already owned";
        default: return $"Unknown error (response: {code})";
      }
    }

    public static void reset() {
      catalogue.Clear(); held.Clear(); purchaseAnswers.Clear(); queryFailures.Clear(); calls.Clear();
      deviceStores.Clear();
      deviceStores.Add(OpenIAB_Android.STORE_GOOGLE);
      OpenIABEventManager.clear();
    }
  }
}
