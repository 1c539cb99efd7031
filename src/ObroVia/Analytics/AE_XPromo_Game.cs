/*
 * Records a cross-promotion action on one game, identified by its package name, as an xpromo-game
 * event with kind and game query parameters.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_XPromo_Game : ICrunchyEvent, IAnalyticsEvent {
    public readonly Kind kind;
    public readonly string gamePackageName;

    public AE_XPromo_Game(Kind kind, string gamePackageName) {
      this.kind = kind;
      this.gamePackageName = gamePackageName;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        type: "xpromo-game",
        queryParams: ImmutableArray.Create(
          F.kv("kind", kind.s(Kind_.str)),
          F.kv("game", gamePackageName)
        )
      );

    public enum Kind : byte { Opened, ClickedInstall, ClickedOpenGame };

    public static class Kind_ {
      /// <summary>
      /// Button clicks are sent under shortened names, so ClickedInstall becomes "InstallBtn".
      /// Values with no case reach F.matchErr.
      /// </summary>
      public static readonly Str<Kind> str = Str.a<Kind>(k => {
        switch (k) {
          case Kind.Opened: return "Opened";
          case Kind.ClickedInstall: return "InstallBtn";
          case Kind.ClickedOpenGame: return "OpenBtn";
        }
        return F.matchErr<string>("Kind", k.ToString());
      });
    }
  }
}
