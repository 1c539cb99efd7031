/*
 * Defines in-app billing events: a failed SKU query, a purchase that may carry an error, and a
 * subscription that goes only to Crunchy. Each sink gets a differently shaped payload from the
 * same readonly fields. GA gets trimmed strings, Firebase gets typed params, Flurry gets plain
 * strings and Crunchy gets a short key list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Functional.F;
using static com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics.FirebaseEvent;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_TLPIAB_QuerySKUsError : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public readonly string errorMessage;
    public string eventName => "tlpiab_query_skus_error";

    public AE_TLPIAB_QuerySKUsError(string errorMessage) {
      this.errorMessage = errorMessage;
    }

    /// <summary>
    /// The message passes through trimTo(500) for GA and through Trim.Length for Firebase. Flurry
    /// receives it unchanged, and the Crunchy event carries no message at all.
    /// </summary>
    public GAEvent toGA() => new GAEvent(
      eventName, null, errorMessage.trimTo(500) 
    );

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams().addAnd("error_msg", param(errorMessage, FirebaseEvent.Trim.Length));
    
    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("error_msg", errorMessage);

    public CrunchyData crunchy => new CrunchyData("tlpiab-query-skus-error", CrunchyData.emptyParams);
  }

  public class AE_TLPIAB_Purchase : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    /// <summary>
    /// Holds the error number and message of a failed purchase; an empty Option in error stands for
    /// success.
    /// </summary>
    public struct Error {
      public readonly int errorNo;
      public readonly string errorMsg;

      public Error(int errorNo, string errorMsg) {
        this.errorNo = errorNo;
        this.errorMsg = errorMsg;
      }
    }
    public readonly string sku;
    public readonly Option<Error> error;

    public AE_TLPIAB_Purchase(string sku, Option<Error> error) {
      this.sku = sku;
      this.error = error;
    }

    public string eventName => "tlpiab_purchase";

    /// <summary>
    /// Without an error, GA gets the word success and the SKU. With one, it gets the word error and
    /// the error message, and the SKU is dropped. Both strings pass through trimTo(500).
    /// </summary>
    public GAEvent toGA() =>
      new GAEvent(
        eventName, error.fold("success", _ => "error"),
        error.fold(() => sku.trimTo(500), error => error.errorMsg.trimTo(500))
      );
    
    /// <summary>
    /// Firebase gets the SKU untrimmed. On failure it also gets errorNo, widened to long to fit the
    /// OneOf, and the message under Trim.Length. On success, error.map yields None for both
    /// optional keys.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
        .addAnd("sku", param(sku, FirebaseEvent.Trim.None))
        .addOptAnd("errorNo", error.map(err => param((long) err.errorNo)))
        .addOptAnd("error", error.map(err => param(err.errorMsg, FirebaseEvent.Trim.Length)));

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams().addAnd("sku", sku)
        .addOptAnd("errorNo", error.map(a => a.errorNo.ToString()))
        .addOptAnd("error", error.map(a => a.errorMsg));

    /// <summary>
    /// Crunchy gets the SKU and the error number as query params through the dictionary
    /// constructor, but never the message.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      "tlpiab-purchase",
      new Dictionary<string, string> {{"sku", sku}}
        .addOptAnd("errorNo", error.map(a => a.errorNo.ToString()))
    );
  }

  public class AE_TLPIAB_Subscription : ICrunchyEvent {
    public readonly string sku;

    public AE_TLPIAB_Subscription(string sku) {
      this.sku = sku;
    }

    public CrunchyData crunchy =>
      new CrunchyData("tlpiab-subscription", ImmutableArray.Create(kv("sku", sku.s())));
  }
}
