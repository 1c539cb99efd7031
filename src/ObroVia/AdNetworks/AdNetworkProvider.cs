/*
 * Builds a provider for each ad network from a fixed list of factories. Each factory checks the
 * current platform, then decides which ad types (banner, interstitial, rewarded, offerwall) to
 * enable from the config and the developer force-init preference. Enabled types become lazy values
 * that share one initializer call, so the network's initialization runs on first use. If
 * force-init is set, it runs at once instead. The resulting AdNetworkProvider holds those lazies
 * plus sound, UI-input and timer signals taken from the initializer result. Setup failures are
 * logged and reported to analytics as a failed init, and the factory returns none instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public sealed class AdNetworkProvider : IAdNetworkProvider {
    // Types are defined in here to isolate all factories from the outside world.
    // And enable them to modify this class from wherever without a need to propagate
    // signals through some static properties.
    // EDIT: actually we're propagating signals now.

    #region Data

    /// <summary>
    /// Data for the <see cref="IFactory"/>.
    /// More data can be added on demand.
    /// </summary>
    public struct FactoryInitData {
      /// <summary>
      /// Everything an initializer receives; cfg is a shortcut into these dependencies.
      /// </summary>
      public readonly FactoryInitDependencies deps;

      public LORVARELConfig cfg => deps.cfg;

      public FactoryInitData(FactoryInitDependencies deps) {
        this.deps = deps;
      }
    }

    /// <summary>
    /// Adding something here will cause factories to recompile,
    /// but at least we'll have everything in one place.
    /// </summary>
    public readonly struct FactoryInitDependencies : IEquatable<FactoryInitDependencies> {
      /// <summary>
      /// Bundles the config, analytics, targeting data and disposable tracker handed to every
      /// factory's create call.
      /// </summary>
      public readonly LORVARELConfig cfg;
      public readonly LORVARELAnalytics analytics;
      public readonly AdTargetingData targetingData;
      public readonly IDisposableTracker adsTracker;

      public FactoryInitDependencies(
        LORVARELConfig cfg, LORVARELAnalytics analytics, AdTargetingData targetingData,
        IDisposableTracker adsTracker
      ) {
        this.cfg = cfg;
        this.analytics = analytics;
        this.targetingData = targetingData;
        this.adsTracker = adsTracker;
      }

      public override string ToString() => $"FactoryInitDependencies(cfg: {cfg}, analytics: {analytics}, targetingData: {targetingData}, adsTracker: {adsTracker})";

      /// <summary>
      /// Combines the four field hashes with the multiplier 397; a null reference field contributes
      /// 0. Overflow wraps silently inside unchecked instead of throwing.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          int hashCode = cfg != null ? cfg.GetHashCode() : 0;
          hashCode = (hashCode * 397) ^ (analytics != null ? analytics.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ targetingData.GetHashCode();
          hashCode = (hashCode * 397) ^ (adsTracker != null ? adsTracker.GetHashCode() : 0);
          return hashCode;
        }
      }

      /// <summary>
      /// Field-by-field comparison using each field's own Equals, in declaration order; it stops at
      /// the first field that differs.
      /// </summary>
      public bool Equals(FactoryInitDependencies other) {
        return cfg.Equals(other.cfg) && analytics.Equals(other.analytics) && targetingData.Equals(other.targetingData) && adsTracker.Equals(other.adsTracker);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        // Only a boxed FactoryInitDependencies can be equal; any other type or null gives false.
        return obj is FactoryInitDependencies && Equals((FactoryInitDependencies) obj);
      }

      public static bool operator ==(FactoryInitDependencies left, FactoryInitDependencies right) {
        return left.Equals(right);
      }

      public static bool operator !=(FactoryInitDependencies left, FactoryInitDependencies right) {
        return !left.Equals(right);
      }
    }

    #endregion

    /// <summary>
    /// Persisted per-player set of networks a developer forces to initialize. It is read in create
    /// as forceInitDev, which both enables every supported ad type and makes the initializer run
    /// eagerly. Entries are serialized with AdNetwork_.serializedRW under the _v2 key.
    /// </summary>
    public static readonly PrefVal<ImmutableHashSet<AdNetwork>> devForceInitAdNetworks =
      PrefVal.player.hashSet(
        "AdNetworkProvider_devForceInitAdNetworks_v2", AdNetwork_.serializedRW
      );

    /// <summary>
    /// Registry of every factory, built once during static initialization. The SuperAwesome,
    /// SuperAwesomeVideo, LoopMe and Aerserv entries reuse one factory function per family. Each
    /// entry binds a distinct AdNetwork value to its own config slot, _1 through _8. Mobvista is
    /// registered twice: once through factory and once through factoryVideo.
    /// </summary>
    public static readonly ImmutableList<IFactory> factories = Scope.locally(
      delegate {
        var b = ImmutableList.CreateBuilder<IFactory>();

        b.Add(TestAdNet.factory);

        b.Add(AdMobAdNet.factory);
        b.Add(AdBuddizAdNet.factory);
        b.Add(AmazonAdNet.factory);
        b.Add(AppLovinAdNet.factory);
        b.Add(AdColonyAdNet.factory);
        b.Add(ChartboostAdNet.factory);
        b.Add(RevMobAdNet.factory);
        b.Add(UnityAdsAdNet.factory);
        b.Add(InMobiAdNet.factory);
        b.Add(InneractiveAdNet.factory);
        b.Add(MoPubAdNet.factory);
        b.Add(SmaatoAdNet.factory);
        b.Add(SmaatoVideoAdNet.factory);
        b.Add(SupersonicAdNet.factory);
        b.Add(KidozAdNet.factory);
        b.Add(AppNextAdNet.factory);
        b.Add(OGuryAdNet.factory);
        b.Add(InLocoMediaAdNet.factory);
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome, _ => _.superAwesomes._1));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome2, _ => _.superAwesomes._2));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome3, _ => _.superAwesomes._3));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome4, _ => _.superAwesomes._4));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome5, _ => _.superAwesomes._5));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome6, _ => _.superAwesomes._6));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome7, _ => _.superAwesomes._7));
        b.Add(SuperAwesomeAdNet.factory(AdNetwork.SuperAwesome8, _ => _.superAwesomes._8));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo, _ => _.superAwesomes._1));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo2, _ => _.superAwesomes._2));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo3, _ => _.superAwesomes._3));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo4, _ => _.superAwesomes._4));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo5, _ => _.superAwesomes._5));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo6, _ => _.superAwesomes._6));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo7, _ => _.superAwesomes._7));
        b.Add(SuperAwesomeVideoAdNet.factory(AdNetwork.SuperAwesomeVideo8, _ => _.superAwesomes._8));
        b.Add(MobFoxAdNet.factory);
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe, _ => _.loopmes._1));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe2, _ => _.loopmes._2));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe3, _ => _.loopmes._3));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe4, _ => _.loopmes._4));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe5, _ => _.loopmes._5));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe6, _ => _.loopmes._6));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe7, _ => _.loopmes._7));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe8, _ => _.loopmes._8));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv, _ => _.aerservs._1));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv2, _ => _.aerservs._2));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv3, _ => _.aerservs._3));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv4, _ => _.aerservs._4));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv5, _ => _.aerservs._5));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv6, _ => _.aerservs._6));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv7, _ => _.aerservs._7));
        b.Add(AerservAdNet.factory(AdNetwork.Aerserv8, _ => _.aerservs._8));
        b.Add(YouAPPiAdNet.factory);
        b.Add(YouAPPiVideoAdNet.factory);
        b.Add(MobvistaAdNet.factory);
        b.Add(MobvistaAdNet.factoryVideo);

        return b.ToImmutable();
      }
    );

    /// <summary>
    /// Removes the preference stored under the key without the _v2 suffix, so no value is left
    /// under that key.
    /// </summary>
    static AdNetworkProvider() {
      PlayerPrefs.DeleteKey("AdNetworkProvider_devForceInitAdNetworks");
    }

    public AdNetwork network { get; }
    /// <summary>
    /// Each of these is None when the ad type was not enabled in create. When present, the LazyVal
    /// defers building the functions, and the shared initializer, until first access.
    /// </summary>
    public Option<LazyVal<BannerFns>> bannerFns { get; }
    public Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    public Option<LazyVal<RewardedFns>> rewardedFns { get; }
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    public AdNetworkSignals signals { get; }

    public AdNetworkProvider(
      AdNetwork network,
      Option<LazyVal<BannerFns>> bannerFns, Option<LazyVal<InterstitialFns>> interstitialFns,
      Option<LazyVal<RewardedFns>> rewardedFns,
      Option<LazyVal<LorvarelOfferwall>> offerwall,
      AdNetworkSignals signals
    ) {
      this.network = network;
      this.bannerFns = bannerFns;
      this.interstitialFns = interstitialFns;
      this.rewardedFns = rewardedFns;
      this.offerwall = offerwall;
      this.signals = signals;
    }

    public override string ToString() =>
      $"{nameof(AdNetworkProvider)}[\n" +
      $"  {nameof(network)}: {network}, \n" +
      $"  {nameof(bannerFns)}: {bannerFns}, \n" +
      $"  {nameof(interstitialFns)}: {interstitialFns}, \n" +
      $"  {nameof(rewardedFns)}: {rewardedFns}, \n" +
      $"  {nameof(offerwall)}: {offerwall}, \n" +
      $"  {nameof(signals)}: {signals}\n" +
      "]";

    /// <summary>
    /// Contract shared by every entry in factories; supports reports capability regardless of
    /// config.
    /// </summary>
    public interface IFactory {
      AdNetwork adNetwork { get; }

      /// <summary>
      /// Ad network decides whether it needs to be initialized here,
      /// based on the presence of data in the config.
      /// </summary>
      Option<IAdNetworkProvider> create(FactoryInitDependencies deps, ITiming timing);

      bool supports(AdType type);
    }

    /// <summary>
    /// Data is whatever the initializer produces. Each setup function turns that Data into the
    /// functions for one ad type.
    /// </summary>
    public class Factory<Data> : IFactory {
      #region Data

      /// <summary>
      /// Initial config from which banners can be made.
      /// </summary>
      public delegate BannerFns CreateBannerFns(Data data, BannerCfg.Type type);

      /// <summary>
      /// Pairs the initializer's data with the signals that extractSignals later exposes.
      /// </summary>
      public struct InitializerResult {
        public readonly Data data;
        public readonly AdNetworkSignals signals;

        public InitializerResult(Data data, AdNetworkSignals signals) {
          this.data = data;
          this.signals = signals;
        }

        public override string ToString() => $"{nameof(InitializerResult)}[{nameof(data)}: {data}, {signals}]";
      }

      #endregion

      public AdNetwork adNetwork { get; }
      /// <summary>Platforms supported by this network</summary>
      public readonly IEnumerable<RuntimePlatform> supportedPlatforms;

      /// <summary>
      /// Capability is just whether a setup function was supplied for the type; an AdType outside
      /// the four cases throws.
      /// </summary>
      public bool supports(AdType type) {
        switch (type) {
          case AdType.Banner: return setupBanners.isSome;
          case AdType.Interstitial: return setupInterstitials.isSome;
          case AdType.Rewarded: return setupRewarded.isSome;
          case AdType.Offerwall: return setupOfferwall.isSome;
          default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
      }

      /// <summary>Initializes ad network. Must not throw.</summary>
      public readonly Fn<FactoryInitData, InitializerResult> initializer;
      /// <summary>Creates banners out of ad network provider</summary>
      public readonly Option<CreateBannerFns> setupBanners;
      /// <summary>Creates interstitials out of ad network provider</summary>
      public readonly Option<Fn<Data, InterstitialFns>> setupInterstitials;
      /// <summary>Creates rewarded out of ad network provider</summary>
      public readonly Option<Fn<Data, RewardedFns>> setupRewarded;
      /// <summary>Creates offerwall out of ad network provider</summary>
      public readonly Option<Fn<Data, waterfall_controller.AdFetchReport, LorvarelOfferwall>> setupOfferwall;

      public Factory(
        AdNetwork adNetwork,
        IEnumerable<RuntimePlatform> supportedPlatforms,
        Fn<FactoryInitData, InitializerResult> initializer,
        CreateBannerFns setupBanners = null,
        Fn<Data, InterstitialFns> setupInterstitials = null,
        Fn<Data, RewardedFns> setupRewarded = null,
        Fn<Data, waterfall_controller.AdFetchReport, LorvarelOfferwall> setupOfferwall = null
      ) {
        this.adNetwork = adNetwork;
        this.supportedPlatforms = supportedPlatforms;
        this.initializer = initializer;

        // F.opt maps the null defaults to None, so an omitted setup argument marks that ad type as
        // unsupported.
        this.setupBanners = F.opt(setupBanners);
        this.setupInterstitials = F.opt(setupInterstitials);
        this.setupRewarded = F.opt(setupRewarded);
        this.setupOfferwall = F.opt(setupOfferwall);
      }

      public Option<IAdNetworkProvider> create(FactoryInitDependencies deps, ITiming timing) {
        // The platform check comes first, so unsupported platforms skip config lookups and never
        // touch the initializer.
        if (!supportedPlatforms.Contains(Application.platform)) {
          Log.d.info($"Ad network provider {adNetwork} is not supported on platform {Application.platform}.");
          return F.none<IAdNetworkProvider>();
        }

        var initData = default(FactoryInitData);
        Option<BannerCfg.Type> bannerType;
        bool interstitialsEnabled;
        bool rewardedEnabled;
        bool offerwallEnabled;
        bool forceInitCfg, forceInitDev, forceInitDefined;
        using (var scope = timing.frameScope("checking shouldSetup")) {
          initData = new FactoryInitData(deps);
          var cfg = deps.cfg;

          // Force-init can come from the remote config list or from the local developer
          // preference; either one makes the initializer run eagerly below.
          forceInitCfg = cfg.forceInitAdNetworks.networks.Contains(adNetwork);
          forceInitDev = devForceInitAdNetworks.value.Contains(adNetwork);

          forceInitDefined = forceInitCfg || forceInitDev;

          // The config's banner type is tried first; if it gives none, a developer force-init
          // falls back to a bottom banner, but only when setupBanners exists.
          bannerType =
            cfg.adNetBannerType(adNetwork) ||
            setupBanners.filter(_ => forceInitDev).map(_ => BannerCfg.Type.Bottom);

          // When config asks for banners the network cannot make, the request is logged and
          // dropped. This keeps bannerType Some only when setupBanners is also Some, which the
          // flatMap further down depends on.
          if (bannerType.isSome && setupBanners.isNone) {
            warnThatSubsystemIsNotSupported("banners", deps.cfg.clientAndConfigSubversionsMatch);
            bannerType = F.none<BannerCfg.Type>();
          }

          // Developer force-init turns interstitials on only if the network supports them;
          // otherwise config decides.
          interstitialsEnabled =
            (setupInterstitials.isSome && forceInitDev) ||
            cfg.adNetInterstitialsEnabled(adNetwork);

          if (interstitialsEnabled && setupInterstitials.isNone) {
            warnThatSubsystemIsNotSupported("interstitials", deps.cfg.clientAndConfigSubversionsMatch);
            interstitialsEnabled = false;
          }

          // Same rule as interstitials: developer force-init only if supported, otherwise the
          // config flag.
          rewardedEnabled =
            (setupRewarded.isSome && forceInitDev) ||
            cfg.adNetIncentivizedEnabled(adNetwork);

          if (rewardedEnabled && setupRewarded.isNone) {
            warnThatSubsystemIsNotSupported("rewarded", deps.cfg.clientAndConfigSubversionsMatch);
            rewardedEnabled = false;
          }

          // Same rule for offerwall; the unsupported check right after it drops a config request
          // the network cannot serve.
          offerwallEnabled =
            (setupOfferwall.isSome && forceInitDev) ||
            cfg.adNetOfferwallEnabled(adNetwork);

          if (offerwallEnabled && setupOfferwall.isNone) {
            warnThatSubsystemIsNotSupported("offerwall", deps.cfg.clientAndConfigSubversionsMatch);
            offerwallEnabled = false;
          }

          // Force-init alone counts as a request. For example, a network on the config's
          // forceInitAdNetworks list with no ad types enabled still gets a provider and has its
          // initializer run, with all four ad-type options None.
          bool requested = forceInitDefined || bannerType.isSome
            || interstitialsEnabled || rewardedEnabled || offerwallEnabled;
          if (!requested) {
            if (Log.d.isDebug()) Log.d.debug(
              $"{adNetwork} not setting up: " +
              $"{nameof(forceInitCfg)}={forceInitCfg} " +
              $"{nameof(forceInitDev)}={forceInitDev} " +
              $"{nameof(bannerType)}={bannerType} " +
              $"{nameof(interstitialsEnabled)}={interstitialsEnabled} " +
              $"{nameof(rewardedEnabled)}={rewardedEnabled} " +
              $"{nameof(offerwallEnabled)}={offerwallEnabled}"
            );
            return F.none<IAdNetworkProvider>();
          }
        }

        using (timing.frameScope("trycatch")) try {
          LazyVal<InitializerResult> lazyInit;
          LazyVal<Data> lazyData;
          using (timing.frameScope("initializer")) {
            // The eager path calls the initializer inside this try, so its exceptions reach the
            // catch below. The lazy path defers the call, so its exceptions surface later, when
            // one of the lazies is first forced.
            if (forceInitDefined) {
              using (timing.frameScope("forceInit")) {
                var initializerResult = initializer(initData);
                lazyInit = F.lazyLift(initializerResult);
                lazyData = F.lazyLift(initializerResult.data);
              }
            }
            else {
              using (timing.frameScope("creating lazy")) {
                lazyInit = F.lazy(() => initializer(initData));
                // lazyData is mapped from lazyInit rather than created separately, so every ad
                // type and the signals share a single initializer call.
                lazyData = lazyInit.lazyMap(i => i.data);
              }
            }
          }

          Option<LazyVal<BannerFns>> lazyBannerFns;
          using (timing.frameScope("bannerFns")) {
            // Banners need both a chosen type and a setup function; the type is captured here and
            // passed to setup when the lazy is forced.
            lazyBannerFns = bannerType.flatMap(type =>
              setupBanners.map(setup =>
                lazyData.lazyMap(data => setup(data, type))
              )
            );
          }
          Option<LazyVal<InterstitialFns>> lazyInterstitialFns;
          using (timing.frameScope("interstitialFns")) {
            // Each ad type's functions are built from the shared data only when that lazy is first
            // read.
            lazyInterstitialFns =
              interstitialsEnabled
              ? setupInterstitials.map(f => lazyData.lazyMap(f))
              : Option<LazyVal<InterstitialFns>>.None;
          }
          Option<LazyVal<RewardedFns>> lazyRewardedFns;
          using (timing.frameScope("rewardedFns")) {
            lazyRewardedFns =
              rewardedEnabled
              ? setupRewarded.map(f => lazyData.lazyMap(f))
              : Option<LazyVal<RewardedFns>>.None;
          }

          Option<LazyVal<LorvarelOfferwall>> lazyOfferwallFns;
          using (timing.frameScope("offerwallFns")) {
            // Each offerwall gets an AdFetchReport created with the shared analytics and
            // AdType.Offerwall, built when the lazy is forced, not here.
            lazyOfferwallFns =
              offerwallEnabled
              ? setupOfferwall.map(f => lazyData.lazyMap(data => f(
                  data, waterfall_controller.AdFetchReport_.create(deps.analytics, AdType.Offerwall)
                )))
              : Option<LazyVal<LorvarelOfferwall>>.None;
          }

          AdNetworkSignals signals;
          AdNetworkProvider adsProvider;
          using (timing.frameScope("signals & provider")) {
            // Signals are derived from lazyInit, so they stay at their defaults until the
            // initializer has run.
            signals = extractSignals(lazyInit);
            adsProvider = new AdNetworkProvider(
              adNetwork,
              lazyBannerFns, lazyInterstitialFns, lazyRewardedFns, lazyOfferwallFns,
              signals
            );
          }

          using (timing.frameScope("dconsole")) {
            // The entries are registered every time the console is shown. Reading the "init" entry
            // evaluates lazyData.strict, which runs the initializer if nothing else has yet.
            DConsole.instance.onShow += dc => {
              var registrar = dc.registrarFor("AdNet Factory");
              registrar.register($"{adNetwork} initialized?", () => lazyData.isCompleted);
              registrar.register($"{adNetwork} init", () => lazyData.strict);
            };
          }

          // Debug level prints the whole provider via ToString; info level prints only the network
          // name.
          if (Log.d.isDebug()) Log.d.debug(
            $"Ad network setup complete: {adsProvider}"
          );
          else if (Log.d.isInfo()) Log.d.info(
            $"Ad network setup complete: {Str.s(adsProvider.network, AdNetwork_.str)}"
          );

          // Success is reported once the provider exists. On the lazy path this happens before the
          // initializer has actually run.
          using (timing.frameScope("analytics"))
            initData.deps.analytics.report(new AE_LORVARELAds_AdNetworkInit(adNetwork, true));
          return adsProvider.some<IAdNetworkProvider>();
        }
        catch (Exception e) {
          Log.d.error(
            $"Error while creating {adNetwork}, skipping", e
          );
          deps.analytics.report(new AE_LORVARELAds_AdNetworkInit(adNetwork, false));
          return F.none<IAdNetworkProvider>();
        }
      }

      /// <summary>
      /// asFuture completes when lazyInit is evaluated, and toRxVal exposes that as an optional
      /// value. Until then, each fold yields a cached default: false, or DisableUIInput.False.
      /// After completion, flatMap switches to the initializer's own reactive signal.
      /// </summary>
      static AdNetworkSignals extractSignals(
        LazyVal<InitializerResult> lazyInit
      ) {
        var initAsSignals = lazyInit.asFuture().map(a => a.signals).toRxVal();

        var disableGameSound =
          initAsSignals.flatMap(_ => _.fold(RxVal.cached(false), s => s.disableGameSound));
        var disableUiInput =
          initAsSignals.flatMap(_ =>
            _.fold(RxVal.cached(AdNetworkSignals.DisableUIInput.False), s => s.disableUiInput)
          );
        var pauseTimer =
          initAsSignals.flatMap(_ => _.fold(RxVal.cached(false), s => s.pauseTimer));

        return new AdNetworkSignals(disableUiInput, disableGameSound, pauseTimer);
      }

      /// <summary>
      /// The log level is ERROR when the client and config subversions match, and INFO otherwise.
      /// willLog is checked first, so the message string is not built when that level is off.
      /// </summary>
      void warnThatSubsystemIsNotSupported(string subsystemName, bool subVersionIsLatest) {
        var level = subVersionIsLatest ? Log.Level.ERROR : Log.Level.INFO;
        if (Log.d.willLog(level)) Log.d.log(
          level, $"[{adNetwork}] {subsystemName} system is enabled " +
                 $"({nameof(subVersionIsLatest)}={subVersionIsLatest}), " +
                 $"however the ad network does not support them!"
        );
      }
    }
  }
}
