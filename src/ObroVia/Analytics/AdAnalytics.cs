/*
 * Defines immutable ad analytics events that each hold constructor-supplied values and build
 * backend payloads from them on request. The try-show event turns one ad format, screen name and
 * optional fill result into Google Analytics, Firebase, Flurry and Crunchy forms. The
 * rewarded-button, interstitial and rewarded-view events build only Crunchy data. The fallback
 * interstitial builds Crunchy data and Firebase params.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;

namespace com.beltelor.ObroVia.Analytics
{
  public class AE_LORVARELAds_TryShowAd : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent, IEquatable<AE_LORVARELAds_TryShowAd> {
    /// <summary>
    /// Pairs the network that filled the request with the show outcome, where a None result means
    /// the show succeeded.
    /// </summary>
    public struct FilledWith {
      public readonly AdNetwork network;
      public readonly Option<AdShowFailure> result;

      public FilledWith(AdNetwork network, Option<AdShowFailure> result) {
        this.network = network;
        this.result = result;
      }

      public string resultStr => result.s(str);

      /// <summary>
      /// Maps None to "success" and each known failure to a fixed token, e.g. Some(FailCheck)
      /// becomes "failCheck"; any other AdShowFailure value throws ArgumentOutOfRangeException, so
      /// a new enum member needs a case here.
      /// </summary>
      public static readonly Str<Option<AdShowFailure>> str = new Str.LambdaStr<Option<AdShowFailure>>(v =>
        v.fold("success", err => {
          switch (err) {
            case AdShowFailure.FailCheck: return "failCheck";
            case AdShowFailure.FailException: return "failException";
            default: throw new ArgumentOutOfRangeException("err", err, null);
          }
        }));
    }

    public readonly AdFormat format;
    public readonly string analyticsScreenName;
    /// <summary>
    /// None means no network filled the request; toGA then reports "no-fill".
    /// </summary>
    public readonly Option<FilledWith> filledWith;

    /// <summary>
    /// Used as the Google Analytics event name in toGA.
    /// </summary>
    public string eventName => "tlpads_try_show_ad";

    public bool Equals(AE_LORVARELAds_TryShowAd other) {
      if (ReferenceEquals(other, null)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Value equality over all three fields; the optional fill is compared through Option's own
      // Equals.
      return format == other.format && string.Equals(analyticsScreenName, other.analyticsScreenName) && filledWith.Equals(other.filledWith);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, null)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Requires the exact same runtime type, so an instance of a subclass never equals an
      // instance of this class.
      if (!(obj.GetType() == GetType())) return false;
      return Equals((AE_LORVARELAds_TryShowAd) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Mixes the fields with the multiplier 397 inside unchecked so overflow wraps instead of
        // throwing; a null screen name adds 0, matching the null-tolerant string.Equals above.
        var hashCode = (int) format;
        hashCode = (hashCode * 397) ^ (analyticsScreenName != null ? analyticsScreenName.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ filledWith.GetHashCode();
        return hashCode;
      }
    }

    public static bool operator ==(AE_LORVARELAds_TryShowAd left, AE_LORVARELAds_TryShowAd right) {
      // Static object.Equals returns true for two nulls and false for one null before calling the
      // override, so the operators never throw on null.
      return Equals(left, right);
    }

    public static bool operator !=(AE_LORVARELAds_TryShowAd left, AE_LORVARELAds_TryShowAd right) {
      return !Equals(left, right);
    }

    public AE_LORVARELAds_TryShowAd(AdFormat format, string analyticsScreenName, Option<FilledWith> filledWith) {
      this.format = format;
      this.analyticsScreenName = analyticsScreenName;
      this.filledWith = filledWith;
    }

    /// <summary>
    /// The label is the format string and the value is "no-fill" or the network name and result
    /// joined by an underscore, e.g. a network's name followed by "_failCheck".
    /// </summary>
    public GAEvent toGA() {
      return new GAEvent(eventName, format.s(AdFormat_.str),
        filledWith.fold("no-fill", a => $"{AdNetwork_.name(a.network)}_{a.resultStr}")
      );
    }

    /// <summary>
    /// Unlike the Flurry and Crunchy payloads, the screen name is not sent; filled_with and
    /// ad_show_result both come from the same optional fill.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      return FirebaseEvent.createEmptyParams()
        .addAnd("format", format.s(AdFormat_.str).firebaseParam())
        .addOptAnd(
          "filled_with", filledWith.map(a => AdNetwork_.name(a.network).firebaseParam())
        )
        .addOptAnd(
          "ad_show_result", filledWith.map(a => a.resultStr.firebaseParam())
        );
    }

    public IDictionary<string, string> flurryParams() {
      return FlurryEvent.createEmptyParams()
        .addAnd("format", format.s(AdFormat_.str))
        .addAnd("screen", analyticsScreenName)
        .addOptAnd(
          "filled_with", filledWith.map(a => AdNetwork_.name(a.network))
        )
        .addOptAnd(
          "ad_show_result", filledWith.map(a => a.resultStr)
        );
    }

    /// <summary>
    /// The ad-network entry is always written, with CrunchyHelpers.networkOptStr rendering the
    /// optional network. The kind entry is tied to the Rewarded format and carries ButtonClicked.
    /// </summary>
    public CrunchyData crunchy =>
      new CrunchyData(
        format.s(AdFormat_.str),
        new Dictionary<string, string> {
          { "ad-network", filledWith.map(a => a.network).s(CrunchyHelpers.networkOptStr) },
          { "screen", analyticsScreenName }
        }
        .addOptAnd(
          "ad-show-event", filledWith.map(a => a.resultStr)
        )
        .addOptAnd(
          "kind", (format == AdFormat.Rewarded).opt(AE_LORVARELAds_Rewarded_Kind.ButtonClicked.asStr())
        )
      );
  }

  /// <summary>
  /// Records whether a rewarded ad was available when its button was drawn, reported under
  /// ad-network as "some" or "none" rather than a network name.
  /// </summary>
  public class AE_LORVARELAds_IncentivizedButtonRender : ICrunchyEvent {
    public readonly bool adAvailable;
    public readonly string screenName;

    public AE_LORVARELAds_IncentivizedButtonRender(bool adAvailable, string screenName) {
      this.adAvailable = adAvailable;
      this.screenName = screenName;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        AdFormat.Rewarded.s(AdFormat_.str),
        ImmutableArray.Create(
          F.kv("ad-network", adAvailable ? "some" : "none"),
          F.kv("kind", AE_LORVARELAds_Rewarded_Kind.ButtonRendered.asStr()),
          F.kv("screen", screenName)
        )
      );
  }

  /// <summary>
  /// Interstitial event that sends the network name, screen and the AdEvent as a string.
  /// </summary>
  public class AE_LORVARELAds_InterstitialDisplayed : ICrunchyEvent {
    public readonly AdNetwork network;
    public readonly string screenName;
    public readonly AdEvent evt;
    
    public AE_LORVARELAds_InterstitialDisplayed(
      AdNetwork network, string screenName, AdEvent evt
    ) {
      this.network = network;
      this.screenName = screenName;
      this.evt = evt;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        AdFormat.Interstitial.s(AdFormat_.str),
        ImmutableArray.Create(
          F.kv("ad-network", AdNetwork_.name(network)),
          F.kv("screen", screenName),
          F.kv("event", evt.asStr())
        )
      );
  }

  public class AE_LORVARELAds_IncentivizedView : ICrunchyEvent {
    public readonly AdNetwork network;
    /// <summary>
    /// Chooses between the FullView and PartialView kinds in the Crunchy payload.
    /// </summary>
    public readonly bool fullView;
    public readonly string screenName;
    
    public AE_LORVARELAds_IncentivizedView(
      AdNetwork network, bool fullView, string screenName
    ) {
      this.network = network;
      this.fullView = fullView;
      this.screenName = screenName;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        AdFormat.Rewarded.s(AdFormat_.str),
        ImmutableArray.Create(
          F.kv("ad-network", AdNetwork_.name(network)),
          F.kv("kind", (fullView ? AE_LORVARELAds_Rewarded_Kind.FullView : AE_LORVARELAds_Rewarded_Kind.PartialView).asStr()),
          F.kv("screen", screenName)
        )
      );
  }

  public class AE_LORVARELAds_FallbackInterstitial : ICrunchyEvent, IFirebaseEvent {
    /// <summary>
    /// Explicit byte values keep each kind's number fixed if members are reordered.
    /// </summary>
    public enum Kind : byte { Shown = 0, Clicked = 1 }

    public static class Kind_ {
      /// <summary>
      /// Maps each kind to a lowercase token and throws ArgumentOutOfRangeException for any other
      /// value.
      /// </summary>
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.Shown: return "shown";
          case Kind.Clicked: return "clicked";
          default: throw new ArgumentOutOfRangeException("k", k, null);
        }
      });
    }

    private readonly Kind kind;
    /// <summary>
    /// The same value is sent as "app-id" to Crunchy and as "bundle_identifier" to Firebase.
    /// </summary>
    private readonly string bundleIndentifier;

    public AE_LORVARELAds_FallbackInterstitial(Kind kind, string bundleIndentifier) {
      this.kind = kind;
      this.bundleIndentifier = bundleIndentifier;
    }

    public string eventName => "fallback_interstitial";

    public CrunchyData crunchy =>
      new CrunchyData(
        "fallback-interstitial",
        ImmutableArray.Create(
          F.kv("kind", kind.s(Kind_.str)),
          F.kv("app-id", bundleIndentifier)
        )
      );

    /// <summary>
    /// The bundle identifier uses Trim.KeepIntact, while kind goes through the default
    /// firebaseParam.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
        .addAnd("kind", kind.s(Kind_.str).firebaseParam())
        .addAnd("bundle_identifier", bundleIndentifier.firebaseParam(FirebaseEvent.Trim.KeepIntact));

  }
}
