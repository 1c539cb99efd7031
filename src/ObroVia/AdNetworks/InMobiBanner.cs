/*
 * Creates an InMobi banner on the Java side through the bridge's createBanner, passing placement,
 * position, width, height, refresh interval, preload flag and listener, and wraps the returned
 * object as a standard banner.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class InMobiBanner : StandardBanner {
    public InMobiBanner(
      long placementId, bool isTopBanner, Size size, int refreshInterval,
      bool preloadBanner, InMobiAdListener listener
    ) : base(Droid.callStaticJavaObject(InMobiBridge.klass,
      "createBanner", placementId, isTopBanner, size.width, size.height, refreshInterval,
      preloadBanner, listener 
    )) {
    }
  }
}
