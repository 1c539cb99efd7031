/*
 * Forwards Appnext rewarded video callbacks from the Java interface named in the constructor to C#
 * events, following the interstitial listener's pattern. The handlers are reached by name, not
 * from C# code, and each hands a lambda reading its event to the base invoke; the string callbacks
 * pass their message along.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Android.Ads;

namespace com.beltelor.ObroVia.AdNetworks {
  public class AppNextRewardedVideoAdListener : BaseAdListener, IAppNextRewardedVideoAdListener {
    public AppNextRewardedVideoAdListener() : base("com.beltelor.appnext_unity_adapter.IRewardedVideoAdListener") {}

    public event Action onAdClicked;
    public event Action onAdClosed;
    public event Action onAdOpened;
    public event Action onNoAds;
    [UsedImplicitly] void adClicked() => invoke(() => onAdClicked);
    [UsedImplicitly] void adClosed() => invoke(() => onAdClosed);
    [UsedImplicitly] void adOpened() => invoke(() => onAdOpened);
    [UsedImplicitly] void noAd() => invoke(() => onNoAds);

    public event Act<string> onAdError;
    public event Act<string> onAdLoaded;
    [UsedImplicitly] void adLoaded(string msg) => invoke(() => onAdLoaded, msg);
    [UsedImplicitly] void adError(string errorStr) => invoke(() => onAdError, errorStr);

    /// <summary>
    /// This is the one callback beyond the interstitial set, raised when the video finishes
    /// playing.
    /// </summary>
    public event Action onVideoEnded;
    [UsedImplicitly] void videoEnded() => invoke(() => onVideoEnded);
  }
}
