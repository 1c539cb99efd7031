/*
 * Asset holding fallback interstitial ads and their interstitial view prefab; its resource paths
 * come from the class name, and create builds an instance in code.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.LORVARELLib.Filesystem;
using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds.scriptable_objects {
  public class FallbackInterstitials : FallbackAdsAsset<FallbackInterstitialAdView> {
    public static readonly FallbackAdPaths fallbackAdPaths = new FallbackAdPaths(nameof(FallbackInterstitials));

    public static FallbackInterstitials create(
      FallbackInterstitialAdView fallbackInterstitialControllerPrefab, IEnumerable<FallbackAd> interstitials
    ) {
      var instance = CreateInstance<FallbackInterstitials>();
      instance._prefab = fallbackInterstitialControllerPrefab;
      // ToArray copies the given sequence, so later changes to the source collection don't reach
      // the asset.
      instance._ads = interstitials.ToArray();
      return instance;
    }
  }
}
