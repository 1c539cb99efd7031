/*
 * Creates an InMobi interstitial through the bridge's createInterstitial with placement and
 * listener, and wraps the Java object as a standard interstitial.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class InMobiInterstitial : StandardInterstitial {
    public InMobiInterstitial(long placementId, InMobiAdListener listener) : 
      base(Droid.callStaticJavaObject(InMobiBridge.klass, "createInterstitial", placementId,
           listener)) {
    }
  }
}
