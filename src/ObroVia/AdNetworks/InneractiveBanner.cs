/*
 * Wraps the Android Inneractive banner and interstitial for C#. Each constructor has Droid.csjo
 * build the Java ad through a create method on InneractiveBridge.klass, then hands the result to
 * the StandardBanner or StandardInterstitial base. Optional targeting values are unwrapped first,
 * so the Java call gets plain values or nulls.
 */
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

// ReSharper disable CheckNamespace
namespace com.beltelor.ObroVia.AdNetworks {
  public class InneractiveBanner : StandardBanner {
    /// <summary>
    /// Arguments go across positionally in this order. An empty zipCode or keywords becomes null,
    /// while age and gender are converted with toJava.
    /// </summary>
    public InneractiveBanner(
      string appId, bool isTopBanner,
      InneractiveBannerAdListener listener,
      int refreshInterval,
      Option<Age> age, Option<Gender> gender, Option<string> zipCode, Option<string> keywords,
      bool preloadBanner
    ) : base(Droid.csjo(
      InneractiveBridge.klass,
      "createBanner", appId, isTopBanner, listener, refreshInterval,
      age.toJava(), gender.toJava(), zipCode.getOrNull(), keywords.getOrNull(), preloadBanner
    )) {}
  }

  public class InneractiveInterstitial : StandardInterstitial {
    public readonly com.beltelor.LORVARELLib.dispose.IDisposableTracker tracker =
      new com.beltelor.LORVARELLib.dispose.DisposableTracker();

    /// <summary>
    /// The skip mode is passed as its underlying int value, so the Java side sees the number, not
    /// the enum name.
    /// </summary>
    public InneractiveInterstitial(
      string appId,
      Option<Age> age, Option<Gender> gender, Option<string> zipCode, Option<string> keywords,
      InneractiveInterstitialAdListener listener,
      bool isPortrait,
      Configuration.InneractiveInterstitialSkip.Mode skipMode
    ) : base(Droid.csjo(
      InneractiveBridge.klass,
      "createInterstitial", appId, age.toJava(), gender.toJava(),
      zipCode.getOrNull(), keywords.getOrNull(), listener, isPortrait,
      (int) skipMode
    )) {}
  }
}
