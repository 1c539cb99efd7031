/*
 * Builds the factory that plugs the SuperAwesome SDK into the ad network provider on Android,
 * covering banners, interstitials and rewarded video. The init callback reads this network's
 * config and the global test-mode flag. It also hooks debug console commands for trying banners by
 * hand, then packs config, test mode and the ads tracker into FactoryData. The setup callbacks
 * later receive that data and wrap SDK objects in the shared bannerFns, interstitialFns and
 * rewardedFns adapters. Rewarded completion is derived by mapping SDK events to a bool.
 */
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using tv.superawesome.sdk.publisher;
using UnityEngine;
using static com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers;
using AdId = com.beltelor.ObroVia.Configuration.SuperAwesomeCfg.AdId;
using BannerSize = com.beltelor.ObroVia.Configuration.SuperAwesomeCfg.BannerSize;
using BannerColor = com.beltelor.ObroVia.Configuration.SuperAwesomeCfg.BannerColor;

namespace com.beltelor.ObroVia.AdNetworks {
  class SuperAwesomeAdNet : SuperAwesomeHelpers {
    /// <summary>
    /// Value handed from the init callback to every setup callback; equality and hashing cover all
    /// three fields.
    /// </summary>
    internal readonly struct FactoryData : System.IEquatable<FactoryData> {
      public readonly SuperAwesomeCfg cfg;
      public readonly bool testModeEnabled;
      public readonly IDisposableTracker tracker;

      public FactoryData(SuperAwesomeCfg cfg, bool testModeEnabled, IDisposableTracker tracker) {
        this.cfg = cfg;
        this.testModeEnabled = testModeEnabled;
        this.tracker = tracker;
      }

      public override string ToString() =>
        $"FactoryData(cfg: {cfg}, testModeEnabled: {testModeEnabled}, tracker: {tracker})";

      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          // Starting from 0, the first step yields just cfg's hash; each later field is mixed by
          // multiplying by 397 and XORing, and unchecked lets the multiply wrap instead of
          // throwing.
          hashCode = (hashCode*397) ^ cfg.GetHashCode();
          hashCode = (hashCode*397) ^ testModeEnabled.GetHashCode();
          hashCode = (hashCode*397) ^ (tracker != null ? tracker.GetHashCode() : 0);
          return hashCode;
        }
      }

      public bool Equals(FactoryData other) =>
        cfg.Equals(other.cfg) && testModeEnabled.Equals(other.testModeEnabled) && tracker.Equals(other.tracker);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        // A boxed value equals this only when it is also a FactoryData with equal fields; any
        // other type gives false.
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);

      public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
    }

    /// <summary>
    /// NETWORK labels console commands and SDK wrappers; getCfg selects the SuperAwesome section
    /// from the full config.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(AdNetwork NETWORK, System.Fn<LORVARELConfig, SuperAwesomeCfg> getCfg) =>
      new AdNetworkProvider.Factory<FactoryData>(NETWORK,
        new[] { RuntimePlatform.Android },
        initData => {
          var cfg = getCfg(initData.cfg);
          var testMode = ObroVia.adNetworkTestMode.value;
          // Registration runs on every console show, so the option locals below start again from
          // their defaults each time.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());

            // These locals are captured by the closures below: picking an option mutates them, and
            // a later "banner create" reads their current values, so options must be chosen before
            // creating.
            var position = SABannerPosition.TOP;
            var size = BannerSize.LEADER_320_50;
            var bannerColor = BannerColor.TRANSPARENT;
            var parentalGateEnabled = false;

            foreach (var p in EnumUtils.GetValues<SABannerPosition>()) {
              registrar.register($"position={p}", () => position = p);
            }

            foreach (var s in EnumUtils.GetValues<BannerSize>()) {
              registrar.register($"size={s}", () => size = s);
            }

            foreach (var c in EnumUtils.GetValues<BannerColor>()) {
              registrar.register($"color={c}", () => bannerColor = c);
            }

            foreach (var b in DConsole.bools)
              registrar.register($"parentalGate={b}", () => parentalGateEnabled = b);

            // Holds the most recently created banner; creating again replaces the reference, and
            // none means the query, play and close commands do nothing.
            var bannerOpt = F.none<SABannerAd>();
            foreach (var banner in cfg.banners)
              registrar.register(
                $"banner create id = {banner._1}",
                () => bannerOpt = createBanner(
                  NETWORK, banner._1, position, size, bannerColor,
                  parentalGateEnabled, testMode, callback: null
                ).some()
              );

            // Yields none until a banner exists, otherwise its current availability.
            registrar.register(
              "banner hasAdAvailable",
              () => bannerOpt.map(b => b.hasAdAvailable())
            );

            registrar.register("banner play", () => {
              foreach (var banner in bannerOpt) banner.play();
            });

            registrar.register("banner close", () => {
              foreach (var banner in bannerOpt) banner.close();
            });
          };
          return createData(new FactoryData(cfg, testMode, initData.deps.adsTracker));
        },
        setupBanners: (data, type) => {
          // One aggregator spans every configured banner, each tuple giving the id first and the
          // size second; its tracker never disposes.
          var banner = new SABannerAggregator(
            NeverDisposeDisposableTracker.instance,
            data.cfg.banners
              .map(t => new SABanner(
                       t._1, type, size: t._2, data.cfg.isParentalGateEnabled, data.testModeEnabled
                     ))
          );
          // Load, play and close are forwarded to the aggregator, and its availability check is
          // passed for instant queries.
          return bannerFns(
            NETWORK, () => banner.load(NETWORK), () => banner.play(), banner.close, banner.loadResult,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(banner.hasAdAvailable)
          );
        }, setupInterstitials: data => {
          var interstitial = new SAInterstitial(
            NETWORK, data.cfg.interstitialId, data.cfg.isParentalGateEnabled, data.testModeEnabled, data.tracker
          );
          // Cache results are derived from the interstitial's event stream rather than from the
          // load call.
          IObservable<CacheResult> cacheResult = createCacheResultObs(interstitial.events);
          var single = createSingleSubscriberAdEventListeners(interstitial, data.tracker);
          return interstitialFns(
            NETWORK, interstitial.load,
            (ReportAdEvents report) => {
              // The reporter is subscribed before play so events raised while the ad starts are
              // not lost.
              single.subscribe(report);
              interstitial.play();
            },
            cacheResult,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(interstitial.hasAvailable)
          );
        }, setupRewarded: data => {
          var rewarded = new SAVideo(
            NETWORK, data.cfg.rewardedId, data.cfg.isParentalGateEnabled, data.testModeEnabled, "Rewarded",
            data.tracker
          );
          IObservable<CacheResult> cacheResult = createCacheResultObs(rewarded.events);

          // Failed-to-show or closed map to false and ended maps to true; every other event is
          // dropped.
          IObservable<bool> adFullyWatched = rewarded.events.collect(evt => {
            switch (evt) {
              case SAEvent.adFailedToShow:
              case SAEvent.adClosed:
                return false.some();
              case SAEvent.adEnded:
                return true.some();
              default:
                return F.none<bool>();
            }
          });
          return rewardedFns(
            NETWORK, rewarded.load, () => {
              // The future is taken before play, so completion events fired during playback reach
              // it.
              var future = adFullyWatched.toFuture();
              rewarded.play();
              return future;
            },
            cacheResult,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(rewarded.hasAvailable)
          );
        }
      );
  }
}
