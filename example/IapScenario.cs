/*
 * Runs in-app purchases as an Android player build would, against the scenario's AppStore and
 * Sweet Pricing SDK classes, whose prices, queued failures and product SKUs it sets. The sections
 * cover catalogue validation and price overrides, store SKUs with and without a Sweet Pricing
 * variant, billing start under different platforms and init data, inventory queries with failures
 * and retries, purchases, restore, purchased state and the store view. startDevice wipes the
 * engine, PlayerPrefs and store state, so it is called again before each case that counts store
 * calls or queues failures. Billing is created through create, and stack builds a fresh analytics
 * object on the shared Crunchy collector.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.ObroVia.tlpiab;
using OnePF;
using Servers;
using UnityEngine;
using SweetPricingSdk = Android.com.sweetpricing.SweetPricing;

// In-app purchases as a player build on Android runs them: the catalogue, TLPIAB on the OpenIAB store stand-in,
// which answers unpaid.
public static class IapScenario {
  /// <summary>
  /// The same key goes to the Google Play store object and to the Android init data.
  /// </summary>
  public const string KEY = "google-play-public-key";
  public static readonly IAP.Store google = new IAP.GooglePlayStore(KEY);

  // The game's analytics, keeping what it was told.
  public class RecordingAnalytics : LORVARELAnalytics {
    public readonly List<IAnalyticsEvent> events = new List<IAnalyticsEvent>();
    /// <summary>
    /// Keeps the event, then returns an already successful report, so callers never have to wait.
    /// </summary>
    public LORVARELAnalyticsReport report(IAnalyticsEvent data) {
      events.Add(data);
      return new LORVARELAnalyticsReport(F.lazyLift(Future.successful(true)));
    }
  }

  public class Catalogue {
    public readonly PermanentIAP removeAds;
    public readonly ConsumableIAP coins;
    public readonly VirtualCurrencyIAP gems;
    public readonly SubscriptionIAP vip;
    /// <summary>
    /// A new array on every read, in the order removeAds, coins, gems, vip.
    /// </summary>
    public ImmutableArray<IAP> all => ImmutableArray.Create<IAP>(removeAds, coins, gems, vip);

    public Catalogue() {
      // Product 7 with a default SKU and two price points, p099 and p299, priced 99 and 299.
      var group = SweetPricingGroup.create(new ProductId(7), new SPSku("default"), ImmutableList.Create(
        new PricePoint(new SPSku("p099"), new Price(99)), new PricePoint(new SPSku("p299"), new Price(299))
      ));
      // removeAds and vip are built through constructors, while coins and gems are filled field by
      // field as an asset would be.
      removeAds = new PermanentIAP(listing("Remove ads"), new Price(199), "remove_ads", group.some());
      coins = unitySerialized<ConsumableIAP>(("androidSku", "coins_small"), ("priceEuroCents", 99));
      gems = unitySerialized<VirtualCurrencyIAP>(("androidSku", "gems_pack"), ("priceEuroCents", 499), ("_amount", 500), ("_extraAmount", 50));
      vip = new SubscriptionIAP(
        listing("VIP"), new Price(999), "vip_monthly", F.none<SweetPricingGroup>(),
        SubscriptionIAP.GooglePlay.BillingPeriod.Monthly, 7u.some()
      );
    }
  }

  public static IAPListing listing(string title) => new IAPListing { title = title, description = title + " for good" };

  // Plays Unity's deserialization of an IAP held in a game asset: serialized fields set, none left null.
  public static A unitySerialized<A>(params (string field, object value)[] values) where A : IAP {
    // true allows a non-public constructor. Listing and Sweet Pricing fields are filled first so
    // none of them is left null.
    var iap = (A) Activator.CreateInstance(typeof(A), true);
    set(iap, "_defaultLanguageListing", listing(typeof(A).Name));
    set(iap, "_sweetPricing", new SweetPricingGroupOption());
    // Applied after the defaults above, so a given value can replace them.
    foreach (var (field, value) in values) set(iap, field, value);
    return iap;
  }

  // The per-store prices set in the inspector.
  public static IDictionary<IAP.StoreKind, int> priceOverrides(IAP iap) =>
    (IDictionary<IAP.StoreKind, int>) typeof(IAP).GetField("overridePriceOnStore", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(iap);

  /// <summary>
  /// Walks from the runtime type up through each base type with DeclaredOnly, so a private field
  /// declared on a base class is found, which GetField on the derived type would miss. The first
  /// match wins, and a name found nowhere throws ArgumentException carrying that name.
  /// </summary>
  public static void set(object obj, string field, object value) {
    for (var t = obj.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (f != null) { f.SetValue(obj, value); return; }
    }
    throw new ArgumentException(field);
  }

  // A fresh install on an Android device with Google Play; the store knows the catalogue's prices,
  // and Sweet Pricing's variant gives product 7 the "p299" price point.
  public static void startDevice() {
    // Clears engine state and PlayerPrefs, so each call plays a fresh install.
    EngineHost.reset();
    PlayerPrefs.DeleteAll();
    Application.platform = RuntimePlatform.Android;
    Application.isEditor = false;
    Application.identifier = "com.example.game";
    // remove_ads is priced under its plain SKU and under each price-point SKU of removeAds' Sweet
    // Pricing group.
    foreach (var (sku, price) in new[] {
      ("remove_ads", "1.99 €"), ("remove_ads_p099", "0.99 €"), ("remove_ads_p299", "2.99 €"),
      ("coins_small", "0.99 €"), ("gems_pack", "4.99 €"), ("vip_monthly", "9.99 €")
    }) AppStore.catalogue[sku] = price;
    // The variant maps product 7 to the p299 price point; section 2 switches it to default and
    // back.
    SweetPricingSdk.productSkus[7] = "p299";
  }

  /// <summary>
  /// Android init data carrying KEY, the same key google was built with.
  /// </summary>
  public static TLPIAB.InitData googlePlay => new TLPIAB.InitData(
    new Either<TLPIAB.IOSInitData, TLPIAB.AndroidInitData>(new TLPIAB.AndroidInitData(KEY.some()))
  );

  // As the game starts billing.
  public static ITLPIAB create(LORVARELAnalytics analytics, Catalogue c, Option<TLPIAB.InitData> init, IAP.Store store = null) =>
    TLPIAB.create(analytics, init, c.all, new SweetPricingInitialized().some(), store ?? google);

  // Runs frames of the given length until the future completes.
  public static Option<A> await<A>(Future<A> f, int maxFrames = 200, float frameTime = 1 / 60f) {
    // Stops as soon as the future completes or after maxFrames. For example, section 4's 300
    // frames of 0.5 s allow 150 s of engine time. Returns None if the future never completed.
    for (var i = 0; i < maxFrames && !f.isCompleted; i++) EngineHost.frame(frameTime);
    return f.value;
  }

  static void section(string name) => Console.WriteLine($"\n== {name}");
  static void say(string msg) => Console.WriteLine($"  {msg}");

  public static void run() {
    startDevice();
    EngineHost.printLogs = false;
    var c = new Catalogue();
    // The game's analytics stack, with the Crunchy collector; the config's GA whitelist names the billing events.
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    // Each call sets the whitelist again before building an analytics object on the shared
    // collector. Sections that read events take a new one.
    AdsScenario.PrintingAnalytics stack() {
      LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet.Create("tlpiab_purchase", "tlpiab_query_skus_error");
      return AdsScenario.analytics(collector);
    }

    section("1. Catalogue");
    // Whitespace-only title and SKU, to list what validate reports for an empty product.
    var broken = new PermanentIAP(new IAPListing { title = "  " }, new Price(50), " ", F.none<SweetPricingGroup>());
    say($"validate(Amazon) of an empty one: {string.Join(" | ", broken.validate(IAP.AmazonStore.instance))}");
    say($"validate(GooglePlay) of {c.vip}: [{string.Join(" | ", c.vip.validate(google))}]");
    // A SKU with spaces and punctuation and a price of 50. An Amazon override of 99 then shows
    // that price(Amazon) follows the override while price(GooglePlay) does not.
    var overridden = unitySerialized<ConsumableIAP>(("androidSku", "Coins Pack-1!"), ("priceEuroCents", 50));
    priceOverrides(overridden)[IAP.StoreKind.Amazon] = 99;
    say($"price(GooglePlay) = {overridden.price(IAP.StoreKind.GooglePlay)}, price(Amazon) with its override = {overridden.price(IAP.StoreKind.Amazon)}");
    // A title over the 55-character limit; onValidate's effect on it and on the SKU is printed.
    overridden.defaultLanguageListing.title = "A title that runs on and on, well past the fifty-five characters allowed";
    overridden.onValidate();
    say($"after onValidate: sku '{overridden.uniqueId}', title '{overridden.defaultLanguageListing.title}'");

    section("2. Store SKUs");
    var sp = new SweetPricingInitialized();
    foreach (var store in new[] { IAP.AppleStore.instance, IAP.AmazonStore.instance, google })
      say($"{store.storeKind}: {c.removeAds.skuForSession(store, F.none<Variant>()).store}");
    say($"session variant (product 7 -> {sp.variant.getProductSku(new ProductId(7))}): {c.removeAds.skuForSession(google, sp.variant.some())}");
    // Switches product 7 to the default price point for one call, then back to p299.
    SweetPricingSdk.productSkus[7] = "default";
    say($"default price point: {c.removeAds.skuForSession(google, new SweetPricingInitialized().variant.some())}");
    SweetPricingSdk.productSkus[7] = "p299";
    say($"allSkusForStore(GooglePlay, sp on): {string.Join(", ", c.removeAds.allSkusForStore(google, true))}");
    say($"allSkusForStore(GooglePlay, sp off): {string.Join(", ", c.removeAds.allSkusForStore(google, false))}");

    section("3. Billing start");
    var analytics = stack();
    // Billing is created once as the editor, then on a device with no init data, then for Amazon
    // with no key.
    Application.isEditor = true;
    say($"in the editor: {describe(create(analytics, c, googlePlay.some()))}");
    Application.isEditor = false;
    say($"on a device without init data: {describe(create(analytics, c, F.none<TLPIAB.InitData>()))}");
    var amazonInit = new TLPIAB.InitData(new Either<TLPIAB.IOSInitData, TLPIAB.AndroidInitData>(new TLPIAB.AndroidInitData(F.none<string>())));
    say($"Amazon store, not on this device: {describe(create(analytics, c, amazonInit.some(), IAP.AmazonStore.instance))}");
    // A fresh device with one query failure queued, so the first inventory query fails with
    // response 6.
    startDevice();
    AppStore.queryFailures.Enqueue("Error refreshing inventory (querying prices of items). (response: 6:Error)");
    var iab = create(analytics, c, googlePlay.some());
    var supported = await(iab.billingSupported).get;
    say($"Google Play: {describe(iab)}");

    section("4. Inventory");
    // vip's price is read through the billing-supported object and the rest through iab. Up to 300
    // frames of 0.5 s let the retry after the failure run.
    foreach (var iap in c.all) say($"{iap}: {await(iap == c.vip ? supported.get.getState(iap).storePrice : iab.getState(iap).storePrice, 300, 0.5f)}");
    say($"store calls (the first failed with response 6, tried again 2 s later): {string.Join("; ", AppStore.calls.Where(s => s.StartsWith("query")))}");
    var failing = stack();
    startDevice();
    // Five failures queued, then 40 frames of 1 s, let the retries run before the query calls and
    // reported errors are counted.
    for (var i = 0; i < 5; i++) AppStore.queryFailures.Enqueue("(response: -1001:Remote exception during initialization)");
    await(create(failing, c, googlePlay.some()).billingSupported);
    EngineHost.frames(40, 1f);
    say($"5 failing queries ({AppStore.calls.Count(s => s.StartsWith("query"))} made): reported {string.Join(", ", failing.events.OfType<AE_TLPIAB_QuerySKUsError>().Select(e => e.errorMessage))}");

    section("5. Purchase");
    // A fresh device and analytics object; waiting for coins' price makes sure the inventory has
    // loaded before any purchase.
    startDevice();
    analytics = stack();
    iab = create(analytics, c, googlePlay.some());
    supported = await(iab.billingSupported).get;
    await(supported.get.getState(c.coins).storePrice);
    // Two purchases are asked back to back; the store calls printed before and after the first
    // completes show whether the second waits for it.
    var first = supported.get.purchase(c.removeAds);
    var second = supported.get.purchase(c.vip);
    say($"two purchases asked: store calls so far {string.Join("; ", AppStore.calls.Where(s => s.StartsWith("purchase")))}");
    say($"first = {await(first)}, then store calls {string.Join("; ", AppStore.calls.Where(s => s.StartsWith("purchase")))}");
    say($"second = {await(second)}");
    foreach (var e in analytics.events.OfType<AE_TLPIAB_Purchase>())
      say($"reported {e.eventName}: sku {e.sku}, error {e.error.map(err => $"{err.errorNo} {err.errorMsg}")}");
    // Waits until Crunchy has both tlpiab-purchase events before listing the tlpiab ones.
    AnalyticsScenario.waitFor(() => collector.events.Count(e => e.type == "tlpiab-purchase") == 2);
    foreach (var e in collector.events.Where(e => e.type.StartsWith("tlpiab")))
      say($"Crunchy got {e.type}: {string.Join("&", e.query.Where(kv => kv.Key == "sku" || kv.Key == "errorNo").Select(kv => $"{kv.Key}={kv.Value}"))}");

    section("6. Consume and restore");
    // The store answers every purchase unpaid, so there is no purchase result to consume.
    say("consume: no purchase result to consume, every purchase ended unpaid");
    supported.get.restorePurchases();
    EngineHost.frames(3);
    say($"restorePurchases: store calls {AppStore.calls.Last()}, nothing held to restore");

    section("7. Is X purchased?");
    foreach (var iap in c.all)
      say($"{iap}: isPurchased {supported.get.getState(iap).isPurchased.value}, bool {supported.get.isPurchased(iap).value}, {iab.getState(iap).isPurchasedBool().value}");

    section("8. Store view");
    // The Sweet Pricing SDK records each tracked call, and the method names are printed.
    supported.get.trackStoreView();
    say($"Sweet Pricing tracked: {string.Join(", ", SweetPricingSdk.tracked.Select(t => t.method))}");
  }

  /// <summary>
  /// The type name shows which billing implementation create chose, and billingSupported is awaited
  /// for up to 200 frames.
  /// </summary>
  static string describe(ITLPIAB iab) => $"{iab.GetType().Name}, billing {await(iab.billingSupported)}";
}
