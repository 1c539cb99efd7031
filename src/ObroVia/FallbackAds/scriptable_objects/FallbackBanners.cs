/*
 * Asset holding fallback banner ads and their banner view prefab; its resource paths come from the
 * class name, and create builds one in code.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.LORVARELLib.Filesystem;
using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds.scriptable_objects {
  public class FallbackBanners : FallbackAdsAsset<FallbackBannerAdView> {
    public static readonly FallbackAdPaths fallbackAdPaths = new FallbackAdPaths(nameof(FallbackBanners));

    public static FallbackBanners create(
      FallbackBannerAdView fallbackBannerControllerPrefab, IEnumerable<FallbackAd> banners
    ) {
      var instance = CreateInstance<FallbackBanners>();
      instance._prefab = fallbackBannerControllerPrefab;
      // ToArray copies the sequence, so later changes to the source don't reach the asset.
      instance._ads = banners.ToArray();
      return instance;
    }
  }
}
