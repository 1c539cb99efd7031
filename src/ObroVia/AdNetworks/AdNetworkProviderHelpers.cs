/*
 * Builds the function bundles an ad waterfall uses to fetch and show banners, interstitials and
 * rewarded ads from one network, plus debug-console commands, debug logging helpers and tablet
 * detection. The banner, interstitial and rewarded builders wrap a network's load and show calls
 * with an availability check, then hand them to waterfallFns. waterfallFns turns a fetch request
 * either into an immediate Ad result, when the check already reports an ad, or into a call to the
 * network's cache action. It maps the cache-result stream to ad statuses carrying the show
 * function. The async variants hold calls until a future of the network's functions completes.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using UnityEngine;
using Coroutine = com.beltelor.LORVARELLib.Concurrent.Coroutine;

namespace com.beltelor.ObroVia.AdNetworks {
  public abstract class AdNetworkProviderHelpers {
    /// <summary>
    /// Every value of BannerCfg.Type, computed once when the class is first used.
    /// </summary>
    public static readonly ImmutableArray<BannerCfg.Type> bannerTypes =
    EnumUtils.GetValues<BannerCfg.Type>().ToImmutableArray();

    public static bool isTablet {
      get {
        if (Application.platform == RuntimePlatform.Android)
          return AndroidActivity.isTablet;

        // Outside Android the physical diagonal is derived from pixel size and dpi: 1920x1080 at
        // 320 dpi gives 6 by 3.375 inches and a diagonal of about 6.88, which counts as a tablet.
        var xInches = Screen.width / Screen.dpi;
        var yInches = Screen.height / Screen.dpi;
        var pow = Mathf.Sqrt(xInches * xInches + yInches * yInches);
        if (Log.d.isDebug())
          Log.d.debug($"isTablet: w={Screen.width} h={Screen.height} xdpi={Screen.dpi} ydpi={Screen.dpi} " +
                      $"size={pow} divw={xInches} divh={yInches}");
        // Screens with a diagonal of 6 inches or more are treated as tablets.
        return pow >= 6;
      }
    }

    public static void log<A>(AdNetwork network, string prefix, A a) {
      // The message is only formatted when debug logging is on, so disabled logging costs no
      // string building.
      if (Log.d.isDebug()) Log.d.debug($"{network}|{prefix}: {a}");
    }

    public static Act<A> loggerAct<A>(AdNetwork network, string prefix) {
      return a => log(network, prefix, a);
    }

    /// <summary>
    /// Wraps the Act in a System.Action for callers that need the standard delegate type.
    /// </summary>
    public static Action<A> logger<A>(AdNetwork network, string prefix) {
      var logger = loggerAct<A>(network, prefix);
      return a => logger(a);
    }

    public static void log0(AdNetwork network, string prefix) {
      if (Log.d.isDebug()) Log.d.debug($"{network}|{prefix}");
    }

    public static Action logger0(AdNetwork network, string prefix) {
      return () => log0(network, prefix);
    }

    public static AdNetworkProvider.Factory<Data>.InitializerResult
    createData<Data>(Data data) {
      // Same as the two-argument overload, with AdNetworkSignals.empty as the signals.
      return new AdNetworkProvider.Factory<Data>.InitializerResult(data, AdNetworkSignals.empty);
    }

    public static AdNetworkProvider.Factory<Data>.InitializerResult
    createData<Data>(Data data, AdNetworkSignals signals) {
      return new AdNetworkProvider.Factory<Data>.InitializerResult(data, signals);
    }

    public delegate bool CheckIfHasAdNow();

    /// <summary>
    /// Outcomes of a load attempt; waterfallFns maps each one to an ad status.
    /// </summary>
    public enum CacheResult : byte { Ad, Fail, NoFill, Expired }
    
    /// <summary>
    /// Returns a read-only view of the latest check result together with the coroutine handle, so
    /// the caller can observe the flag and stop polling.
    /// </summary>
    public static Tpl<IRxVal<bool>, Coroutine> intervalChecker(
      Fn<bool> check, float delayS = 1f, float multiplier = 2, float maxDelayS = 60
    ) {
      var rx = RxRef.a(false);
      var coroutine = ASync.StartCoroutine(intervalCheckerCoroutine(
        rx, check, delayS, multiplier, maxDelayS
      ));
      return F.t(rx.asVal(), coroutine);
    }

    private static IEnumerator intervalCheckerCoroutine(
      IRxRef<bool> rx, Fn<bool> check, float delayS, float multiplier, float maxDelayS
    ) {
      var delay = new WaitForSecondsRealtimeReusable(seconds: 1);
      var delayOffset = delayS;
      var failedChecks = 0;
      while (true) {
        // failedChecks grows on every pass and is reset only by a passing check, so the delay
        // grows with consecutive failures.
        failedChecks++;
        if (check()) {
          rx.value = true;
          failedChecks = 0;
          // After a passing check the next poll comes 1 second later, whatever delayS is.
          yield return delay;
        }
        else {
          rx.value = false;
          yield return new WaitForSecondsRealtimeReusable(delayOffset);
        }
        // With the defaults, failures in a row wait 1, 2, 4, 6, 8 seconds and so on, capped at 60.
        // After a success delayOffset becomes 0, so a failure right after a success waits zero
        // seconds.
        delayOffset = Math.Min(delayS * multiplier * failedChecks, maxDelayS);
      }
    }

    public static void registerBannerDConsole(
      DConsoleRegistrar r, string name,
      Fn<IStandardBanner> create
    ) {
      // All registered commands share this one banner through their closures.
      IStandardBanner banner = null;
      // Load, visibility and Destroy commands see None while no banner has been created, so they
      // have nothing to act on.
      Option<IStandardBanner> bannerOpt() => F.opt(banner);
      r.register($"Create {name}", () => banner = create());
      r.register($"Load {name}", bannerOpt, b => b.load());
      // One visibility command is registered for each value in DConsole.bools.
      foreach (var _visible in DConsole.bools)
        r.register(
          $"{name} visible={_visible}", bannerOpt,
          ban => ban.setVisibility(_visible)
        );

      r.register($"Destroy {name}", bannerOpt, b => {
        b.destroy();
        // Cleared so later commands find no banner until Create runs again.
        banner = null;
      });
    }

    public static void registerInterstitialDConsole(
      DConsoleRegistrar r, string name,
      Fn<IStandardInterstitial> create
    ) {
      IStandardInterstitial interstitial = null;
      // Like the banner version, all commands share this single interstitial through the closure.
      HasObjFn<IStandardInterstitial> ad = () => F.opt(interstitial);
      r.register($"Create {name}", () => interstitial = create());
      r.register($"Load {name}", ad, a => a.load());
      r.register($"{name} ready?", ad, a => a.ready);
      r.register($"Show {name}", ad, a => a.show());
    }

    public static BannerFns standardBannerFns(
      AdNetwork NETWORK,
      IStandardBanner banner,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> bannerLoaded
    ) {
      return bannerFns(
        NETWORK,
        cache: banner.load,
        show: () => banner.setVisibility(true),
        hide: () => banner.setVisibility(false),
        cacheResult: bannerLoaded,
        checkIfHasAdNow: F.none<CheckIfHasAdNow>()
      );
    }

    public static BannerFns bannerFns(
      AdNetwork network, 
      Action cache, Action show, Action hide, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, 
      Option<CheckIfHasAdNow> checkIfHasAdNow
    ) {
      // A missing check defaults to always-true for the show guard. waterfallFns still receives
      // the original None, so each fetch calls cache.
      var localCheck = checkIfHasAdNow.getOrElse(() => new CheckIfHasAdNow(() => true));
      
      var fns = new BannerShowHideFns(
        () => {
          if (localCheck()) {
            show();
            return AdShowResult.success;
          }
          else {
            // Show is refused and logged when the check reports no ad.
            Log.d.error($"Called show banner for [{network}] but it was not available");
            return AdShowResult.failCheck;
          }
        },
        hide
      );

      return new BannerFns(
        waterfallFns(network, cache, fns, cacheResult, checkIfHasAdNow)
      );
    }

    public static BannerFns bannerFnsWithoutCachingCreateAndDestroy(
      AdNetwork NETWORK, Fn<IStandardBanner> create
    ) {
      return bannerFnsWithoutCachingCreateAndDestroy(NETWORK, () => {
        var banner = create();
        // Loading happens at creation time, because this variant creates the banner only when it
        // is shown.
        banner.load();
        return banner;
      }, banner => banner.destroy());
    }
    
    public static BannerFns bannerFnsWithPreloading(
      AdNetwork NETWORK, Fn<IStandardBanner> createBanner, 
      Fn<com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult>> createCacheResult,
      bool preload, bool filterCacheResultsWhileShowing
    ) {
      // Without preloading, each show creates a banner and each hide destroys it.
      if (!preload) {
        return bannerFnsWithoutCachingCreateAndDestroy(NETWORK, createBanner);
      }
      
      // With preloading, one banner is created up front and reused across every load, show and
      // hide.
      var banner = createBanner();
      var isShowing = false;

      var cacheResult = createCacheResult();

      return bannerFns(
        NETWORK,
        cache: () => banner.load(),
        show: () => {
          isShowing = true;
          banner.setVisibility(true);
        },
        hide: () => {
          isShowing = false;
          banner.setVisibility(false);
        },
        cacheResult: filterCacheResultsWhileShowing
          ? cacheResult.filter(_ => !isShowing)
          : cacheResult,
        checkIfHasAdNow: F.none<CheckIfHasAdNow>()
      );
    }

    public static BannerFns bannerFnsWithoutCachingCreateAndDestroy<A>(
      AdNetwork NETWORK, Fn<A> create, Act<A> destroy
    ) {
      // No real loading happens here: a fetch reports Ad at once, and the banner is built only on
      // show.
      var cacheResult = new Subject<CacheResult>();
      var bannerOpt = Option<A>.None;
      
      return bannerFns(
        NETWORK,
        cache: () => {
          // While a banner exists, a fetch pushes nothing.
          if (bannerOpt.isNone) {
            cacheResult.push(CacheResult.Ad);
          }
        },
        show: () => {
          if (bannerOpt.isNone)
            bannerOpt = create().some();
        },
        hide: () => {
          // Runs at most once, destroying the current banner and clearing it so the next show
          // creates a fresh one.
          foreach (var b in bannerOpt) {
            destroy(b);
            bannerOpt = Option<A>.None;
          }
        },
        cacheResult: cacheResult,
        checkIfHasAdNow: F.none<CheckIfHasAdNow>()
      );
    }

    public static InterstitialFns standardInterstitialFns(
      AdNetwork NETWORK,
      IStandardInterstitial interstitial, 
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> interstitialLoaded,
      SingleSubscriberAdEventListeners adEventListeners = null
    ) {
      return interstitialFns(
        NETWORK,
        cache: interstitial.load,
        show: report => {
          // Listeners are subscribed to the report before showing, so events raised during show
          // reach it. A null listener set is skipped.
          adEventListeners?.subscribe(report);
          interstitial.show();
        },
        cacheResult: interstitialLoaded,
        checkIfHasAdNow: F.some(new CheckIfHasAdNow(() => interstitial.ready))
      );
    }

    public static RewardedFns standardRewardedFns(
      AdNetwork NETWORK,
      IStandardRewarded rewarded,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> incentivizedLoaded
    ) {
      return rewardedFns(
        NETWORK,
        cache: rewarded.load,
        show: () => Future.a<bool>(p => {
          // Declared first with null so the lambda can refer to itself when unsubscribing.
          Action<bool> onRewardCompleted = null;
          onRewardCompleted = 
            fullyWatched => {
              p.complete(fullyWatched);
              // The handler removes itself after the first event, so later adWatched events cannot
              // complete the promise again.
              rewarded.adWatched -= onRewardCompleted;
            };
          // Subscribed before show so an event raised during show is not missed.
          rewarded.adWatched += onRewardCompleted;
          rewarded.show();
        }),
        cacheResult: incentivizedLoaded,
        checkIfHasAdNow: F.some(new CheckIfHasAdNow(() => rewarded.ready))
      );
    }

    public static InterstitialFns interstitialFns(
      AdNetwork network, 
      Action cache, ShowInterstitialSimpleFn show, 
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, Option<CheckIfHasAdNow> checkIfHasAdNow
    ) {
      // As in bannerFns, the always-true default only guards show; the original option goes to
      // waterfallFns.
      var localCheck = checkIfHasAdNow.getOrElse(() => new CheckIfHasAdNow(() => true));

      return new InterstitialFns(
        waterfallFns(network, cache, new ShowInterstitialFn(report =>
        {
          if (localCheck())
          {
            show(report);
            return AdShowResult.success;
          }
          else
          {
            Log.d.error(
              $"Called show interstitial for [{network}] but it was not available"
            );
            return AdShowResult.failCheck;
          }
        }), cacheResult, checkIfHasAdNow)
      );
    }
    
    public static RewardedFns rewardedFns(
      AdNetwork network, Action cache,
      Fn<Future<bool>> show, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, 
      Option<CheckIfHasAdNow> checkIfHasAdNow
    ) {
      var localCheck = checkIfHasAdNow.getOrElse(() => new CheckIfHasAdNow(() => true));

      return new RewardedFns(
        waterfallFns(network, cache, new ShowRewardedFn(() => {
          // A passing check returns the reward future from show; otherwise it is a FailCheck
          // result with no future.
          if (localCheck()) return new AdShowResult<Future<bool>>(show());
          else {
            Log.d.error(
              $"Called show incentivized for [{network}] but it was not available"
            );
            return new AdShowResult<Future<bool>>(AdShowFailure.FailCheck);
          }
        }), cacheResult, checkIfHasAdNow)
      );
    }

    /// <summary>
    /// Cache and show functions of a network, delivered through a future once that network is
    /// initialized.
    /// </summary>
    public struct InterstitialCacheAndShowFns {
      public readonly Action cache;
      public readonly ShowInterstitialSimpleFn show;

      public InterstitialCacheAndShowFns(
        Action cache, ShowInterstitialSimpleFn show
      ) {
        this.cache = cache;
        this.show = show;
      }
    }

    public struct RewardedCacheAndShowFns {
      public readonly Action cache;
      public readonly ShowRewardedSimpleFn show;

      public RewardedCacheAndShowFns(Action cache, ShowRewardedSimpleFn show) {
        this.cache = cache;
        this.show = show;
      }
    }

    /// <summary>
    /// Once the future has completed, each call runs cache right away. Before that, only the first
    /// call registers cache on completion. Three calls before initialization thus lead to a single
    /// cache when it completes.
    /// </summary>
    private static Action ensureCacheOnlyRunsOnceOnInitializingAdNet<A>(
      Future<A> future, Act<A> cache
    ) {
      bool askedToCache = false;
      return () => {
        var value = future.value;
        if (value.isSome) cache(value.__unsafeGetValue);
        else if (!askedToCache) {
          future.onComplete(cache);
          askedToCache = true;
        }
      };
    }

    /// <summary>
    /// The resulting check reports false until the future completes, then defers to the network's
    /// own check.
    /// </summary>
    private static Option<CheckIfHasAdNow> createCheck(
      Option<Future<CheckIfHasAdNow>> checkIfHasAd
    ) {
      return checkIfHasAd.map(ftr => new CheckIfHasAdNow(() => {
        var value = ftr.value;
        return value.exists(checkIfHasAdNow => checkIfHasAdNow());
      }));
    }
    
    public static InterstitialFns interstitialFnsAsync(
      AdNetwork network, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult,
      Option<Future<CheckIfHasAdNow>> checkIfHasAd,
      Future<InterstitialCacheAndShowFns> fnsFtr
    ) {
      return interstitialFns(
        network,
        ensureCacheOnlyRunsOnceOnInitializingAdNet(fnsFtr, a => a.cache()),
        report => {
          var value = fnsFtr.value;
          // Before initialization the show request is only logged as an error.
          value.voidFold(
            () => Log.d.error(
              $"{network}|Tried to show interstitial, but the network was not initialized."
            ),
            ad => ad.show(report)
          );
        },        
        cacheResult,
        createCheck(checkIfHasAd)
      );
    }
    
    public static RewardedFns rewardedFnsAsync(
      AdNetwork network, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult,
      Option<Future<CheckIfHasAdNow>> checkIfHasAd,
      Future<RewardedCacheAndShowFns> fnsFtr
    ) {
      return rewardedFns(
        network,
        ensureCacheOnlyRunsOnceOnInitializingAdNet(fnsFtr, a => a.cache()),
        () => {
          var value = fnsFtr.value;
          // Before initialization the reward resolves to false at once.
          return value.fold(() => {
            Log.d.error($"{network}|Tried to show rewarded, but the network was not initialized.");
            return Future.successful(false);
          }, ad => ad.show());
        },       
        cacheResult,
        createCheck(checkIfHasAd)
      );
    }

    private static AdWaterfallInit<A> waterfallFns<A>(
      AdNetwork network, Action cache, A show, 
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, Option<CheckIfHasAdNow> checkIfHasAdNow
    ) {
      // Local subject used by startFetch to report an ad without asking the network to load.
      var cacheResultLocal = new Subject<CacheResult>();

      return AdWaterfallInit.a(network,
        startFetch: () => {
          // When a check exists and passes, Ad is pushed directly and load is skipped. With no
          // check, each fetch calls cache.
          if (checkIfHasAdNow.exists(check => check())) cacheResultLocal.push(CacheResult.Ad);
          else cache();
        },
        adStatusChanged: cacheResult.join(cacheResultLocal).map(result => {
          switch (result) {
            case CacheResult.Ad: return AdStatus<A>.GotAd.a(show);
            case CacheResult.Fail: return AdStatus<A>.Failure.generalInstance;
            case CacheResult.NoFill: return AdStatus<A>.Failure.noFillInstance;
            case CacheResult.Expired: return AdStatus<A>.AdExpired.instance;
            default: return F.matchErr<IAdStatus<A>>("CacheResult", result.ToString());
          }
        })
      );
    }
  }
}
