/*
 * Tracks whether an Android subscription is active. At creation it checks a saved account
 * subscription record against the device's Google accounts to set the offline-active flag for the
 * base handler. For each subscription IAP it keeps a reactive token, taken from live purchase
 * details or else from a per-IAP file, and joins these into one array. Every change to that array
 * is sent to the server validator. The result updates the shared state, reports newly bought SKUs
 * to analytics, and decides whether the token files are deleted or rewritten.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Android.Bindings.android.accounts;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia.tlpiab.subscriptions.android {
  /// IAB subscription support for Android
  class SubscriptionHandlerAndroid : SubscriptionHandlerBase {
    /// <summary>
    /// Computed once when the type is initialised from the device's Google account names, and None
    /// when there are none, since toNonEmpty rejects an empty array.
    /// </summary>
    static readonly Option<NonEmpty<ImmutableArray<string>>> accountsOpt = 
      AccountManager.getGoogleAccounts().map(_ => _.name).toNonEmpty();

    private readonly LORVARELAnalytics analytics;
    /// <summary>
    /// Set to true when a server check starts and back to false when its result is mapped, and
    /// exposed read-only through contactingServer.
    /// </summary>
    private readonly IRxRef<bool> _contactingServer = RxRef.a(false);
    public override IRxVal<bool> contactingServer => _contactingServer;
    /// <summary>
    /// Current pairs of a subscription token and the file blob of the IAP it came from, with one
    /// pair for each IAP that yields a token.
    /// </summary>
    private readonly IRxVal<Tpl<ServerSubscriptionValidator.AndroidSubscriptionToken, ICachedBlob<Option<ServerSubscriptionValidator.AndroidSubscriptionToken>>>[]> allSubscriptionsAndroidTokens;
    private readonly DisposableTracker tracker = new DisposableTracker();

    public static ISubscriptionHandler a(
      IAPStateProvider iab, string uniqueId,
      ICollection<SubscriptionIAP> iaps, LORVARELAnalytics analytics
    ) {
      var subsDataPath = AndroidSubscriptionPaths.subscriptionDataPath(uniqueId);
      var subsDataBlob = FileCachedBlob.a(
        SerializedRW.opt(ServerSubscriptionValidator.AndroidSharedSubscriptionData.serializedRW),
        subsDataPath, F.none<ServerSubscriptionValidator.AndroidSharedSubscriptionData>()
      );
      var subsData = ServerSubscriptionValidator.AndroidSharedSubscriptionData.readData(subsDataBlob);
      // True only when accounts exist, saved data exists, the data names at least one of the
      // accounts, and its expiration is later than local now, so no Google accounts means false
      // whatever the file holds.
      var subscriptionActiveWhileOffline = accountsOpt.zip(subsData).exists(t => {
        var (accounts, data) = t;
        return data.containsAnyEmail(accounts.a) && data.expirationDate > DateTime.Now;
      });
      return new SubscriptionHandlerAndroid(
        iab, uniqueId, iaps, analytics, subscriptionActiveWhileOffline, subsDataBlob
      );
    }

    /// <param name="subsDataBlob">User's google account subscription data</param>
    private SubscriptionHandlerAndroid(
      IAPStateProvider iab, string uniqueId,
      ICollection<SubscriptionIAP> iaps, LORVARELAnalytics analytics,
      bool subscriptionActiveWhileOffine,
      ICachedBlob<Option<ServerSubscriptionValidator.AndroidSharedSubscriptionData>> subsDataBlob
    ) : base(iab, uniqueId, iaps, subscriptionActiveWhileOffine) {
      this.analytics = analytics;
      var rw = SerializedRW.opt(ServerSubscriptionValidator.AndroidSubscriptionToken.serializedRW);
      // One file-backed blob per IAP, at a path derived from that IAP, that reads as None when no
      // token is stored.
      var iapsWithCachedBlobs = iaps.Select(
        iap => F.t(iap, FileCachedBlob.a(rw, AndroidSubscriptionPaths.tokenFilePath(iap), F.none<ServerSubscriptionValidator.AndroidSubscriptionToken>()))
      ).ToArray();

      // Save google account subscription validation data on valid subscription
      foreach (var accounts in accountsOpt)
        state.subscribe(tracker, _state => {
          // Runs only when the state carries a value, and writes the current account list with
          // that value's date.
          foreach (var _ in _state.s.cValue)
            ServerSubscriptionValidator.SerializationToFile.saveToFile(subsDataBlob, ServerSubscriptionValidator.AndroidSharedSubscriptionData.a(accounts.a, _.date));
        });

      // Registers read and delete commands for every IAP's token file each time the debug console
      // is shown.
      DConsole.instance.onShow += dc => {
        var registrar = dc.registrarFor("SubscriptionHandlerAndroid");
        foreach (var (iap, tokenBlob) in iapsWithCachedBlobs) {
          var blob = tokenBlob;
          registrar.register($"{iap.uniqueId} readFromFile", () => ServerSubscriptionValidator.SerializationToFile.readFromFile(blob));
          registrar.register($"{iap.uniqueId} deleteFile", () => ServerSubscriptionValidator.SerializationToFile.deleteFile(blob));
        }
      };

      // traverse joins the per-IAP reactive options into one value, and flatten drops IAPs without
      // a token, so the array can be empty.
      allSubscriptionsAndroidTokens = iapsWithCachedBlobs
       .Select(_ => {
         var (iap, tokenBlob) = _;
         // When the IAP is not purchased, the token comes from its cached file. Otherwise it is
         // built from the purchase details.
         return iab.getState(iap).isPurchased.flatMap(purchaseDetailsOpt => 
           purchaseDetailsOpt.fold(
             () => 
               RxVal.a(ServerSubscriptionValidator.SerializationToFile.readFromFile(tokenBlob)),
             f => f.collect(d => {
               // A Left result means the details could not form a token: it is logged and gives no
               // token for this IAP.
               var e = ServerSubscriptionValidator.AndroidSubscriptionToken.a(GeneratedBuildInfo.bundleIdentifier, d.sku, d.token);
               if (e.isLeft) Log.d.error(new LogEntry(
                 $"Could not create token from purchase details: {e.__unsafeGetLeft}",
                 ImmutableArray<Tpl<string, string>>.Empty,
                 ImmutableArray.Create(F.t("purchase_details", d.ToString())),
                 default(Option<Backtrace>), default(Option<UnityEngine.Object>)
               ));
               return e.rightValue;
             }).toRxVal()
           )).map(tokenOpt => tokenOpt.map(token => F.t(token, tokenBlob)));
       }).traverse(opts => opts.flatten().ToArray());

      // Subscribe allSubscriptionsAndroidTokens -> validateTokens
      allSubscriptionsAndroidTokens.subscribe(tracker, tokens => validateTokens(analytics, tokens));
    }

    /// <returns>
    /// Future Some(true) => Subscribed
    /// Future Some(false) => Not subscribed
    /// Future None => Error happened while validating
    /// </returns>
    Future<Option<bool>> validateTokens(
      LORVARELAnalytics analytics, ICollection<Tpl<ServerSubscriptionValidator.AndroidSubscriptionToken, ICachedBlob<Option<ServerSubscriptionValidator.AndroidSubscriptionToken>>>> tokens
    ) {
      Log.d.debug($"Subscription purchase data: {tokens.mkStringEnum(", ", "[", "]")}");
      // Tokens without any device account cannot be checked, so they are only logged here and the
      // method falls through to the plain false result.
      if (tokens.nonEmpty() && accountsOpt.isNone) 
        Log.d.error("No google accounts found after purchasing subscription!");

      // Check subscription of found accounts
      foreach (var accounts in accountsOpt) {
        var check = checkSubscription(
          accounts,
          tokens.Select(_ => _._1).ToArray(),
          analytics
        );

        // If the server was reached, the state is updated and each token file is deleted.
        // Otherwise each token is written to its file, so the file fallback for unpurchased IAPs
        // can read it later.
        check.onComplete(newState => {
          if (newState.contactedWithServer) updateState(newState);
          foreach (var _ in tokens) {
            var (token, tokenBlob) = _;
            if (newState.contactedWithServer) ServerSubscriptionValidator.SerializationToFile.deleteFile(tokenBlob);
            else ServerSubscriptionValidator.SerializationToFile.saveToFile(tokenBlob, token);
          }
        });

        // noInfo maps to None, notSubscribed to Some(false), and a date to Some of its validity.
        return check.map(newState => {
          return newState.s.fold(
            noInfo => F.none<bool>(), 
            notSubscribed => false.some(),
            hasDate => hasDate.valid.some()
          );
        });
      }

      // With no device accounts, no server call is made and the result is not subscribed.
      return Future.successful(false.some());
    }

    /// <returns>Option true if tokens are valid.</returns>
    public override Future<Option<bool>> checkIfSubscribed() => validateTokens(analytics, allSubscriptionsAndroidTokens.value);

    /// <summary>
    /// Sends the accounts and tokens to the validator, logs and reports what the server marks as
    /// new, and turns the response into a State.
    /// </summary>
    private Future<State> checkSubscription(
      NonEmpty<ImmutableArray<string>> accounts, ICollection<ServerSubscriptionValidator.AndroidSubscriptionToken> subscriptionTokens, LORVARELAnalytics analytics
    ) {
      Log.d.debug($"Checking subscription for {nameof(accounts)}: [{accounts.a.mkStringEnum(", ")}], {nameof(subscriptionTokens)}: {subscriptionTokens.mkStringEnum(", ")}");
      // Set before the request so observers see the check as running until the mapping below
      // resets it.
      _contactingServer.value = true;
      var checkResult = ServerSubscriptionValidator.validateSubscription(accounts, subscriptionTokens);

      checkResult.onComplete(result => {
        Log.d.debug($"Checking subscription result: {result}");
        // Only completed results that carry a state are examined. Each newly added SKU is reported
        // once, and more than one at a time also logs a warning.
        foreach (var state in result.cValue.flatMap(_ => _.state)) {
          var newlyAdded = state.purchaseSkusThatAreNew;
          if (newlyAdded.Length > 1)
            Log.d.warn(new LogEntry(
              "More than one subscription token purchased at a time!", 
              ImmutableArray<Tpl<string, string>>.Empty,
              ImmutableArray.Create(
                F.t("accounts", accounts.a.mkStringEnum(", ")),
                F.t("known-skus", subscriptionTokens.Select(_ => _.purchaseSku).mkStringEnum(", ")),
                F.t("purchased-skus", newlyAdded.mkStringEnum(", "))
              ),
              default(Option<Backtrace>), default(Option<UnityEngine.Object>)
            ));
          foreach (var sku in newlyAdded) analytics.report(new AE_TLPIAB_Subscription(sku));
        }
      });

      return checkResult.map(result => {
        // Reset on every outcome, since it sits in the map that handles all three cases.
        _contactingServer.value = false;
        // A logged error and no internet both give noInfo. A response with no state means not
        // subscribed, and one with a state gives its until date.
        return result.fold(
          logEntry => {
            Log.d.error(logEntry.withMessage(_ => $"Connection error while validating subscription: {_}"));
            return State.noInfo;
          },
          noInternet => {
            Log.d.debug($"Connection error while validating subscription: No internet, {noInternet.message}");
            return State.noInfo;
          },
          response => {
            return response.state.fold(
              State.notSubscribed, state => State.hasDate(state.until)
            );
          }
        );
      }); 
    }
  }
}
