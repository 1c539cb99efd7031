using Smooth.Algebra;
using Smooth.Async;
using com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using Smooth.Dispose;
using Smooth.Pools;
using UnityEngine;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>
  /// Events raised by the Java AppNext listener. onAdLoaded and onAdError carry a string argument.
  /// </summary>
  public interface IAppNextInterstitialAdListener {
    event System.Action onAdClicked; // Triggered when an ad is successfully clicked.
    event System.Action onAdClosed; // Triggered when an opened interstitial ad is close.
    event System.Action onAdOpened; // Triggered when an interstitial ad is opened
    event System.Action onNoAds; // Triggered when no interstitial ads are available.
    event System.Act<string> onAdError; // Triggered when the an error has occurred.
    event System.Act<string> onAdLoaded; // Triggered when the ad data has been loaded
  }

  /// <summary>
  /// AppNextRewardedVideo treats onVideoEnded as the ad having been watched.
  /// </summary>
  public interface IAppNextRewardedVideoAdListener : IAppNextInterstitialAdListener {
    event System.Action onVideoEnded; // Triggered when video has ended
  }
}
