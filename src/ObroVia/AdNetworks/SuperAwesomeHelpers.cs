/*
 * Wraps the SuperAwesome SDK for the ad network providers: it maps config banner types to SDK
 * positions, builds and configures SDK banners, and turns SDK events into cache results and
 * shown/clicked/closed signals. The SDK reports interstitial, video and app wall events through
 * one static callback per ad kind, so Callbacks pushes them into a subject and each SAAd subclass
 * receives only the events for its own id. SABanner owns one SDK banner of one size and replaces
 * it on every load. SABannerAggregator loads and plays a set of those banners as if they were one.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using tv.superawesome.sdk.publisher;
using UnityEngine;
using Type = com.beltelor.ObroVia.Configuration.BannerCfg.Type;

namespace com.beltelor.ObroVia.AdNetworks {
  public class SuperAwesomeHelpers : AdNetworkProviderHelpers {
    /// <summary>
    /// Only Top and Bottom have a position; any other value goes to F.matchErr.
    /// </summary>
    public static SABannerPosition convert(Type type) {
      switch (type) {
        case Type.Top: return SABannerPosition.TOP;
        case Type.Bottom: return SABannerPosition.BOTTOM;
      }
      return F.matchErr<SABannerPosition>("Type", type.ToString());
    }

    /// <summary>
    /// Settings are applied before load, and the callback is set before load as well, so the events
    /// from this load go through it; a size or color outside the listed cases leaves the SDK
    /// setting unchanged.
    /// </summary>
    protected static SABannerAd createBanner(
      AdNetwork network,
      SuperAwesomeCfg.AdId placementId,
      SABannerPosition positon,
      SuperAwesomeCfg.BannerSize size,
      SuperAwesomeCfg.BannerColor color,
      bool parentalGateEnabled,
      bool testMode,
      Act<SuperAwesomeCfg.AdId, SAEvent> callback = null
    ) {
      var banner = SABannerAd.createInstance();

      if (parentalGateEnabled) banner.enableParentalGate();
      else banner.disableParentalGate();

      banner.position = positon;
      switch (size) {
        case SuperAwesomeCfg.BannerSize.LEADER_300_50: banner.setSize_300_50(); break;
        case SuperAwesomeCfg.BannerSize.LEADER_320_50: banner.setSize_320_50(); break;
        case SuperAwesomeCfg.BannerSize.LEADER_728_90: banner.setSize_728_90(); break;
        case SuperAwesomeCfg.BannerSize.MPU_300_250: banner.setSize_300_250(); break;
      }
      switch (color) {
        case SuperAwesomeCfg.BannerColor.GRAY: banner.setColorGray(); break;
        case SuperAwesomeCfg.BannerColor.TRANSPARENT: banner.setColorTransparent(); break;
      }

      if (testMode) banner.enableTestMode();
      else banner.disableTestMode();

      banner.setCallback((_id, evt) => {
        var id = new SuperAwesomeCfg.AdId(_id);
        // Every event is logged in debug mode, even when no callback was passed.
        if (Log.d.isDebug()) log0(network, $"banner id {id} event: {evt}");
        // The optional callback receives the id that the SDK reports, not placementId.
        callback?.Invoke(id, evt);
      });
      banner.load(placementId.id);
      return banner;
    }

    /// <summary>
    /// Only load outcomes map to a result; shown, clicked, closed and other events give none and
    /// are dropped by collect.
    /// </summary>
    static Option<CacheResult> saEventToCacheResult(SAEvent saEvent) {
      switch (saEvent) {
        case SAEvent.adLoaded: return CacheResult.Ad.some();
        case SAEvent.adFailedToLoad: return CacheResult.Fail.some();
        case SAEvent.adEmpty: return CacheResult.NoFill.some();
        default: return F.none<CacheResult>();
      }
    }

    public static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResultObs(com.beltelor.LORVARELLib.Reactive.IObservable<SAEvent> eventObs)
      => eventObs.collect(saEventToCacheResult);

    /// <summary>
    /// Forwards only adShown, adClicked and adClosed; the subscription lasts as long as the
    /// tracker.
    /// </summary>
    protected static SingleSubscriberAdEventListeners createSingleSubscriberAdEventListeners(SAAd ad, IDisposableTracker tracker) {
      var single = new SingleSubscriberAdEventListeners();
      ad.events.subscribe(tracker, evt => {
        switch (evt) {
          case SAEvent.adShown: single.shown(); break;
          case SAEvent.adClicked: single.clicked(); break;
          case SAEvent.adClosed: single.closed(); break;
        }
      });
      return single;
    }

    /// <summary>
    /// Holds the settings shared by banners and static-API ads, fixed at construction.
    /// </summary>
    protected abstract class SABase {
      protected readonly SuperAwesomeCfg.AdId id;
      protected readonly bool parentalGate;
      protected readonly bool testMode;

      protected SABase(SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode) {
        this.id = id;
        this.parentalGate = parentalGate;
        this.testMode = testMode;
      }
    }

    /// <summary>
    /// Wraps at most one live SDK banner; events carries the load outcomes of whichever instance is
    /// current.
    /// </summary>
    protected class SABanner : SABase, IStr {
      public readonly SABannerPosition position;
      public readonly SuperAwesomeCfg.BannerSize size;

      Option<SABannerAd> banner;

      public com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> events => _events;
      readonly ISubject<CacheResult> _events = new Subject<CacheResult>();

      public SABanner(
        SuperAwesomeCfg.AdId id, Type type, SuperAwesomeCfg.BannerSize size, bool parentalGate, bool testMode
      ) : base(id, parentalGate, testMode) {
        position = convert(type);
        this.size = size;
      }

      public string asString() => size.ToString();

      public void load(AdNetwork network) {
        // Closes and drops the previous instance first, so at most one SDK banner per SABanner
        // exists and an old one is never left open.
        close();
        banner = SuperAwesomeHelpers.createBanner(
          network, id, position, size, SuperAwesomeCfg.BannerColor.TRANSPARENT, parentalGate, testMode,
          (id, evt) => {
            foreach (var cacheResult in saEventToCacheResult(evt)) _events.push(cacheResult);
          }
        ).some();
      }

      /// <summary>
      /// With no banner loaded this is false, not an error.
      /// </summary>
      public bool hasAdAvailable() => banner.map(b => b.hasAdAvailable()).getOrElse(false);

      public void play() {
        foreach (var b in banner) b.play();
      }

      public void close() {
        foreach (var b in banner) b.close();
        banner = banner.none;
      }
    }

    /// <summary>
    /// Treats several banners, such as different sizes for one slot, as one: all of them load, and
    /// the first one in array order that has an ad is played.
    /// </summary>
    protected class SABannerAggregator {
      private readonly ImmutableArray<SABanner> banners;

      Option<SABanner> active = Option<SABanner>.None;

      public com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> loadResult => _loadResult;
      readonly Subject<CacheResult> _loadResult = new Subject<CacheResult>();

      public SABannerAggregator(IDisposableTracker tracker, ImmutableArray<SABanner> banners) {
        this.banners = banners;
        foreach (var banner in banners) {
          // Ad is always forwarded, while Fail and NoFill are forwarded only if no banner in the
          // set has an ad. For example, with banner A ready and banner B reporting NoFill, nothing
          // is pushed, because the slot can still show A.
          banner.events.subscribe(tracker, kind => {
            if (kind == CacheResult.Ad) {
              _loadResult.push(kind);
            } else if (kind == CacheResult.Fail || kind == CacheResult.NoFill) {
              if (!hasAdAvailable()) _loadResult.push(kind);
            }
          });
        }
      }

      public void load(AdNetwork network) {
        // Banners already holding an ad are not reloaded, so a ready ad is not thrown away.
        foreach (var b in banners)
          if (!b.hasAdAvailable())
            b.load(network);
      }

      /// <summary>
      /// Returns false when none is ready; the played banner is kept in active so close can find
      /// it.
      /// </summary>
      public bool play() {
        foreach (var banner in banners) {
          if (banner.hasAdAvailable()) {
            active = banner.some();
            banner.play();
            return true;
          }
        }
        return false;
      }

      public bool hasAdAvailable() => banners.Any(b => b.hasAdAvailable());

      /// <summary>
      /// Closes only the banner that was played; the others keep their loaded ads. The loop runs at
      /// most once, because active holds zero or one banner.
      /// </summary>
      public void close() {
        foreach (var b in active) {
          b.close();
          active = active.none;
        }
      }
    }

    /// <summary>
    /// events arrives already filtered to this id, and the constructor adds a debug log
    /// subscription to it for the tracker's lifetime.
    /// </summary>
    protected abstract class SAAd : SABase {
      public readonly com.beltelor.LORVARELLib.Reactive.IObservable<SAEvent> events;

      public abstract void load();

      public abstract void play();
      public abstract bool hasAvailable();

      protected SAAd(
        AdNetwork network, SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode, com.beltelor.LORVARELLib.Reactive.IObservable<SAEvent> events, 
        string prefix, IDisposableTracker tracker
      ) : base(id, parentalGate, testMode) {
        this.events = events;
        events.subscribe(tracker, saEvent => {
          if (Log.d.isDebug()) log0(network, $"{prefix} id {id} event: {saEvent}");
        });
      }
    }

    protected class SAInterstitial : SAAd {
      public SAInterstitial(
        AdNetwork network, SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode, IDisposableTracker tracker
      ) : base(network, id, parentalGate, testMode, Callbacks.interstitial.createCallback(id), "Interstitial", tracker) {}

      public override void load() {
        // Test mode and the parental gate are set with static SDK calls just before each load, so
        // the settings of the last instance to load are the ones in effect.
        if (testMode) SAInterstitialAd.enableTestMode();
        else SAInterstitialAd.disableTestMode();

        if (parentalGate) SAInterstitialAd.enableParentalGate();
        else SAInterstitialAd.disableParentalGate();

        SAInterstitialAd.load((int) id);
      }

      public override bool hasAvailable() => SAInterstitialAd.hasAdAvailable((int) id);

      public override void play() => SAInterstitialAd.play((int) id);
    }

    protected sealed class SAVideo : SAAd {
      public SAVideo(
        AdNetwork network, SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode, string prefix,
        IDisposableTracker tracker
      ) : base(network, id, parentalGate, testMode, Callbacks.video.createCallback(id), prefix, tracker) {}

      public override void load() {
        if (testMode) SAVideoAd.enableTestMode();
        else SAVideoAd.disableTestMode();

        // The video API takes the parental gate flag directly instead of separate enable and
        // disable calls.
        SAVideoAd.setIsParentalGateEnabled(parentalGate);

        SAVideoAd.load((int) id);
      }

      public override bool hasAvailable() => SAVideoAd.hasAdAvailable((int) id);

      public override void play() => SAVideoAd.play((int) id);
    }

    protected sealed class SAAppWallInstance : SAAd {
      public SAAppWallInstance(
        AdNetwork network, SuperAwesomeCfg.AdId id, bool parentalGate, bool testMode, IDisposableTracker tracker
      ) : base(network, id, parentalGate, testMode, Callbacks.appWall.createCallback(id), "AppWall", tracker) {}

      public override void load() {
        if (testMode) SAAppWall.enableTestMode();
        else SAAppWall.disableTestMode();

        if (parentalGate) SAAppWall.enableParentalGate();
        else SAAppWall.disableParentalGate();

        // The app wall also always enables the back button before loading.
        SAAppWall.enableBackButton();

        SAAppWall.load((int) id);
      }

      public override bool hasAvailable() => SAAppWall.hasAdAvailable((int) id);

      public override void play() => SAAppWall.play((int) id);
    }

    /**
     * SuperAwesome callbacks apparently might be passed to other live SuperAwesomeHelpers, so we 
     * can't just passthrough the callback and ignore valid or not calls. 
     */
    public class Callbacks {
      /// <summary>
      /// Each SDK ad kind accepts one static callback, so every event of that kind is pushed here
      /// as an (id, event) pair and shared among all instances.
      /// </summary>
      private readonly ISubject<Tpl<SuperAwesomeCfg.AdId, SAEvent>> callback =
        new Subject<Tpl<SuperAwesomeCfg.AdId, SAEvent>>();

      private Callbacks(Act<Action<int, SAEvent>> callbackFn) {
        callbackFn(
          (id, evt) => callback.push(F.t(new SuperAwesomeCfg.AdId(id), evt))
        );
      }

      /// <summary>
      /// Keeps only the events whose id equals the given one. For example, with ads 5 and 7 loaded,
      /// (7, adLoaded) reaches only the observable made for 7.
      /// </summary>
      public com.beltelor.LORVARELLib.Reactive.IObservable<SAEvent> createCallback(SuperAwesomeCfg.AdId id) =>
        callback.collect(a => a._1 == id ? F.some(a._2) : F.none<SAEvent>());

      #region Construction
      /// <summary>
      /// Each static instance registers its push action with the SDK's setCallback once, when the
      /// Callbacks class is initialized.
      /// </summary>
      public static readonly Callbacks interstitial = new Callbacks(SAInterstitialAd.setCallback);
      public static readonly Callbacks video = new Callbacks(SAVideoAd.setCallback);
      public static readonly Callbacks appWall = new Callbacks(SAAppWall.setCallback);
      #endregion
    }
  }
}
