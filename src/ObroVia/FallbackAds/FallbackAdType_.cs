/*
 * Gives each FallbackAdType a lowercase string form through a Str instance.
 */
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.ObroVia.FallbackAds {
  public static class FallbackAdType_ {
    public static readonly Str<FallbackAdType> str = new Str.LambdaStr<FallbackAdType>(t => {
      switch (t) {
        case FallbackAdType.Interstitial: return "interstitial";
        case FallbackAdType.Banner: return "banner";
        // Any other value, such as an integer cast to the enum, throws.
        default: throw new ArgumentOutOfRangeException(nameof(t), t, null);
      }
    });
  }
}
