/*
 * Shared helpers for the fallback ad controllers: stepping through ads with an index persisted in
 * player preferences, releasing and swapping the displayed texture, and opening an ad's link with
 * a tracking query attached.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.ObroVia.FallbackAds.views;
using UnityEngine;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Data.typeclasses.Str;
using static com.beltelor.ObroVia.Analytics.GooglePlayTracking;
using Object = UnityEngine.Object;

namespace com.beltelor.ObroVia.FallbackAds.controllers {
  public static class Utils {
    public static Ref<int> createLastShownAdIndexPreference(string name) => 
      PrefVal.player.integer($"{name}|lastShownAdIdx", -1, true);

    public static FallbackAd nextAd(NonEmpty<System.Collections.Immutable.ImmutableList<FallbackAd>> ads, Ref<int> lastShownAdIdx) {
      // Wraps around, e.g. with 3 ads and a last index of 2, (2 + 1) % 3 = 0.
      lastShownAdIdx.value = (lastShownAdIdx.value + 1) % ads.a.Count;
      return ads.a[lastShownAdIdx.value];
    }

    public static void cleanupView(FallbackAdView view) {
      var image = view.image;
      // Unloads the previous texture before clearing the reference.
      if (image.texture) Resources.UnloadAsset(image.texture);
      image.texture = null;
    }

    public static void updateViewTexture(FallbackAdView view, Texture texture) {
      cleanupView(view);
      view.image.texture = texture;
    }

    public static void openUrl(FallbackAd ad, FallbackAdType type) {
      var queryString = queryStringPart(GeneratedBuildInfo.productShortName, "fallback_" + type.s(FallbackAdType_.str));
      // The tracking query is joined to the link with '&'.
      Application.OpenURL($"{ad.link.s()}&{queryString.s()}");
    }
  }
}
