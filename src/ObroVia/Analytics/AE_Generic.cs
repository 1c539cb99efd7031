/*
 * Defines a generic analytics event that carries only a Kind, sent as the single kind query
 * parameter of a generic-event payload. Kind_.str turns each Kind into the text used both in that
 * payload and in ToString, so the two always agree.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_Generic : ICrunchyEvent, IAnalyticsEvent {
    public readonly Kind kind;

    public AE_Generic(Kind kind) => this.kind = kind;

    /// <summary>
    /// The kind text is the only parameter, so these events differ only by which Kind they carry.
    /// </summary>
    public CrunchyData crunchy =>
      new CrunchyData(
        "generic-event",
        ImmutableArray.Create(F.kv("kind", kind.s(Kind_.str)))
      );

    public override string ToString() => $"AE_Generic({kind.s(Kind_.str)})";

    /// <summary>
    /// Stored as a byte. A new member also needs a case in Kind_.str, or it reaches F.matchErr.
    /// </summary>
    public enum Kind : byte {
      ConsentPresented,
      ConsentPassed, 
      AgeGatePassed,
      SubscriptionOpenedWhenUnauthorized,
      SubscriptionOpenedWhenAuthorized,
      SubscriptionOpenedWhenSubscribed,
      SubscriptionAuthorizeClicked,
      SubscriptionAuthorized,
      SubscriptionFreeTrialClicked,
      GeocodingForXPromoWasRequiredButIsNotAvailable
    }

    public static class Kind_ {
      /// <summary>
      /// Each case spells the member name in lower case with hyphens between words.
      /// </summary>
      public static readonly Str<Kind> str = Str.a<Kind>(k => {
        switch (k) {
          case Kind.ConsentPresented: return "consent-presented";
          case Kind.ConsentPassed: return "consent-passed";
          case Kind.AgeGatePassed: return "age-gate-passed";
          case Kind.SubscriptionOpenedWhenUnauthorized: 
            return "subscription-opened-when-unauthorized";
          case Kind.SubscriptionOpenedWhenAuthorized: 
            return "subscription-opened-when-authorized";
          case Kind.SubscriptionOpenedWhenSubscribed: 
            return "subscription-opened-when-subscribed";
          case Kind.SubscriptionAuthorizeClicked:
            return "subscription-authorize-clicked";
          case Kind.SubscriptionAuthorized:
            return "subscription-authorized";
          case Kind.SubscriptionFreeTrialClicked:
            return "subscription-free-trial-clicked";
          case Kind.GeocodingForXPromoWasRequiredButIsNotAvailable:
            return "geocoding-for-x-promo-was-required-but-is-not-available";
        }
        return F.matchErr<string>("Kind", k.ToString());
      });
    }
  }
}
