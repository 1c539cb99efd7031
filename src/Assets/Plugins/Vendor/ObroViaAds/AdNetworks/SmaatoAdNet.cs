#if UNITY_ANDROID
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class SmaatoInterstitialAdListener : BaseAdListener {
    readonly IRxRef<bool> _showing = RxRef.a(initial: false);
    public IRxVal<bool> showing { get { return _showing; } }

    public event Action readyToShow;
    public event Action willShow;
    public event Action willOpenLandingPage;
    public event Action willClose;
    public event Action failedToLoadAd;

    public SmaatoInterstitialAdListener() : this("com.smaato.soma.interstitial.InterstitialAdListener") { }

    protected SmaatoInterstitialAdListener(string className) : base(className) { }

    [UsedImplicitly] protected void onReadyToShow() { invoke(() => readyToShow); }
    [UsedImplicitly] protected void onFailedToLoadAd() { invoke(() => failedToLoadAd); }
    [UsedImplicitly] protected void onWillOpenLandingPage() { invoke(() => willOpenLandingPage); }
    [UsedImplicitly] protected void onWillClose() {
      _showing.value = false;
      invoke(() => willClose);
    }

    [UsedImplicitly] protected void onWillShow() {
      _showing.value = true;
      invoke(() => willShow);
    }
  }

  #region Listeners
  public class SmaatoBannerStateListener : BaseAdListener {
    public SmaatoBannerStateListener() : base("com.smaato.soma.BannerStateListener") { }

    public event Action willOpenLandingPage;
    public event Action willCloseLandingPage;

    [UsedImplicitly] void onWillOpenLandingPage(AndroidJavaObject paramBaseView) => invoke(() => willOpenLandingPage);
    [UsedImplicitly] void onWillCloseLandingPage(AndroidJavaObject paramBaseView) => invoke(() => willCloseLandingPage);
  }

  public class SmaatoBannerAdListener : BaseAdListener {
    public event Action bannerReady;
    public event Action bannerNoFill;
    public event Act<string> bannerLoadFailed;

    public SmaatoBannerAdListener() : base("com.beltelor.smaato.IUnitySmaatoListener") {}

    [UsedImplicitly] void onBannerReady() => invoke(() => bannerReady);
    [UsedImplicitly] void onBannerLoadFailed(string errorCode) => invoke(() => bannerLoadFailed, errorCode);
    [UsedImplicitly] void onNoFill() => invoke(() => bannerNoFill);
  }

  public class SmaatoVASTAdListener : SmaatoInterstitialAdListener {
    public SmaatoVASTAdListener() : base("com.smaato.soma.video.VASTAdListener") { }
    protected SmaatoVASTAdListener(string className) : base(className) { }
  }

  public class SmaatoRewardedVideoListener : SmaatoVASTAdListener {
    public SmaatoRewardedVideoListener() : base("com.smaato.soma.video.RewardedVideoListener") { }

    public event Action rewardedVideoStarted;
    public event Action firstQuartileCompleted;
    public event Action secondQuartileCompleted;
    public event Action thirdQuartileCompleted;
    public event Action rewardedVideoCompleted;

    [UsedImplicitly] void onRewardedVideoStarted() => invoke(() => rewardedVideoStarted);
    [UsedImplicitly] void onFirstQuartileCompleted() => invoke(() => firstQuartileCompleted);
    [UsedImplicitly] void onSecondQuartileCompleted() => invoke(() => secondQuartileCompleted);
    [UsedImplicitly] void onThirdQuartileCompleted() => invoke(() => thirdQuartileCompleted);
    [UsedImplicitly] void onRewardedVideoCompleted() => invoke(() => rewardedVideoCompleted);
  }
  #endregion
}
#endif
