using JetBrains.Annotations;
using static com.beltelor.LORVARELLib.Logger.Reporting.SentryAPI;

namespace com.beltelor.ObroVia.Vendor {
  /// <summary>
  /// Carries the Sentry DSN; ToString prints it in full.
  /// </summary>
  [UsedImplicitly]
  public class SentryBakedData {
    public readonly DSN dsn;

    public SentryBakedData(DSN dsn) {
      this.dsn = dsn;
    }

    public override string ToString() => $"{nameof(SentryBakedData)}[{nameof(dsn)}: {dsn}]";
  }
}
