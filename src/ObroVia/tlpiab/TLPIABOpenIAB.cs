/*
 * Wraps OpenIAB for Unity as an in-app billing service. Initial picks store options from the
 * platform data, starts OpenIAB and completes billingSupported from the supported and
 * not-supported events. On the supported event it builds a Supported, which queries inventory with
 * retries and fills the shared per-IAP states with purchase flags and store prices. Purchases and
 * consumptions each go through their own one-at-a-time queue, because the OpenIAB success and
 * failure events are global and carry no request identity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Retry;
using OnePF;
using UnityEngine;

namespace com.beltelor.ObroVia.tlpiab {
  static class TLPIABOpenIAB {
    /// <summary>
    /// Its states storage is handed to Supported, so getState answers from the same per-IAP state
    /// objects before and after billing support is known.
    /// </summary>
    public class Initial : ITLPIAB, IAPStateProvider {
      public const string TAG = "TLPIAB";
      public Future<Option<ITLPSupportedIAB>> billingSupported { get; }

      readonly IAPStateStorage<IAPStateOpenIAB> states = new IAPStateStorage<IAPStateOpenIAB>(
        iap => new IAPStateOpenIAB(iap)
      );

      public Initial(
        LORVARELAnalytics analytics, TLPIAB.InitData data, 
        ImmutableArray<IAP> iaps,
        Option<SweetPricingInitialized> sweetPricing,
        IAP.Store store
      ) {
        // initListeners gets the promise and completes it from the billing events, with
        // Some(Supported) or None.
        var billingSupported = Future.a<Option<Supported>>(p => initListeners(
          p, analytics, iaps, sweetPricing, store
        ));

        // Casts the Supported inside the option up to the ITLPSupportedIAB interface, so Supported
        // stays hidden behind the public type.
        this.billingSupported = billingSupported.map(opt => opt.map<ITLPSupportedIAB>(iab => iab));

        OpenIAB.enableDebugLogging(Log.d.isDebug(), $"[{TAG}]");
        var options = dataToOptions(data);
        // Everything must be verified!
        options.verifyMode = OptionsVerifyMode.VERIFY_EVERYTHING;
        options.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
        OpenIAB.init(options);
      }

      public IAPState getState(IAP iap) => states.getState(iap);

      /// <summary>
      /// On iOS only "appstore" is allowed. On Android the loop returns on its first element, so a
      /// public key that is present selects Google with that key. With no key the loop body never
      /// runs, and Amazon is configured with no store key.
      /// </summary>
      static Options dataToOptions(TLPIAB.InitData data) => data.os.fold(
        ios => {
          var options = new Options();
          options.prefferedStoreNames = new[] { "appstore" };
          options.availableStoreNames = new[] { "appstore" };
          return options;
        },
        ao => {
          foreach (var publicKey in ao.publicKey) {
            var options = new Options();
            options.prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
            options.availableStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
            options.storeKeys.Add(OpenIAB_Android.STORE_GOOGLE, publicKey);
            return options;
          }
          var androidNoGoogleOptions = new Options();
          androidNoGoogleOptions.prefferedStoreNames = new[] { OpenIAB_Android.STORE_AMAZON };
          androidNoGoogleOptions.availableStoreNames = new[] { OpenIAB_Android.STORE_AMAZON };
          return androidNoGoogleOptions;
        }
      );

      void initListeners(
        Promise<Option<Supported>> billingSupported,
        LORVARELAnalytics analytics, ImmutableArray<IAP> iaps,
        Option<SweetPricingInitialized> sweetPricing,
        IAP.Store store
      ) {
        // Declared as null first, then assigned, so that both local handlers can call it and drop
        // both subscriptions.
        var unsubscribe = (Action) null;
        unsubscribe = () => {
          OpenIABEventManager.billingSupportedEvent -= onBillingSupported;
          OpenIABEventManager.billingNotSupportedEvent -= onBillingNotSupported;
        };

        // Whichever event fires first removes both handlers, so the promise is completed at most
        // once by these listeners.
        OpenIABEventManager.billingSupportedEvent += onBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent += onBillingNotSupported;

        // Used to receive Unity events in unity2openiab.java.
        var gameObject = new GameObject();
        gameObject.AddComponent<OpenIABEventManager>();

        void onBillingSupported() {
          unsubscribe();
          if (Log.d.isInfo()) Log.d.info($"[{TAG}] Billing is supported.");
          // Supported gets the same states storage that Initial serves from getState.
          billingSupported.complete(new Supported(
            analytics, iaps, states, sweetPricing, store
          ).some());
        }

        void onBillingNotSupported(string error) {
          unsubscribe();
          if (Log.d.isInfo()) Log.d.info($"[{TAG}] Billing is not supported: {error}");
          billingSupported.complete(F.none<Supported>());
        }
      }
    }

    // ReSharper disable once ClassNeverInstantiated.Local
    class Supported : ITLPSupportedIAB, IAPStateProvider {
      const string TAG = "TLPIAB";
      public IAP.Store store { get; }

      readonly ASyncNAtATimeQueue<IAP, Option<PurchaseResult>> purchaseProductQueue;
      readonly IAPStateStorage<IAPStateOpenIAB> states;
      readonly Option<SweetPricingInitialized> sweetPricingOpt;
      readonly Future<Inventory> inventoryF;

      public Supported(
        LORVARELAnalytics analytics, ImmutableArray<IAP> iaps, 
        IAPStateStorage<IAPStateOpenIAB> states,
        Option<SweetPricingInitialized> sweetPricingOpt,
        IAP.Store store
      ) {
        this.store = store;
        this.states = states;
        this.sweetPricingOpt = sweetPricingOpt;
        // The fetch starts right away. The purchase queue reads inventoryF.value later to handle
        // an already-owned response.
        inventoryF = fetchInventory(
          analytics, iaps, sweetPricingOpt.map(_ => _.variant), states, store
        );

        purchaseProductQueue = createPurchaseProductQueue(analytics, store);
      }

      public IAPState getState(IAP iap) => states.getState(iap);

      public void trackStoreView() => sweetPricingOpt.trackStoreView();

      /// <summary>
      /// Only PurchaseState 0 counts as purchased. Other states still reach the grouping below, but
      /// they yield no purchase details.
      /// </summary>
      static bool isPurchased(Purchase purchase) => purchase.PurchaseState == 0;

      /// <summary>
      /// Nothing is consumed when the result is created. Calling consume on it enqueues the
      /// purchase onto consumeQueue, which is a field initialized alongside this class's other
      /// fields.
      /// </summary>
      private PurchaseResult purchaseToResult(Purchase purchase) => new PurchaseResultLambda(
        () => consumeQueue.enqueue(purchase)
      );

      public void restorePurchases() { OpenIAB.restoreTransactions(); }

      /// <summary>
      /// With maxConcurrency 1, the success handler can ignore the purchase it receives. Only one
      /// consumption is in flight, so any consume success or failure event belongs to the queued
      /// purchase.
      /// </summary>
      readonly ASyncNAtATimeQueue<Purchase, Option<ErrorMsg>> consumeQueue = ASyncNAtATimeQueue.a<Purchase, Option<ErrorMsg>>(
        (purchase, promise) => {
          var onSuccess = (Action<Purchase>) null;
          var onError = (Action<string>) null;

          // NOTE: if multiple simultaneous consumption is needed, more fine grained
          // encapsulation of purchase together with callbacks is needed.
          void unsubscribe() {
            OpenIABEventManager.consumePurchaseSucceededEvent -= onSuccess;
            OpenIABEventManager.consumePurchaseFailedEvent -= onError;
          }

          onSuccess = _purchase => {
            unsubscribe();
            // tryComplete is used rather than complete, so a second event for the same promise is
            // ignored instead of completing it twice.
            promise.tryComplete(Option<ErrorMsg>.None);
          };

          onError = error => {
            unsubscribe();
            if (Log.d.isWarn())
              Log.d.warn($"Failed consumption of {purchase}: {error}");
            promise.tryComplete(F.some(new ErrorMsg(error)));
          };

          OpenIABEventManager.consumePurchaseSucceededEvent += onSuccess;
          OpenIABEventManager.consumePurchaseFailedEvent += onError;

          OpenIAB.consumeProduct(purchase);
        }, 
        maxConcurrency: 1
      );

      static Future<Inventory> fetchInventory(
        LORVARELAnalytics analytics, ImmutableArray<IAP> iaps, 
        Option<Variant> spVariant, IAPStateStorage<IAPStateOpenIAB> states,
        IAP.Store store
      ) {
        // Used as the Retry maxTries, so inventory is queried at most 5 times.
        const int limit = 5;

        var future = Future.@async<Inventory>(out var promise);
        var unsubscribe = (Action) null;

        // Each IAP is mapped to every SKU it has for this store. Only one SKU per IAP is queried,
        // but all of them are kept for mapping results back.
        var storeToIapMap = iaps.toDict(a => a, a => a.allSkusForStore(store, true).ToImmutableList());
        
        // Flattens the map to store SKU string to IAP. For example, two IAPs with two SKUs each
        // give four entries, so a purchase made under an older SKU still finds its IAP.
        var storeSkuToIap = storeToIapMap.SelectMany(kv => kv.Value, (kv, sku) => F.kv(sku.sku, kv.Key)).toDict();
        // The SKU chosen for this session, which depends on the sweet pricing variant, gives one
        // queried SKU per IAP. In the two-IAP example above, two SKUs are queried.
        var storeSkusThatWillBeQueried = storeToIapMap.Select(kv => kv.Key.skuForSession(store, spVariant).store).ToArray();
        
        if (Log.d.isVerbose()) {
          Log.d.verbose($"[{TAG}] {nameof(storeSkusThatWillBeQueried)}: {storeSkusThatWillBeQueried.mkStringEnum(", ")}");
          Log.d.verbose($"[{TAG}] {nameof(storeSkuToIap)}: {storeSkuToIap.mkString('\n')}");
        }

        // Each try calls queryInventory. The failure callback unsubscribes the inventory handlers
        // and reports the message to analytics and the log.
        var retry = new Retry<string>(
          maxTries: limit, initDelay: 2, 
          exec: () => OpenIAB.queryInventory(storeSkusThatWillBeQueried),
          failure: msg => {
            unsubscribe();
            analytics.report(new AE_TLPIAB_QuerySKUsError(msg));
            if (Log.d.isInfo()) Log.d.info(msg);
          },
          timeScale: TimeScale.Realtime
        );

        unsubscribe = () => {
          OpenIABEventManager.queryInventorySucceededEvent -= onInventoryQueryFinished;
          OpenIABEventManager.queryInventoryFailedEvent -= onInventoryQueryFailed;
        };

        // Restored transactions are looked up in the full SKU map, not just the queried SKUs. This
        // handler is never removed.
        OpenIABEventManager.transactionRestoredEvent += sku => {
          storeSkuToIap.get(sku).voidFold(
            () => {
              if (Log.d.isWarn())
                Log.d.warn(
                  $"SKU '{sku}' was restored via {nameof(OpenIABEventManager.transactionRestoredEvent)}, " +
                  $"but it could not be found in store sku -> iap map"
                );
            },
            iap => states.getState(iap).setPurchased()
          );
        };

        void onInventoryQueryFinished(Inventory inventory) {
          // Unsubscribing first stops later inventory events from another query from re-running
          // registration or completing the promise again.
          unsubscribe();
          if (Log.d.isVerbose()) Log.d.verbose($"[{TAG}] {nameof(inventory)}: {inventory}");
          // Purchases are not filtered by requested SKUs, because setPurchasedStates maps them
          // through every known SKU. Available SKU details are kept only for the SKUs queried this
          // session.
          var purchasesList = inventory.GetAllPurchases();
          var requestedSkus = storeSkusThatWillBeQueried.toHashSet();
          var availableSkusList = inventory.GetAllAvailableSkus().Where(skuDetail => requestedSkus.Contains(skuDetail.Sku));
          registerInventory(purchasesList, availableSkusList, storeSkuToIap, states);
          promise.complete(inventory);
        }

        void onInventoryQueryFailed(string error) {
          const int corruptOrSlowDownResponseCode = 6;

          // Only these two error texts are passed on to retry.failure. Any other error is logged
          // and the handlers are removed without a further query.
          if (
            error.Contains($"(response: {corruptOrSlowDownResponseCode}:Error)")
            || error.Contains("(response: -1001:Remote exception during initialization)")
          ) {
            retry.failure(
              () => $"Querying for skus {storeSkusThatWillBeQueried.asDebugString(includeBrackets: false)} " +
                    $"failed with {error}"
            );
          }
          else {
            Log.d.error(
              $"Querying for skus {storeSkusThatWillBeQueried.asDebugString(includeBrackets: false)} " +
              $"failed with {error}"
            );
            unsubscribe();
          }
        }

        OpenIABEventManager.queryInventorySucceededEvent += onInventoryQueryFinished;
        OpenIABEventManager.queryInventoryFailedEvent += onInventoryQueryFailed;

        retry.start();
        return future;
      }

      static void registerInventory(
        ICollection<Purchase> purchasesList, IEnumerable<SkuDetails> availableSkusList,
        IDictionary<string, IAP> storeSkuToIAP, IAPStateStorage<IAPStateOpenIAB> states
      ) {
        setPurchasedStates(purchasesList, storeSkuToIAP, states);
        setIAPPrices(availableSkusList, storeSkuToIAP, states);
      }

      static void setPurchasedStates(
        ICollection<Purchase> purchases, IDictionary<string, IAP> storeSkuToIAP, IAPStateStorage<IAPStateOpenIAB> states
      ) {
        // Groups purchases by their mapped IAP option, so all purchases for one IAP are handled
        // together. Unmapped SKUs share the group whose key is None.
        var iapOrPurchases = purchases.GroupBy(purchase => storeSkuToIAP.get(purchase.Sku));
        if (Log.d.isVerbose())
          Log.d.verbose(
            $"[{TAG}] Purchased products from initial inventory: {purchases.mkString("\n")}"
          );
        foreach (var iapOrPurchase in iapOrPurchases) {
          if (iapOrPurchase.Key.isSome) {
            var iap = iapOrPurchase.Key.__unsafeGetValue;
            // The first purchase in state 0 gives the details. If the IAP's only purchases are in
            // other states, None is passed to setPurchasedWithDetails.
            var purchase = iapOrPurchase.Where(isPurchased).collectFirst(p => 
              F.some(new IAPPurchaseDetails(p.Sku, p.Token))
            );

            states.getState(iap).setPurchasedWithDetails(purchase);
          }
          else {
            // Unmapped SKUs are logged only when they are in the purchased state. Other states are
            // dropped silently.
            foreach (var purchase in iapOrPurchase) {
              if (isPurchased(purchase)) {
                Log.d.error(
                  $"Store SKU '{purchase.Sku}' was previously purchased, but we can't find an IAP " +
                  $"to map it to!"
                );
              }
            }
          }
        }
      }

      /// <summary>
      /// Each IAP's price promise is completed by the first SKU details that map to it.
      /// </summary>
      static void setIAPPrices(
        IEnumerable<SkuDetails> skuDetailses, IDictionary<string, IAP> storeSkuToIAP, 
        IAPStateStorage<IAPStateOpenIAB> states
      ) {
        foreach (var skuDetails in skuDetailses) {
          var sku = skuDetails.Sku;
          var iapOpt = storeSkuToIAP.get(sku);
          if (iapOpt.isSome) {
            var iap = iapOpt.get;
            var state = states.getState(iap);
            var storePrice = new StorePrice(skuDetails.Price);
            // tryComplete returns false when the promise was already completed, for example by
            // details from two SKUs of the same IAP. That case is logged and the existing price is
            // kept.
            var successfullySetPrice = !state.storePricePromise.tryComplete(storePrice);
            if (successfullySetPrice) {
              Log.d.error(
                $"Details for SKU '{sku}' mapped to {iap}/{storePrice}, but its store price was already " +
                $"set to {state.storePrice}!"
              );
            }
          }
          else {
            // no mapping for the sku...
            Log.d.error(
              $"Details for sku '{sku}' were fetched, but we could not map this SKU to an IAP!"
            );
          }
        }
      }

      /// <summary>
      /// Requests are queued, so a second purchase waits until the first promise completes.
      /// </summary>
      public Future<Option<PurchaseResult>> purchase(IAP iap) => purchaseProductQueue.enqueue(iap);


      private ASyncNAtATimeQueue<IAP, Option<PurchaseResult>> createPurchaseProductQueue(
        LORVARELAnalytics analytics, IAP.Store store
      ) {
        // We do not allow simultaneous requests, so that we won't send multiple requests
        // to server which tell that the user has already purchased an item.
        return ASyncNAtATimeQueue.a<IAP, Option<PurchaseResult>>((iap, promise) => {
          // Recomputed for each purchase with the current variant, so the bought SKU matches the
          // one priced for this session.
          var sku = iap.skuForSession(store, sweetPricingOpt.map(_ => _.variant));
          var unsubscribe = (Action) null;
          unsubscribe = () => {
            OpenIABEventManager.purchaseSucceededEvent -= onSuccess;
            OpenIABEventManager.purchaseFailedEvent -= onFail;
          };

          // Subscribed before the purchase call, so a success or failure raised during the call is
          // not missed.
          OpenIABEventManager.purchaseSucceededEvent += onSuccess;
          OpenIABEventManager.purchaseFailedEvent += onFail;
          
          // An empty string is passed as the second argument for both subscriptions and products.
          if (iap.type == IAP.Type.Subscription) OpenIAB.purchaseSubscription(sku.store, "");
          else OpenIAB.purchaseProduct(sku.store, "");

          void onSuccess(Purchase purchase) {
            // State 0 gives details, and any other state passes None, while the IAP is still
            // marked as purchased.
            states.getState(iap).setPurchasedWithDetails(
              isPurchased(purchase).opt(new IAPPurchaseDetails(purchase.Sku, purchase.Token))
            );
            
            sweetPricingOpt.trackPurchase(sku.sweetPricing, purchase.OriginalJson, purchase.Signature);

            unsubscribe();
            analytics.report(new AE_TLPIAB_Purchase(sku.store, F.none<AE_TLPIAB_Purchase.Error>()));

            var result = purchaseToResult(purchase);

            // It is our responsibility to consume consumables; but oddly, for Amazon IAB
            // consumption does not flush purchases and product purchases will be blocked.
            if (iap.type != IAP.Type.Subscription && store.storeKind == IAP.StoreKind.Amazon) {
              result.consume();
            }

            promise.complete(result.some());
          }

          void onFail(int errorNo, string errorMsg) {
            unsubscribe();
            var errDesc = $"Purchasing {sku} failed with {errorMsg} ({errorNo})";
            analytics.report(new AE_TLPIAB_Purchase(
              sku.store, new AE_TLPIAB_Purchase.Error(errorNo, errorMsg).some()
            ));

            // These codes finish the purchase with None and no error log. Any other code except 7
            // is logged as an error and also gives None.
            if (errorNo == -1005 || errorNo == -1002 || errorNo == -1003 || errorNo == 6) {
              promise.complete(F.none<PurchaseResult>());
            }
            else if (errorNo == 7) {
              if (inventoryF.value.isSome) {
                var inventory = inventoryF.value.get;
                // GetPurchase may return null, so it is wrapped in an option. Not finding the SKU
                // in the inventory gives None with a warning.
                F.opt(inventory.GetPurchase(sku.store)).voidFold(
                  () => {
                    if (Log.d.isWarn())
                      Log.d.warn(
                        $"Store returned that '{sku}' is already purchased, but we couldn't find it " +
                        $"in the retrieved inventory!"
                      );
                    promise.complete(F.none<PurchaseResult>());
                  },
                  purchase => promise.complete(purchaseToResult(purchase).some())
                );
              }
              else {
                if (Log.d.isInfo()) Log.d.info($"{errDesc} (inventory not fetched yet, returning None)");
                promise.complete(F.none<PurchaseResult>());
              }
            }
            else {
              Log.d.error(new System.Exception(errDesc));
              promise.complete(F.none<PurchaseResult>());
            }
          }
        }, maxConcurrency: 1);
      }
    }
  }
}
