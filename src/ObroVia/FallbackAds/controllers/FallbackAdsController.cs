/*
 * Loads a fallback-ads asset from Resources, keeps only the ads whose app is not installed on the
 * device, clones the asset's view prefab, and hands the view and the remaining ads to a
 * caller-supplied factory. Each stage runs inside its own timing frame scope. The result is None
 * when the asset is missing or every ad's app is already installed, and in both cases no view is
 * cloned.
 */
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.FallbackAds.scriptable_objects;
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Platform;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using static com.beltelor.LORVARELLib.Utilities.UnityUtils;

namespace com.beltelor.ObroVia.FallbackAds.controllers {
  public static class FallbackAdsController {
    public static Option<Controller> loadAndCreate<Controller, AdsAsset, View>(
      ITiming timing,
      PathStr adsAssetPath,
      System.Fn<View, NonEmpty<ImmutableList<FallbackAd>>, Controller> create
    ) where AdsAsset : FallbackAdsAsset<View> where View : FallbackAdView {
      AdsAsset ads;
      using (timing.frameScope("load")) {
        ads = Resources.Load<AdsAsset>(adsAssetPath.unityPath);
        // A Unity object tests false when the load found nothing, so a missing asset gives None.
        if (!ads) return Option<Controller>.None;
      }
      
      IPlatformPackageManager packageManager;
      using (timing.frameScope("packageManager"))
        packageManager = PlatformPackageManager.packageManager;
      
      NonEmpty<ImmutableList<FallbackAd>> notInstalledGameAds;
      using (timing.frameScope("notInstalledGameAds")) {
        var notInstalledGameAdsOpt = 
          ads.ads.Where(ad => !packageManager.hasAppInstalled(ad.appIdentifier))
                 .ToImmutableList()
                 .toNonEmpty();
        // For example, three ads whose apps are all installed leave an empty list, so None is
        // returned before any view is cloned.
        if (notInstalledGameAdsOpt.isNone) return Option<Controller>.None;
        notInstalledGameAds = notInstalledGameAdsOpt.__unsafeGetValue;
      }
      
      View view;
      using (timing.frameScope("view"))
        view = ads.prefab.prefab.clone();
      
      Option<Controller> controller;
      using (timing.frameScope("create")) controller = create(view, notInstalledGameAds).some();

      return controller;
    }
  }
}
