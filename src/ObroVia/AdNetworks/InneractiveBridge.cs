/*
 * Connects C# to the Java class that drives Inneractive ads. Static calls set up the SDK and its
 * logging, and listener objects receive callbacks and raise matching C# events. The banner and
 * interstitial listeners share load, failure, click and browser events from a common base and add
 * their own. Each listener is tied to the Java interface named in its constructor.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

// ReSharper disable CheckNamespace
namespace com.beltelor.ObroVia.AdNetworks {
  public static class InneractiveBridge {
    /// <summary>
    /// These values must match the integer codes passed to failed. That cast is unchecked, so an
    /// unknown code gives an unnamed enum value rather than an error.
    /// </summary>
    public enum ErrorCode {
      NO_FILL = 0,
      SERVER_INTERNAL_ERROR = 1,
      SERVER_INVALID_RESPONSE = 2,
      SDK_INTERNAL_ERROR = 3,
      CANCELLED = 4,
      CONNECTION_TIMEOUT = 5,
      CONNECTION_ERROR = 6,
      UNKNOWN_APP_ID = 7,
      INVALID_INPUT = 8,
      ERROR_CODE_NATIVE_VIDEO_NOT_SUPPORTED = 9,
      NATIVE_ADS_NOT_SUPPORTED_FOR_OS = 10,
      UNSPECIFIED = 11
    }

    /// <summary>
    /// Created once, when the type is first used. The ad constructors also pass it to Droid.csjo.
    /// </summary>
    public static readonly AndroidJavaClass klass =
      new AndroidJavaClass("com.beltelor.inneractive.UnityBridge");

    public static void init() { klass.CallStatic("init"); }

    // http://developer.inner-active.com/index.php/question/additionals-steps-required-for-video-testing/
    public static void setVideoTestMode(bool enabled) { klass.CallStatic("setVideoTestMode", enabled); }
    /// <summary>
    /// Sends the level's int value, not its name.
    /// </summary>
    public static void setLogLevel(AndroidLogLevel level) { klass.CallStatic("setLogLevel", (int) level); }
  }

  public abstract class InneractiveBaseAdListener : BaseAdListener {
    protected InneractiveBaseAdListener(string javaInterface) : base(javaInterface) { }

    public event Action onLoaded, onClick, onAdWillOpenExternalApp, onInternalBrowserDismissed;
    public event Act<InneractiveBridge.ErrorCode> onFailure;

    /// <summary>
    /// Each lambda reads the event only when invoke runs it, so handlers added after construction
    /// are still reached.
    /// </summary>
    public void loaded() { invoke(() => onLoaded); }
    public void failed(int errorCode) { invoke(() => onFailure, (InneractiveBridge.ErrorCode)errorCode); }
    public void clicked() { invoke(() => onClick); }
    public void adWillOpenExternalApp() { invoke(() => onAdWillOpenExternalApp); }
    public void internalBrowserDismissed() { invoke(() => onInternalBrowserDismissed); }
  }

  public class InneractiveBannerAdListener : InneractiveBaseAdListener {
    public InneractiveBannerAdListener() : base(
      "com.beltelor.inneractive.banner.IUnityAdListener"
    ) { }

    public event Action onExpanded, onCollapsed, onResized;

    public void expanded() { invoke(() => onExpanded); }
    public void collapsed() { invoke(() => onCollapsed); }
    public void resized() { invoke(() => onResized); }
  }

  public class InneractiveInterstitialAdListener : InneractiveBaseAdListener {
    public InneractiveInterstitialAdListener() : base(
      "com.beltelor.inneractive.interstitial.IUnityAdListener"
    ) {}

    public event Action onShow, onDismiss, onVideoCompleted;
    
    public void shown() { invoke(() => onShow); }
    public void dismissed() { invoke(() => onDismiss); }
    public void videoCompleted() { invoke(() => onVideoCompleted); }
  }
}
