/*
 * Builds analytics events about ad networks, plus a string form for rewarded-ad kinds. The init
 * event reports one network and a success flag to GA, Firebase, Flurry and Crunchy. The fetch
 * event goes only to Crunchy and names the network, ad type and fetch state. Each getter builds a
 * fresh value from the readonly fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_LORVARELAds_AdNetworkInit : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public readonly AdNetwork network;
    public readonly bool success;

    public AE_LORVARELAds_AdNetworkInit(AdNetwork network, bool success) {
      this.network = network;
      this.success = success;
    }

    public string eventName => "tlpads_ad_network_init";

    public GAEvent toGA() {
      var networkName = network.name() ;
      // The flag becomes the second GAEvent argument as the word success or error, and the network
      // name becomes the third.
      return new GAEvent(eventName, success ? "success" : "error", networkName);
    }
    
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
        FirebaseEvent.createEmptyParams()
          .addAnd("network", network.name().firebaseParam(FirebaseEvent.Trim.None))
          .addAnd("success", success.s().firebaseParam(FirebaseEvent.Trim.None));

    public IDictionary<string, string> flurryParams() =>
        FlurryEvent.createEmptyParams()
          .addAnd("network", network.name())
          .addAnd("success", success.s());

    /// <summary>
    /// Crunchy formats the network through AdNetwork_.str, while GA, Firebase and Flurry use
    /// name(), so the two strings can differ.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      "ad-network-init",
      ImmutableArray.Create(
        kv("network", network.s(AdNetwork_.str)),
        kv("success", success.s())
      )
    );
  }

  public class AE_LORVARELAds_AdFetch : ICrunchyEvent {
    public readonly AdNetwork network;
    public readonly AdType type;
    public readonly AdFetchReportState kind;

    public AE_LORVARELAds_AdFetch(AdNetwork network, AdType type, AdFetchReportState kind) {
      this.network = network;
      this.type = type;
      this.kind = kind;
    }

    public CrunchyData crunchy => new CrunchyData(
      "ad-fetch",
      ImmutableArray.Create(
        kv("network", network.s(AdNetwork_.str)),
        kv("ad-type", type.s(AdType_.str)),
        kv("kind", kind.s(AdFetchReportState_.str))
      )
    );
  }

  /// <summary>
  /// Maps each rewarded kind to a short hyphenated tag; for example, ButtonClicked gives btn-click.
  /// </summary>
  public static class AE_LORVARELAds_Rewarded_Kind_ {
    public static string asStr(this AE_LORVARELAds_Rewarded_Kind kind) {
      switch (kind) {
        case AE_LORVARELAds_Rewarded_Kind.ButtonRendered:
          return "btn-render";
        case AE_LORVARELAds_Rewarded_Kind.ButtonClicked:
          return "btn-click";
        case AE_LORVARELAds_Rewarded_Kind.FullView:
          return "full-view";
        case AE_LORVARELAds_Rewarded_Kind.PartialView:
          return "partial-view";
        default:
          // Any other value, such as an integer cast to the enum, throws instead of yielding a
          // tag.
          throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
      }
    }
  }
}
