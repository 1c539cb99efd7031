/*
 * Records that the cross-promotion listing was opened, naming the screen it was opened from and
 * whether the opening was Normal or Link, as an xpromo-listing event.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_XPromo_ListingOpened : ICrunchyEvent, IAnalyticsEvent {
    public readonly string openedFromScreenName;
    public readonly Kind kind;

    public AE_XPromo_ListingOpened(string openedFromScreenName, Kind kind) {
      this.openedFromScreenName = openedFromScreenName;
      this.kind = kind;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        type: "xpromo-listing",
        queryParams: ImmutableArray.Create(
          F.kv("from", openedFromScreenName),
          F.kv("kind", kind.s(Kind_.str))
        )
      );

    public enum Kind : byte { Normal, Link };

    public static class Kind_ {
      /// <summary>
      /// The sent text is the member name written out as a literal, so it stays the same if a
      /// member is renamed.
      /// </summary>
      public static readonly Str<Kind> str = Str.a<Kind>(k => {
        switch (k) {
          case Kind.Normal: return "Normal";
          case Kind.Link: return "Link";
        }
        return F.matchErr<string>("Kind", k.ToString());
      });
    }
  }
}
