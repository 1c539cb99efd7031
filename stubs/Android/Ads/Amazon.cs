// Stand-in for Amazon's ads SDK (com.amazon.device.ads: AdRegistration, AdSize, AdTargetingOptions, AdError$ErrorCode)
// and the maker's wrapper around it (com.beltelor.amazon_wrapper: AmazonBanner, AmazonInterstitial).
using UnityEngine;
using Android.Ads;
using Android.android.app;
using Android.android.content;
using Android.com.amazon.device.ads;

namespace Android.com.amazon.device.ads {
  public static class AdRegistration {
    public static void setAppKey(string appKey) => Fakes.record(nameof(setAppKey), appKey);
    public static void enableLogging(bool enable) => Fakes.record(nameof(enableLogging), enable);
    public static void enableTesting(bool enable) => Fakes.record(nameof(enableTesting), enable);
    public static void registerApp(Context context) => Fakes.record(nameof(registerApp), context);
  }

  public class AdSize {
    /// <summary>
    /// These carry no dimensions, unlike the SDK's AdSize, which reports a width and height.
    /// </summary>
    public static readonly AdSize
      SIZE_320x50 = new(), SIZE_300x250 = new(), SIZE_600x90 = new(), SIZE_728x90 = new(), SIZE_1024x50 = new(),
      SIZE_AUTO = new(), SIZE_AUTO_NO_SCALE = new();
    AdSize() {}
  }

  public class AdTargetingOptions {
    /// <summary>
    /// The price is dropped, and so is the flag below; the SDK's options keep both for the ad
    /// request.
    /// </summary>
    public AdTargetingOptions setFloorPrice(long price) => this;
    public AdTargetingOptions enableGeoLocation(bool enable) => this;
  }

  public class AdError {
    public class ErrorCode {
      public static readonly ErrorCode
        NETWORK_ERROR = new("NETWORK_ERROR"), NETWORK_TIMEOUT = new("NETWORK_TIMEOUT"), NO_FILL = new("NO_FILL"),
        INTERNAL_ERROR = new("INTERNAL_ERROR"), REQUEST_ERROR = new("REQUEST_ERROR");
      readonly string constName;
      ErrorCode(string name) { constName = name; }
      public override string ToString() => constName;
    }
  }
}

namespace Android.com.beltelor.amazon_wrapper {
  public class AmazonBanner : StandardBanner {
    public AmazonBanner(
      Activity activity, bool isTop, AndroidJavaProxy listener, AdSize size, AdTargetingOptions options, bool preload,
      int timeoutMillis
    ) : base(listener, activity, isTop, listener, size, options, preload, timeoutMillis) {}

    protected override void loaded(bool filled) {
      if (filled) call("onAdLoaded"); else call("onAdFailedToLoad", AdError.ErrorCode.NO_FILL, "No ad to show");
    }
  }

  public class AmazonInterstitial : StandardInterstitial {
    public AmazonInterstitial(Activity activity, AndroidJavaProxy listener, AdTargetingOptions options, int timeoutMillis)
      : base(listener, activity, listener, options, timeoutMillis) {}

    protected override void loaded(bool filled) {
      if (filled) call("onAdLoaded"); else call("onAdFailedToLoad", AdError.ErrorCode.NO_FILL, "No ad to show");
    }
    protected override void expired() => call("onAdExpired");
    // Amazon tells only the dismissal of an interstitial.
    protected override void played(bool hadAd) { if (hadAd) call("onAdDismissed"); }
  }
}
