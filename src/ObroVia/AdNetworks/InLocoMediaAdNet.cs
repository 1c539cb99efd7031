/*
 * Adds an Android-only ad network to the waterfall. The factory's init step starts the Java SDK
 * through a static init call, creates one banner listener for the whole factory and adds debug
 * console commands for manual testing. The banner step either keeps one preloaded banner and reads
 * its state through that listener, or hands a creation function to the non-caching helper. Each
 * interstitial load builds a fresh wrapper and pushes a ready or failure status into one subject
 * that the waterfall observes. FactoryData carries the preload flag and the listener from the init
 * step to the banner step.
 */
using System;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
    class InLocoMediaAdNet : AdNetworkProviderHelpers {
        public const AdNetwork NETWORK = AdNetwork.InLocoMedia;

        /// <summary>
        /// Arguments in order: network, supported platforms (Android only), init, banner creation,
        /// interstitial creation, then two null entries.
        /// </summary>
        public static readonly AdNetworkProvider.IFactory factory =
            new AdNetworkProvider.Factory<FactoryData>(
                NETWORK, new[] {RuntimePlatform.Android},
                initData => {
                    var cfg = initData.cfg;
                    // In test mode a fixed list of four test device IDs goes to the SDK; otherwise
                    // an empty array is passed, never null.
                    init(cfg.inLocoMedia.appId, ObroVia.adNetworkLogging.value, 
                        ObroVia.adNetworkTestMode.value
                            ? new[] {
                                "TEST_DEVICE_ID_1",
                                "TEST_DEVICE_ID_2",
                                "TEST_DEVICE_ID_3",
                                "TEST_DEVICE_ID_4"
                            }
                            : new string[] {}
                    );
                    // This single listener is stored in FactoryData, so banners made by the banner
                    // step and by the console all report through it, and logging is attached to it
                    // once here only when logging is on.
                    var bannerListener = new InLocoMediaBannerListener();
                    if (ObroVia.adNetworkLogging.value)
                        registerBannerLogging(bannerListener);

                    // The handler runs on every console show, so each show starts with new closure
                    // state: no banner, top off and preload on.
                    DConsole.instance.onShow += dc => {
                        var registrar = dc.registrarFor(NETWORK.ToString());
                        InLocoMediaBanner banner = null;
                        HasObjFn<InLocoMediaBanner> bannerObjFn = () => F.opt(banner);

                        var isTopBanner = false;
                        var preloadBanner = true;

                        // Each value in DConsole.bools gets its own toggle command; the toggles
                        // take effect only when a banner is next created.
                        foreach (var b in DConsole.bools) {
                            registrar.register($"top banner={b}", () => { isTopBanner = b; });
                            registrar.register($"preload banner={b}", () => { preloadBanner = b; });
                        }
                        
                        foreach (var type in bannerTypes) {
                            // Each create replaces the captured banner, so the loaded, show and
                            // hide commands below act on the most recent one.
                            registrar.register<InLocoMediaBanner>($"Create Banner {type}", () => banner = new InLocoMediaBanner(isTopBanner, preloadBanner, bannerListener));
                        }
                        registrar.register<InLocoMediaBanner, bool>("Banner Loaded?", bannerObjFn, _ => _.isLoaded);
                        registrar.register<InLocoMediaBanner>("Show banner", bannerObjFn, _ => _.setVisibility(true));
                        registrar.register<InLocoMediaBanner>("Hide banner", bannerObjFn, _ => _.setVisibility(false));

                        // Same pattern as the banner: the create command replaces the captured
                        // interstitial that the following queries act on.
                        InLocoMediaInterstitial interstitial = null;
                        HasObjFn<InLocoMediaInterstitial> interstitialObjFn = () => F.opt(interstitial);
                        registrar.register<InLocoMediaInterstitial>("Create interstitial", () => interstitial = new InLocoMediaInterstitial(new InLocoMediaInterstitialListener()));
                        registrar.register<InLocoMediaInterstitial, bool>("Interstitial failed?", interstitialObjFn, _ => _.failed);
                        registrar.register<InLocoMediaInterstitial, bool>("Interstitial ready?", interstitialObjFn, _ => _.ready);
                        registrar.register<InLocoMediaInterstitial, bool>("Interstitial show", interstitialObjFn, _ => _.show());
                    };
                    
                    // The preload flag comes from the network config, not from the console toggle.
                    return createData(
                        new FactoryData(cfg.inLocoMedia.preloadBanner, bannerListener)
                    );
                },
                new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns((data, type) => {
                    var listener = data.bannerListener;
                    Fn<InLocoMediaBanner> createBanner = () => 
                        new InLocoMediaBanner(type == BannerCfg.Type.Top, data.preloadBanner, listener);

                    // With preloading, one banner is created when these functions are built and
                    // then reused: cache loads it, show and hide toggle its visibility,
                    // cacheResult follows the listener, and isLoaded answers the has-ad-now check.
                    if (data.preloadBanner) {
                        var banner = createBanner();
                        return bannerFns(
                            network: NETWORK, 
                            cache: () => banner.load(),
                            show: () => banner.setVisibility(true),
                            hide: () => banner.setVisibility(false),
                            cacheResult: createCacheResult(listener),
                            checkIfHasAdNow: F.some<CheckIfHasAdNow>(() => banner.isLoaded)
                        );
                    }
                    else {
                        // Without preloading, the helper receives the creation function rather
                        // than a banner instance.
                        return bannerFnsWithoutCachingCreateAndDestroy(AdNetwork.InLocoMedia, createBanner);
                    }
                }),
                data => {
                    // One subject spans every load, so each load's ready or error status goes to
                    // the same stream the waterfall watches.
                    var cacheResult = new Subject<IAdStatus<ShowInterstitialFn>>();
                    Action load = () => {
                        // Each load builds a new wrapper with its own listener, so handlers from
                        // earlier loads are not attached to this ad.
                        var interstitial = new InLocoMediaInterstitial(new InLocoMediaInterstitialListener());
                        registerInterstitialLogging(interstitial.listener);
                        interstitial.listener.adError += error => {
                            cacheResult.push(AdStatus<ShowInterstitialFn>.Failure.generalInstance);
                        };
                        interstitial.listener.adReady += () => {
                            // The show function hooks opened and closed reporting before it calls
                            // show, so events raised during show are reported; show returns false
                            // when the ad was not ready, which maps to failCheck.
                            cacheResult.push(AdStatus<ShowInterstitialFn>.GotAd.a(new ShowInterstitialFn(report => {
                                interstitial.listener.adOpened += () => report(AdEvent.Shown);
                                interstitial.listener.adClosed += () => report(AdEvent.Closed);
                                return interstitial.show() ? AdShowResult.success : AdShowResult.failCheck;
                            })));
                        };
                    };
                    
                    return new InterstitialFns(AdWaterfallInit.a(AdNetwork.InLocoMedia, load, cacheResult));
                },
                null,
                null
            );
        
        /// <summary>
        /// Equality and hashing use both fields; the listener is compared with its own Equals.
        /// </summary>
        private struct FactoryData : IEquatable<FactoryData> {
            public readonly bool preloadBanner;
            public readonly InLocoMediaBannerListener bannerListener;

            public FactoryData(bool preloadBanner, InLocoMediaBannerListener bannerListener) {
                this.preloadBanner = preloadBanner;
                this.bannerListener = bannerListener;
            }

            public override string ToString() =>
                $"{nameof(FactoryData)}(" +
                $"{nameof(preloadBanner)}: {preloadBanner}, " +
                $"{nameof(bannerListener)}: {bannerListener}" +
                $")";
            
            public override int GetHashCode() {
                unchecked {
                    // Example: preloadBanner true with a null listener gives (0*397)^1 = 1, then
                    // (1*397)^0 = 397; unchecked lets the multiply wrap rather than throw on
                    // overflow.
                    var hashCode = 0;
                    hashCode = (hashCode * 397) ^ preloadBanner.GetHashCode();
                    hashCode = (hashCode * 397) ^ (bannerListener != null ? bannerListener.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public bool Equals(FactoryData other) => 
                preloadBanner == other.preloadBanner && Equals(bannerListener, other.bannerListener);
            /// <summary>
            /// Only a boxed FactoryData can be equal; null or any other type gives false.
            /// </summary>
            public override bool Equals(object obj) => obj != null && obj is FactoryData && Equals((FactoryData)obj);

            public static bool operator ==(FactoryData left, FactoryData right) => left.Equals(right);
            public static bool operator !=(FactoryData left, FactoryData right) => !left.Equals(right);
        }
        
        /** Creates a <see cref="IObservable{CacheResult}"/> that last value will always contain as
            to what is available in cache. **/
        static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResult(InLocoMediaBannerListener listener) {
            // Each adReady pushes Ad and each adError pushes Fail for as long as the listener
            // lives; because the listener is shared, events from any banner using it reach this
            // subject.
            var cacheResult = new Subject<CacheResult>();
            listener.adReady += () => cacheResult.push(CacheResult.Ad);
            listener.adError += err => cacheResult.push(CacheResult.Fail);
            return cacheResult;
        }

        static void registerBannerLogging(InLocoMediaBannerListener listener) {
            if (!ObroVia.adNetworkLogging.value) return;
            listener.adError += loggerAct<string>(AdNetwork.InLocoMedia, "banner " + " " + "adError");
            listener.adReady += logger0(AdNetwork.InLocoMedia, "banner " + "adReady");
        }

        static void registerInterstitialLogging(InLocoMediaInterstitialListener listener) {
            if (!ObroVia.adNetworkLogging.value) return;
            listener.adError += loggerAct<string>(AdNetwork.InLocoMedia, "interstitial " + " " + "adError");
            listener.adReady += logger0(AdNetwork.InLocoMedia, "interstitial " + "adReady");
            listener.adClosed += logger0(AdNetwork.InLocoMedia, "interstitial " + "adClosed");
            listener.adOpened += logger0(AdNetwork.InLocoMedia, "interstitial " + "adOpened");
        }

        static void init(string appId, bool logging, string[] testAppIds) {
            // The Java class handle is disposed after the static init call, which receives the app
            // ID, the logging flag and the test ID array.
            using (var inLocoMedia = Droid.jc("com.beltelor.inlocomedia_unity_adapter.Media"))
                inLocoMedia.CallStatic("init", appId, logging, testAppIds);
        }
    }
}
