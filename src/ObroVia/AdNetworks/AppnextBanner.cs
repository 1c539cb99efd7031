/*
 * Wraps the Java Appnext banner, built with the placement, position and listener, as a
 * StandardBanner.
 */
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class AppnextBanner : StandardBanner {
    public AppnextBanner(bool isTopBanner, string placementId, AppnextBannerListener listener) :
    base(new AndroidJavaObject(
      "com.beltelor.appnext_unity_adapter.AppNextBanner",
      isTopBanner, placementId, listener
    )) {}
  }
}
