/*
 * Wraps a parsed referrer as a referrer analytics event whose payload is a dictionary. The raw
 * referrer and whether this is the first report are always present. Each document and campaign
 * field is added through addOptAnd under its own hyphenated key.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_Referrer : ICrunchyEvent, IAnalyticsEvent {
    public readonly GAReferrer referrer;
    public readonly bool firstReport;

    public AE_Referrer(GAReferrer referrer, bool firstReport) {
      this.referrer = referrer;
      this.firstReport = firstReport;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        type: "referrer",
        dict: new Dictionary<string, string> {
          { "raw", referrer.raw },
          { "first-report", firstReport.s() }
        }.addOptAnd("document-ref", referrer.documentReferrer)
        .addOptAnd("campaign-name", referrer.campaignName)
        .addOptAnd("campaign-source", referrer.campaignSource)
        .addOptAnd("campaign-medium", referrer.campaignMedium)
        .addOptAnd("campaign-keyword", referrer.campaignKeyword)
        .addOptAnd("campaign-content", referrer.campaignContent)
        .addOptAnd("campaign-id", referrer.campaignId)
      );
  }
}
