/*
 * Connects the Amazon ad SDK to the ad provider framework on Android, for banners and
 * interstitials. C# bindings wrap the SDK's Java types: error codes, ad sizes, targeting options
 * and the static registration class. A listener proxy turns the Java callbacks into C# events. The
 * factory's init step enables testing or logging from the global flags, registers the app and its
 * key, builds one listener per ad kind and adds debug-console entries. The setup callbacks then
 * create wrapper ads and feed the listener events into cache-result streams.
 */
using System;
using System.Collections.Immutable;
using JetBrains.Annotations;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static com.beltelor.ObroVia.AdNetworks.AdNetworkProviderHelpers;
using static com.beltelor.LORVARELLib.Reactive.Observable;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class AmazonAdSizeExts {
    /// <summary>
    /// Maps each C# size to its matching AdSizeJava instance, e.g. SIZE_728x90 to
    /// AdSizeJava.SIZE_728x90. A value missing from the switch goes to F.matchErr along with the
    /// enum name and the value's text.
    /// </summary>
    public static AmazonAdNet.AdSizeJava toJava(this AmazonAdSize adSize) {
      switch (adSize) {
        case AmazonAdSize.SIZE_320x50: return AmazonAdNet.AdSizeJava.SIZE_320x50;
        case AmazonAdSize.SIZE_300x250: return AmazonAdNet.AdSizeJava.SIZE_300x250;
        case AmazonAdSize.SIZE_600x90: return AmazonAdNet.AdSizeJava.SIZE_600x90;
        case AmazonAdSize.SIZE_728x90: return AmazonAdNet.AdSizeJava.SIZE_728x90;
        case AmazonAdSize.SIZE_1024x50: return AmazonAdNet.AdSizeJava.SIZE_1024x50;
        case AmazonAdSize.SIZE_AUTO: return AmazonAdNet.AdSizeJava.SIZE_AUTO;
        case AmazonAdSize.SIZE_AUTO_NO_SCALE: return AmazonAdNet.AdSizeJava.SIZE_AUTO_NO_SCALE;
        default: return F.matchErr<AmazonAdNet.AdSizeJava>(nameof(AmazonAdSize), adSize.ToString());
      }
    }
  }

  public class AmazonAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Amazon;
    /// <summary>
    /// Both Java wrappers receive this in milliseconds, so the 30 seconds arrive as 30000.
    /// </summary>
    static readonly Duration DEFAULT_TIMEOUT = 30.seconds();

    /// <summary>
    /// Wraps the SDK's nested Java enum AdError$ErrorCode. The listener builds one from the raw
    /// Java object it gets when a load fails.
    /// </summary>
    public sealed class ErrorCode : LORVARELLib.Android.Bindings.java.lang.Enum {
      public ErrorCode(AndroidJavaObject java) : base(java) { }

      static readonly EnumBuilder<ErrorCode> builder = 
        EnumBuilder.a("com.amazon.device.ads.AdError$ErrorCode", 
          jo => new ErrorCode(jo));

      public static readonly ErrorCode 
        NETWORK_ERROR = builder.a("NETWORK_ERROR"),
        NETWORK_TIMEOUT = builder.a("NETWORK_TIMEOUT"),
        NO_FILL = builder.a("NO_FILL"),
        INTERNAL_ERROR = builder.a("INTERNAL_ERROR"),
        REQUEST_ERROR = builder.a("REQUEST_ERROR");
    }

    // ReSharper disable InconsistentNaming
    public class AdSizeJava : Binding {
      public static readonly AdSizeJava 
        SIZE_320x50,
        SIZE_300x250,
        SIZE_600x90,
        SIZE_728x90,
        SIZE_1024x50,
        SIZE_AUTO,
        SIZE_AUTO_NO_SCALE;

      /// <summary>
      /// Runs once, on first use of the type, and fills all seven instances from the Java AdSize
      /// class by passing each field's own name. The using block releases the class reference
      /// afterwards.
      /// </summary>
      static AdSizeJava() {
        using (var klass = Droid.javaClass("com.amazon.device.ads.AdSize")) {
          SIZE_320x50 = new AdSizeJava(Droid.gsjo(klass, "SIZE_320x50"));
          SIZE_300x250 = new AdSizeJava(Droid.gsjo(klass, "SIZE_300x250"));
          SIZE_600x90 = new AdSizeJava(Droid.gsjo(klass, "SIZE_600x90"));
          SIZE_728x90 = new AdSizeJava(Droid.gsjo(klass, "SIZE_728x90"));
          SIZE_1024x50 = new AdSizeJava(Droid.gsjo(klass, "SIZE_1024x50"));
          SIZE_AUTO = new AdSizeJava(Droid.gsjo(klass, "SIZE_AUTO"));
          SIZE_AUTO_NO_SCALE = new AdSizeJava(Droid.gsjo(klass, "SIZE_AUTO_NO_SCALE"));
        }
      }

      /// <summary>
      /// The constructor is private, so the seven static instances are the only ones.
      /// </summary>
      AdSizeJava(AndroidJavaObject java) : base(java) { }
    }

    public class AdTargetingOptions : Binding {
      /// <summary>
      /// Every banner and interstitial below uses this one shared object, so changing its floor
      /// price or geolocation affects all of them.
      /// </summary>
      public static readonly AdTargetingOptions defaultOptions = new AdTargetingOptions();

      public AdTargetingOptions() : base(new AndroidJavaObject(
        "com.amazon.device.ads.AdTargetingOptions"
      )) { }

      /// <summary>
      /// Calls the Java method through nameof, so the C# method name must stay identical to the
      /// Java name. The same holds for the AdRegistration methods.
      /// </summary>
      public void setFloorPrice(long floorPrice) => Droid.cjo(java, nameof(setFloorPrice), floorPrice);
      public void enableGeoLocation(bool enable) => Droid.cjo(java, nameof(enableGeoLocation), enable);
    }

    static class AdRegistration {
      /// <summary>
      /// Loaded once in the static constructor and kept. Every method below makes a static call on
      /// it.
      /// </summary>
      static readonly AndroidJavaClass klass;
      static AdRegistration() {
        klass = Droid.jc("com.amazon.device.ads.AdRegistration");
      }

      public static void setAppKey(string key)            => klass.CallStatic(nameof(setAppKey), key);
      public static void enableLogging(bool enable)       => klass.CallStatic(nameof(enableLogging), enable);
      public static void enableTesting(bool enable)       => klass.CallStatic(nameof(enableTesting), enable);
      public static void registerApp(Context context)     => klass.CallStatic(nameof(registerApp), context.java);
    }

    public class AmazonAdListener : BaseAdListener {
      public AmazonAdListener() : base("com.beltelor.amazon_wrapper.IAdListener") { }

      public event Act<ErrorCode, string> adFailedToLoad;
      public event Action adLoaded, adExpanded, adCollapsed, adDismissed, adResized, adExpired;

      void onAdLoaded() => invoke(() => adLoaded);
      /// <summary>
      /// Wraps the raw Java error object in ErrorCode before raising adFailedToLoad with the
      /// message.
      /// </summary>
      void onAdFailedToLoad(AndroidJavaObject errorCode, string message) => 
        invoke(() => adFailedToLoad, new ErrorCode(errorCode), message);
      void onAdExpanded() => invoke(() => adExpanded);
      void onAdCollapsed() => invoke(() => adCollapsed);
      void onAdDismissed() => invoke(() => adDismissed);
      void onAdResized() => invoke(() => adResized);
      void onAdExpired() => invoke(() => adExpired);
    }

    class AmazonBanner : StandardBanner {
      /// <summary>
      /// The arguments are passed in the Java wrapper's constructor order: current activity,
      /// position, listener, Java size, Java options, preload flag, then timeout in milliseconds.
      /// AndroidActivity.current is read again for each banner built.
      /// </summary>
      public AmazonBanner(
        bool isTopBanner, AmazonAdListener listener, AmazonAdSize adSize, AdTargetingOptions opts,
        bool preloadBanner
      ) : 
        base(Droid.javaObject(
          "com.beltelor.amazon_wrapper.AmazonBanner",
          AndroidActivity.current.java, isTopBanner, listener, adSize.toJava().java, opts.java, preloadBanner,
          DEFAULT_TIMEOUT.millis
        )) { }
    }

    class AmazonInterstitial : StandardInterstitial {
      public AmazonInterstitial(AmazonAdListener listener, AdTargetingOptions opts) : 
        base(Droid.javaObject(
          "com.beltelor.amazon_wrapper.AmazonInterstitial",
          AndroidActivity.current.java, listener, opts.java, DEFAULT_TIMEOUT.millis
        )) { }
    }

    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => {
          // Only the amazon section of the whole config is used; FactoryData keeps it as cfg.
          var config = initData.cfg;
          var amz = config.amazon;

          // Only true is ever passed here, so a false flag leaves the SDK's setting untouched.
          if (ObroVia.adNetworkTestMode.value) AdRegistration.enableTesting(true);
          if (ObroVia.adNetworkLogging.value) AdRegistration.enableLogging(true);
          AdRegistration.registerApp(AndroidActivity.current);

          AdRegistration.setAppKey(amz.appKey);

          // One listener per ad kind, shared by the ads made from the console and the ads made in
          // the setup callbacks.
          var bannerListener = new AmazonAdListener();
          var interstitialListener = new AmazonAdListener();

          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners("banner", bannerListener);
            setupDebugListeners("interstitial", interstitialListener);
          }

          // Each console show creates fresh locals: both toggles start false and the size starts
          // at SIZE_AUTO_NO_SCALE. The creator lambdas read these only when invoked, so choosing
          // "size=SIZE_320x50" and then "banner" builds a 320x50 banner.
          DConsole.instance.onShow += dc => {
            var _dc = dc.registrarFor(NETWORK.ToString());

            bool isTopBanner = false; bool preloadBanner = false;
            foreach (var b in DConsole.bools) {
              _dc.register($"top banner={b}", () => isTopBanner = b);
              _dc.register($"preload banner={b}", () => preloadBanner = b);
            }

            var bannerSize = AmazonAdSize.SIZE_AUTO_NO_SCALE;
            // Adds one entry per enum value. Each iteration has its own s, so every entry sets its
            // own size.
            foreach (var s in EnumUtils.GetValues<AmazonAdSize>())
              _dc.register($"size={s}", () => bannerSize = s);

            registerBannerDConsole(_dc, "banner", () =>
              new AmazonBanner(isTopBanner, bannerListener, bannerSize, AdTargetingOptions.defaultOptions, preloadBanner)
            );
            registerInterstitialDConsole(_dc, "interstitial", () =>
              new AmazonInterstitial(interstitialListener, AdTargetingOptions.defaultOptions)
            );
          };

          return createData(new FactoryData(
            amz,
            bannerListener: bannerListener,
            interstitialListener: interstitialListener
          ));
        },
        setupBanners: (data, type) => bannerFnsWithPreloading(
          NETWORK,
          () => new AmazonBanner(
            type == BannerCfg.Type.Top, data.bannerListener,
            data.cfg.bannerSize, AdTargetingOptions.defaultOptions,
            data.cfg.preloadBanners
          ),
          () => registerListeners(data.bannerListener),
          data.cfg.preloadBanners,
          filterCacheResultsWhileShowing: false
        ),
        setupInterstitials: data => standardInterstitialFns(
          NETWORK,
          new AmazonInterstitial(data.interstitialListener, AdTargetingOptions.defaultOptions),
          registerListeners(data.interstitialListener)
        )
      );

    /// <summary>
    /// Each call adds three handlers and returns a new Subject: a load failure pushes Fail, expiry
    /// pushes Expired, and a load pushes Ad. The error code and message are dropped here and appear
    /// only in the debug log. Every Subject made from one shared listener receives the results of
    /// every ad using it.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> registerListeners(AmazonAdListener adListener) {
      var cacheResult = new Subject<CacheResult>();
      adListener.adFailedToLoad += (error, msg) => cacheResult.push(CacheResult.Fail);
      adListener.adExpired += () => cacheResult.push(CacheResult.Expired);
      adListener.adLoaded += () => cacheResult.push(CacheResult.Ad);
      return cacheResult;
    }

    /// <summary>
    /// Logs every listener event with the ad kind prefix. Only failures add more, as "banner
    /// adFailedToLoad | code | message".
    /// </summary>
    static void setupDebugListeners(string prefix, AmazonAdListener listener) {
      listener.adCollapsed += logger0(NETWORK, $"{prefix} {nameof(listener.adCollapsed)}");
      listener.adDismissed += logger0(NETWORK, $"{prefix} {nameof(listener.adDismissed)}");
      listener.adExpanded += logger0(NETWORK, $"{prefix} {nameof(listener.adExpanded)}");
      listener.adLoaded += logger0(NETWORK, $"{prefix} {nameof(listener.adLoaded)}");
      listener.adResized += logger0(NETWORK, $"{prefix} {nameof(listener.adResized)}");
      listener.adExpired += logger0(NETWORK, $"{prefix} {nameof(listener.adExpired)}");
      listener.adFailedToLoad += (error, msg) => 
        log0(NETWORK, $"{prefix} {nameof(listener.adFailedToLoad)} | {error} | {msg}");
    }

    /// <summary>
    /// Carries the Amazon config section and both listeners from the init step to the setup
    /// callbacks. The constructor takes cfg first, and init passes the listeners by name.
    /// </summary>
    struct FactoryData {
      public readonly AmazonCfg cfg;
      public readonly AmazonAdListener bannerListener;
      public readonly AmazonAdListener interstitialListener;

      public FactoryData(
        AmazonCfg cfg, AmazonAdListener bannerListener, AmazonAdListener interstitialListener
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.cfg = cfg;
      }
    }
  }
}
