/*
 * Drives the in-app purchase layer end to end against a fake app store, a fake pricing SDK and a
 * recording analytics sink. Each test builds billing through IapScenario.create, usually via
 * start, which also waits for the inventory so that prices and owned flags are settled before any
 * purchase runs. Store behaviour is scripted by queuing values on AppStore before the call that
 * uses them: purchaseAnswers supplies one result code per purchase, and queryFailures supplies one
 * error per inventory query. Results are read back from the returned futures, from AppStore.calls
 * and AppStore.held, and from the recorded analytics events.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.ObroVia.tlpiab;
using OnePF;
using Servers;
using UnityEngine;
using Xunit;
using SweetPricingSdk = Android.com.sweetpricing.SweetPricing;

public class IapTests {
  /// <summary>
  /// A fresh catalogue per test, because xUnit builds a new instance of the class for each test and
  /// so reruns the constructor.
  /// </summary>
  readonly IapScenario.Catalogue c;
  /// <summary>
  /// Collects every analytics event the billing code emits; purchaseErrors and the query-error
  /// assertions read from it.
  /// </summary>
  readonly IapScenario.RecordingAnalytics analytics = new IapScenario.RecordingAnalytics();
  /// <summary>
  /// Google Play init data wrapped in Some; passing F.none instead makes create report billing as
  /// unsupported outside the editor.
  /// </summary>
  static readonly Option<TLPIAB.InitData> google = IapScenario.googlePlay.some();

  public IapTests() {
    IapScenario.startDevice();
    EngineHost.printLogs = false;
    c = new IapScenario.Catalogue();
  }

  /// <summary>
  /// Blocks until the future completes and unwraps it, so a test fails here if the future never
  /// completes.
  /// </summary>
  static A done<A>(Future<A> f) => IapScenario.await(f).get;

  // Billing started on Google Play, with the inventory fetched.
  ITLPSupportedIAB start(LORVARELAnalytics stack = null) {
    // The trailing .get assumes billing is supported; with unsupported init data it would throw
    // rather than return.
    var iab = done(IapScenario.create(stack ?? analytics, c, google).billingSupported).get;
    // Waiting on one store price makes sure the first inventory query has finished, so ownership
    // and price checks afterwards see the store's data.
    done(iab.getState(c.coins).storePrice);
    return iab;
  }

  /// <summary>
  /// A purchase with no error yields "ok"; a failed one yields "errorNo errorMsg", for example "6
  /// ..." for a refused purchase.
  /// </summary>
  IEnumerable<string> purchaseErrors =>
    analytics.events.OfType<AE_TLPIAB_Purchase>().Select(e => e.error.fold("ok", err => $"{err.errorNo} {err.errorMsg}"));

  [Fact]
  public void catalogueValidatesAndNormalises() {
    var broken = new PermanentIAP(new IAPListing { title = " " }, new Price(60), "", F.none<SweetPricingGroup>());
    // The same broken listing gets three problems for the Amazon store and two for Google Play,
    // while the catalogue's vip item passes for Amazon.
    Assert.Equal(3, broken.validate(IAP.AmazonStore.instance).Count());
    Assert.Equal(2, broken.validate(IapScenario.google).Count());
    Assert.Empty(c.vip.validate(IAP.AmazonStore.instance));

    var iap = IapScenario.unitySerialized<ConsumableIAP>(("androidSku", "Big Coins-2"), ("priceEuroCents", 50));
    // A per-store override wins only for its own store: Amazon reads 89 cents, while Google Play
    // falls back to the base 50.
    IapScenario.priceOverrides(iap)[IAP.StoreKind.Amazon] = 89;
    Assert.Equal(new Price(89), iap.price(IAP.StoreKind.Amazon));
    Assert.Equal(new Price(50), iap.price(IAP.StoreKind.GooglePlay));
    iap.defaultLanguageListing.title = new string('t', 60);
    // onValidate rebuilds uniqueId from the Android sku ("Big Coins-2" becomes "big_coins_2") and
    // cuts a 60-character title down to 55.
    iap.onValidate();
    Assert.Equal("big_coins_2", iap.uniqueId);
    Assert.Equal(55, iap.defaultLanguageListing.title.Length);
  }

  [Fact]
  public void storeSkusTakeTheBundlePrefixAndThePricePointSuffix() {
    Assert.Equal("com.example.game.remove_ads", c.removeAds.skuForSession(IAP.AppleStore.instance, F.none<Variant>()).store);
    Assert.Equal("com.example.game.coins_small", c.coins.skuForSession(IAP.AmazonStore.instance, F.none<Variant>()).store);
    // A pricing session adds its price point as a suffix: Google Play gets "remove_ads_p299",
    // Amazon gets the bundle prefix plus that suffix, and vip gets no suffix.
    var session = new SweetPricingInitialized().variant.some();
    var sku = c.removeAds.skuForSession(IapScenario.google, session);
    Assert.Equal(("remove_ads_p299", "p299"), (sku.store, sku.sweetPricing.get.sku));
    Assert.Equal("com.example.game.remove_ads_p299", c.removeAds.skuForSession(IAP.AmazonStore.instance, session).store);
    Assert.Equal("vip_monthly", c.vip.skuForSession(IapScenario.google, session).store);
    // Overwriting that SDK product slot with "default" makes a new session fall back to the plain
    // sku.
    SweetPricingSdk.productSkus[7] = "default";
    Assert.Equal("remove_ads", c.removeAds.skuForSession(IapScenario.google, new SweetPricingInitialized().variant.some()).store);
    // With true, the list holds the base sku and every price-point sku with its cents; with false,
    // only the base sku remains.
    Assert.Equal(new[] { "remove_ads 199", "remove_ads_p099 99", "remove_ads_p299 299" },
      c.removeAds.allSkusForStore(IapScenario.google, true).Select(s => $"{s.sku} {s.price.cents}"));
    Assert.Single(c.removeAds.allSkusForStore(IapScenario.google, false));
  }

  [Fact]
  public void createPicksTheBillingForTheBuild() {
    // In the editor the editor billing is used whatever the init data; outside it, the init data
    // and the store decide.
    Application.isEditor = true;
    Assert.IsType<EditorTLPIAB>(done(IapScenario.create(analytics, c, google).billingSupported).get);
    Application.isEditor = false;
    Assert.True(done(IapScenario.create(analytics, c, F.none<TLPIAB.InitData>()).billingSupported).isNone);
    Assert.True(done(IapScenario.create(analytics, c, google).billingSupported).isSome);
    var amazon = new TLPIAB.InitData(new Either<TLPIAB.IOSInitData, TLPIAB.AndroidInitData>(new TLPIAB.AndroidInitData(F.none<string>())));
    // Amazon init data alone is not enough; billing becomes supported only once the device reports
    // the Amazon store.
    Assert.True(done(IapScenario.create(analytics, c, amazon.some(), IAP.AmazonStore.instance).billingSupported).isNone);
    AppStore.deviceStores.Add(OpenIAB_Android.STORE_AMAZON);
    Assert.True(done(IapScenario.create(analytics, c, amazon.some(), IAP.AmazonStore.instance).billingSupported).isSome);
  }

  [Fact]
  public void inventoryGivesSessionSkuPricesAndMarksOwnedPurchases() {
    // Holding gems_pack before start lets the first inventory query mark gems as owned while coins
    // stay unowned.
    AppStore.hold("gems_pack");
    var iab = start();
    // The prices shown are those of the session skus, for example 2.99 € for the p299 remove_ads
    // sku.
    Assert.Equal("2.99 €", done(iab.getState(c.removeAds).storePrice).price);
    Assert.Equal("9.99 €", done(iab.getState(c.vip).storePrice).price);
    Assert.Equal(new[] { true, false }, new[] { c.gems, c.coins }.Select(i => iab.isPurchased(i).value));
    Assert.Equal("gems_pack", done(iab.getState(c.gems).isPurchased.value.get).sku);
  }

  [Fact]
  public void retryableQueryFailuresAreTriedFiveTimesThenReported() {
    // Five response-6 failures use up every attempt: the test expects exactly five queries, one
    // QuerySKUsError event and a price future that never completes.
    for (var i = 0; i < 5; i++) AppStore.queryFailures.Enqueue("Error refreshing inventory (response: 6:Error)");
    var iab = done(IapScenario.create(analytics, c, google).billingSupported).get;
    EngineHost.frames(60, 1f);
    Assert.Equal(5, AppStore.calls.Count(s => s.StartsWith("queryInventory")));
    Assert.Contains("(response: 6:Error)", analytics.events.OfType<AE_TLPIAB_QuerySKUsError>().Single().errorMessage);
    Assert.False(iab.getState(c.coins).storePrice.isCompleted);

    IapScenario.startDevice();
    // Four -1001 failures followed by a success still resolve the price within 60 one-second
    // frames.
    for (var i = 0; i < 4; i++) AppStore.queryFailures.Enqueue("(response: -1001:Remote exception during initialization)");
    var retried = done(IapScenario.create(analytics, c, google).billingSupported).get;
    Assert.Equal("0.99 €", IapScenario.await(retried.getState(c.coins).storePrice, 60, 1f).get.price);

    IapScenario.startDevice();
    // Response 3 is not retried, so only one query and one error event are expected.
    AppStore.queryFailures.Enqueue("(response: 3:Billing Unavailable)");
    done(IapScenario.create(analytics, c, google).billingSupported);
    EngineHost.frames(60, 1f);
    Assert.Equal(1, AppStore.calls.Count(s => s.StartsWith("queryInventory")));
    Assert.Single(analytics.events.OfType<AE_TLPIAB_QuerySKUsError>());
  }

  [Fact]
  public void paidPurchaseIsKeptAndStillPurchasedAfterARestart() {
    var iab = start();
    // Answer 0 is a successful purchase; the item is then owned, stored in PlayerPrefs under
    // "purchase|remove_ads" and reported to the pricing SDK with the price-point sku and the
    // store's original JSON.
    AppStore.purchaseAnswers.Enqueue(0);
    Assert.True(done(iab.purchase(c.removeAds)).isSome);
    Assert.True(iab.isPurchased(c.removeAds).value);
    Assert.True(PlayerPrefs.GetInt("purchase|remove_ads") == 1);
    Assert.Equal(new[] { "ok" }, purchaseErrors);
    var tracked = SweetPricingSdk.tracked.Single(t => t.method == "trackPurchase").args;
    Assert.Equal("p299", tracked[0]);
    Assert.Equal(AppStore.held.Single().OriginalJson, tracked[1]);

    // The app restarts; the store keeps what the user paid for.
    var paid = AppStore.held.ToList();
    // reset clears the fake store, so the held purchases are copied first and put back to act as
    // the store's record after the restart.
    EngineHost.reset();
    AppStore.held.AddRange(paid);
    var restarted = IapScenario.create(analytics, c, google);
    // The purchased state is read straight after create, without awaiting billing, and yields
    // details for the p299 sku.
    var details = restarted.getState(c.removeAds).isPurchased.value;
    Assert.NotNull(details.get);
    Assert.Equal("remove_ads_p299", done(details.get).sku);
    Assert.False(restarted.isPurchased(c.coins).value);
  }

  [Fact]
  public void failedPurchasesGiveNoneExceptAlreadyOwned() {
    AppStore.hold("coins_small");
    var iab = start();
    // Codes 6, -1002 and 3 each fail the gems purchase with None, and each is still recorded with
    // its errorNo.
    foreach (var code in new[] { 6, -1002, 3 }) AppStore.purchaseAnswers.Enqueue(code);
    Assert.True(done(iab.purchase(c.gems)).isNone);
    Assert.True(done(iab.purchase(c.gems)).isNone);
    Assert.True(done(iab.purchase(c.gems)).isNone);
    // Code 7 gives Some for coins, which the store already holds, but None for gems, which it does
    // not.
    AppStore.purchaseAnswers.Enqueue(7);
    Assert.True(done(iab.purchase(c.coins)).isSome);
    AppStore.purchaseAnswers.Enqueue(7);
    Assert.True(done(iab.purchase(c.gems)).isNone);
    Assert.Equal(new[] { 6, -1002, 3, 7, 7 }, analytics.events.OfType<AE_TLPIAB_Purchase>().Select(e => e.error.get.errorNo));
    Assert.False(iab.isPurchased(c.gems).value);
    Assert.DoesNotContain(SweetPricingSdk.tracked, t => t.method == "trackPurchase");
  }

  [Fact]
  public void purchasesAreQueuedOneAtATime() {
    var iab = start();
    // Only one answer is queued: the second purchase is sent only after the first one finishes one
    // frame later, and it then gets the fake store's default answer, which
    // aPurchaseReachesEveryBackEnd shows to be a user cancel.
    AppStore.purchaseAnswers.Enqueue(0);
    var first = iab.purchase(c.coins);
    var second = iab.purchase(c.gems);
    Assert.Equal(new[] { "purchase(coins_small)" }, AppStore.calls.Where(s => s.StartsWith("purchase")));
    EngineHost.frame();
    Assert.True(first.value.get.isSome);
    Assert.Equal(2, AppStore.calls.Count(s => s.StartsWith("purchase")));
    Assert.True(done(second).isNone);
  }

  [Fact]
  public void consumeAndRestoreActOnWhatTheStoreHolds() {
    var iab = start();
    AppStore.purchaseAnswers.Enqueue(0);
    var result = done(iab.purchase(c.coins)).get;
    // A successful consume gives None and removes the purchase from the store, yet isPurchased
    // stays true; a second consume returns the "not owned" error text.
    Assert.True(done(result.consume()).isNone);
    Assert.Empty(AppStore.held);
    Assert.True(iab.isPurchased(c.coins).value);
    Assert.Contains("not owned", done(result.consume()).get.s);

    // A purchase the store gains after start is seen only after restorePurchases and one more
    // frame.
    AppStore.hold("vip_monthly");
    Assert.False(iab.isPurchased(c.vip).value);
    iab.restorePurchases();
    EngineHost.frame();
    Assert.True(iab.isPurchased(c.vip).value);
  }

  [Fact]
  public void nothingIsPurchasedByDefault() {
    var iab = start();
    // Both a working billing instance and the provider built without init data report nothing
    // purchased for any catalogue item.
    foreach (var provider in new IAPStateProvider[] { iab, IapScenario.create(analytics, c, F.none<TLPIAB.InitData>()) })
      foreach (var iap in c.all) {
        Assert.True(provider.getState(iap).isPurchased.value.isNone);
        Assert.False(provider.getState(iap).isPurchasedBool().value);
      }
  }

  [Fact]
  public void storeViewReachesSweetPricing() {
    start().trackStoreView();
    Assert.Equal(new[] { "trackStoreView" }, SweetPricingSdk.tracked.Select(t => t.method));
  }

  [Fact]
  public void aPurchaseReachesEveryBackEnd() {
    // The collector is given the key for the crunchy back end and is disposed when the test ends.
    using var collector = new CrunchyCollector(CryptoHash.crunchyKey.ToArray());
    var (ga, firebase, flurry) = (new RecordingGAClient(), new RecordingFirebase(), new RecordingFlurry());
    // Whitelisting tlpiab_purchase lets the event reach GA.
    LORVARELAnalyticsSettings.instance.gaWhitelist.value = ImmutableHashSet.Create("tlpiab_purchase");
    var stack = new LORVARELAnalyticsStack(new LORVARELAnalyticsDependencies(
      ga, firebase, flurry, AnalyticsScenario.crunchyParams(collector), LORVARELAnalyticsSettings.instance
    ), Log.d, Option<Duration>.None);
    // No purchase answer is queued, so the purchase ends as a user cancel (errorNo -1005), and
    // every back end records that one event.
    done(start(stack).purchase(c.coins));
    Assert.Equal("GAEvent[category: tlpiab_purchase, action: error, label: User canceled, referrer: None]", ga.hits.Single().ToString());
    Assert.Equal("FirebaseEvent[tlpiab_purchase: sku='coins_small', errorNo=-1005, error='User canceled']", firebase.events.Single().ToString());
    Assert.Equal("tlpiab_purchase sku=coins_small, errorNo=-1005, error=User canceled", flurry.events.Single());
    // The collector receives events asynchronously, so the test waits for the first event before
    // reading its fields.
    Assert.True(AnalyticsScenario.waitFor(() => collector.events.Count == 1));
    Assert.Equal(("tlpiab-purchase", "coins_small", "-1005"), (collector.events[0].type, collector.events[0].query["sku"], collector.events[0].query["errorNo"]));
  }
}
