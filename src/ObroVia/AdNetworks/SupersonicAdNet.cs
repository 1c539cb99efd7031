/*
 * Plugs the IronSource SDK into the ad network provider system as the Supersonic network, for
 * Android and iOS only. The factory's init lambda builds the SDK's event host object, forwards app
 * pause, starts the SDK with the configured app key, optionally logs every SDK event, and adds
 * debug console actions. setupInterstitials and setupRewarded turn the static IronSourceEvents
 * callbacks into CacheResult streams and show functions. Every handler here subscribes to the same
 * static events, and most are never removed, so they stay attached for the app's lifetime.
 */
using System;
using System.Collections.Generic;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>
  /// The logger0, logger, createData, interstitialFns and rewardedFns calls below are not defined
  /// in this class and come from its AdNetworkProviderHelpers base.
  /// </summary>
  class SupersonicAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Supersonic;

    /// <summary>
    /// Equality and hashing use only cfg, so two instances built from equal configs are
    /// interchangeable.
    /// </summary>
    struct SupersonicFactoryData : IEquatable<SupersonicFactoryData> {
      public readonly SupersonicCfg cfg;

      public SupersonicFactoryData(SupersonicCfg cfg) {
        this.cfg = cfg;
      }

      public override string ToString() => $"SupersonicFactoryData(cfg: {cfg})";
      public override int GetHashCode() {
        unchecked {
          var result = 0;
          // With a single field this reduces to cfg.GetHashCode(), since 0 * 397 is 0 and 0 ^ h is
          // h; the multiply only matters if more fields are mixed in.
          result = (result * 397) ^ cfg.GetHashCode();
          return result;
        }
      }

      public bool Equals(SupersonicFactoryData other) => cfg.Equals(other.cfg);
      public override bool Equals(object obj) {
        if (obj == null) return false;
        // A null or a boxed value of any other type yields false instead of throwing on the cast.
        return obj is SupersonicFactoryData && Equals((SupersonicFactoryData) obj);
      }

      public static bool operator ==(SupersonicFactoryData left, SupersonicFactoryData right) => left.Equals(right);
      public static bool operator !=(SupersonicFactoryData left, SupersonicFactoryData right) => !left.Equals(right);
    }

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<SupersonicFactoryData>(
        NETWORK, new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer },
        init => {
          var cfg = init.cfg.supersonic;

          // A fresh GameObject hosts the IronSourceEvents component, the type that declares the
          // static events used throughout this file.
          var go = new GameObject();
          go.AddComponent<IronSourceEvents>();
          // The pause subscription is tied to the never-dispose tracker, so it is kept for the
          // rest of the app's lifetime.
          ASync.onAppPause.subscribe(NeverDisposeDisposableTracker.instance, IronSource.Agent.onApplicationPause);

          IronSource.Agent.init(cfg.appKey);

          // The flag is read once, at init. Toggling it later neither adds nor removes these
          // logging handlers.
          if (ObroVia.adNetworkLogging.value) {
            IronSourceEvents.onRewardedVideoAdOpenedEvent += logger0(NETWORK, "onRewardedVideoAdOpenedEvent");
            IronSourceEvents.onRewardedVideoAdClosedEvent += logger0(NETWORK, "onRewardedVideoAdClosedEvent");
            IronSourceEvents.onRewardedVideoAdStartedEvent += logger0(NETWORK, "onRewardedVideoAdStartedEvent");
            IronSourceEvents.onRewardedVideoAdEndedEvent += logger0(NETWORK, "onRewardedVideoAdEndedEvent");
            IronSourceEvents.onRewardedVideoAdRewardedEvent += logger<IronSourcePlacement>(NETWORK, "onRewardedVideoAdRewardedEvent");
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += logger<bool>(NETWORK, "onRewardedVideoAvailabilityChangedEvent");
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += logger<IronSourceError>(NETWORK, "onRewardedVideoAdShowFailedEvent");

            IronSourceEvents.onInterstitialAdLoadFailedEvent += logger<IronSourceError>(NETWORK, "onInterstitialAdLoadFailedEvent");
            IronSourceEvents.onInterstitialAdReadyEvent += logger0(NETWORK, "onInterstitialAdReadyEvent");
            IronSourceEvents.onInterstitialAdShowSucceededEvent += logger0(NETWORK, "onInterstitialAdShowSucceededEvent");
            IronSourceEvents.onInterstitialAdShowFailedEvent += logger<IronSourceError>(NETWORK, "onInterstitialAdShowFailedEvent");
            IronSourceEvents.onInterstitialAdClickedEvent += logger0(NETWORK, "onInterstitialAdClickedEvent");
            IronSourceEvents.onInterstitialAdClosedEvent += logger0(NETWORK, "onInterstitialAdClosedEvent");
            IronSourceEvents.onInterstitialAdOpenedEvent += logger0(NETWORK, "onInterstitialAdOpenedEvent");
            IronSourceEvents.onInterstitialAdRewardedEvent += logger0(NETWORK, "onInterstitialAdRewardedEvent");

            IronSourceEvents.onOfferwallAvailableEvent += logger<bool>(NETWORK, "onOfferwallAvailableEvent");
            IronSourceEvents.onOfferwallOpenedEvent += logger0(NETWORK, "onOfferwallOpenedEvent");
            IronSourceEvents.onOfferwallShowFailedEvent += logger<IronSourceError>(NETWORK, "onOfferwallShowFailedEvent");
            IronSourceEvents.onOfferwallClosedEvent += logger0(NETWORK, "onOfferwallClosedEvent");
            IronSourceEvents.onGetOfferwallCreditsFailedEvent += logger<IronSourceError>(NETWORK, "onGetOfferwallCreditsFailedEvent");
            IronSourceEvents.onOfferwallAdCreditedEvent += logger<Dictionary<string, object>>(NETWORK, "onOfferwallAdCreditedEvent");
          }
          // The handler runs on every console show and registers the actions again under the
          // network's name. cfg is captured from this init call.
          DConsole.instance.onShow += dc => {
            var reg = dc.registrarFor(NETWORK.ToString());
            reg.register("Validate integration", IronSource.Agent.validateIntegration);
            reg.register("Enable adapter debug", () => IronSource.Agent.setAdaptersDebug(true));
            reg.register("Disable adapter debug", () => IronSource.Agent.setAdaptersDebug(false));
            reg.register("Has Interstitial?", IronSource.Agent.isInterstitialReady);
            reg.register("Load Interstitial", IronSource.Agent.loadInterstitial);
            reg.register("Show Interstitial", IronSource.Agent.showInterstitial);
            reg.register("Has Rewarded?", IronSource.Agent.isRewardedVideoAvailable);
            reg.register("Show Rewarded", IronSource.Agent.showRewardedVideo);
            reg.register("Show Rewarded cfg.incentivizedName", () => IronSource.Agent.showRewardedVideo(cfg.incentivizedName));
            reg.register("Show Rewarded cfg.videoName", () => IronSource.Agent.showRewardedVideo(cfg.videoName));
            reg.register("Rewarded capped? cfg.incentivizedName", () => IronSource.Agent.isRewardedVideoPlacementCapped(cfg.incentivizedName));
            reg.register("Rewarded capped? cfg.videoName", () => IronSource.Agent.isRewardedVideoPlacementCapped(cfg.videoName));
            reg.register("Has Offerwall?", IronSource.Agent.isOfferwallAvailable);
            reg.register("Show Offerwall", IronSource.Agent.showOfferwall);
          };
          // signals() attaches its own open and close handlers on iOS, separate from the ones
          // above.
          return createData(new SupersonicFactoryData(cfg), signals());
        },
        setupInterstitials: data => {
          // The stream emits Ad when an interstitial finishes loading and Fail when loading fails.
          var cacheResult = new Subject<CacheResult>();

          IronSourceEvents.onInterstitialAdReadyEvent += () =>
            cacheResult.push(CacheResult.Ad);
          IronSourceEvents.onInterstitialAdLoadFailedEvent += _ =>
            cacheResult.push(CacheResult.Fail);

          // Shown, clicked and closed callbacks go to whichever report is currently subscribed on
          // this listener object.
          var events = new SingleSubscriberAdEventListeners();
          IronSourceEvents.onInterstitialAdShowSucceededEvent += events.shown;
          IronSourceEvents.onInterstitialAdClickedEvent += events.clicked;
          IronSourceEvents.onInterstitialAdClosedEvent += events.closed;

          return interstitialFns(
            NETWORK,
            () => IronSource.Agent.loadInterstitial(),
            report => {
              // The report is subscribed before the show call, so callbacks the SDK raises during
              // the show reach it.
              events.subscribe(report);
              IronSource.Agent.showInterstitial();
            }, cacheResult,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(IronSource.Agent.isInterstitialReady)
          );
        },
        setupRewarded: data => {
          var cacheResult = new Subject<CacheResult>();
          // Tracks whether the last known state had an ad, so that losing availability can be
          // reported as Expired rather than Fail.
          var hasAdCached = false;

          // Example: true pushes Ad and sets the flag. A later false pushes Expired and clears it.
          // A second false then pushes Fail.
          IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += available => {
            cacheResult.push(
              available
                ? CacheResult.Ad
                : (hasAdCached
                  ? CacheResult.Expired
                  : CacheResult.Fail));
            // The flag is updated after the push, so the ternary above always sees the previous
            // state.
            hasAdCached = available;
          };

          return rewardedFns(
            NETWORK, () => { },
            () => {
              // We're running the risk that someone else showed the ad
              // externally and we are in an invalid state, but it is okay.
              hasAdCached = false;
              // The promise completes true when the reward callback fires, and false on close or a
              // failed show.
              return Future<bool>.async((p, f) => {
                Action<IronSourcePlacement> onRewarded = placement => p.complete(true);
                Action onClosed = () => p.complete(false);
                // A show failure is treated as a close without reward.
                Action<IronSourceError> onShowFailed = error => onClosed();
                IronSourceEvents.onRewardedVideoAdRewardedEvent += onRewarded;
                IronSourceEvents.onRewardedVideoAdClosedEvent += onClosed;
                IronSourceEvents.onRewardedVideoAdShowFailedEvent += onShowFailed;
                // All three handlers are removed once the future completes, so later rewarded
                // shows cannot complete this promise.
                f.onComplete(result => {
                  IronSourceEvents.onRewardedVideoAdRewardedEvent -= onRewarded;
                  IronSourceEvents.onRewardedVideoAdClosedEvent -= onClosed;
                  IronSourceEvents.onRewardedVideoAdShowFailedEvent -= onShowFailed;
                });
                // The show call comes last, after every handler that could complete the promise is
                // attached.
                IronSource.Agent.showRewardedVideo(data.cfg.incentivizedName);
              });
            }, cacheResult,
            checkIfHasAdNow: F.some<CheckIfHasAdNow>(() => {
              // Storing the queried availability lets the next false availability event push
              // Expired instead of Fail.
              hasAdCached = IronSource.Agent.isRewardedVideoAvailable();
              return hasAdCached;
            })
          );
        });

    internal static AdNetworkSignals signals() {
      // On any platform other than iOS no handlers are attached and empty signals are returned.
      if (Application.platform != RuntimePlatform.IPhonePlayer) return AdNetworkSignals.empty;

      // The value is true from an interstitial or rewarded open until the matching close, and
      // starts false.
      var disableSounds = RxRef.a(false);
      IronSourceEvents.onInterstitialAdOpenedEvent += () => disableSounds.value = true;
      IronSourceEvents.onInterstitialAdClosedEvent += () => disableSounds.value = false;
      IronSourceEvents.onRewardedVideoAdOpenedEvent += () => disableSounds.value = true;
      IronSourceEvents.onRewardedVideoAdClosedEvent += () => disableSounds.value = false;
      // The flag feeds the shared signal that disables sounds and pauses the timer while it is
      // true.
      return AdNetworkSignals.disableSoundsAndPauseTimer(disableSounds);
    }
  }
}
