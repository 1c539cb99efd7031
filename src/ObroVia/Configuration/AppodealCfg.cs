/*
 * Holds the app key for this ad network as an immutable value, printable for logs.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct AppodealCfg {
    public readonly string appKey;

    public AppodealCfg(string appKey) {
      this.appKey = appKey;
    }

    public override string
      ToString() => $"{nameof(AppodealCfg)}[{nameof(appKey)}: {appKey}]";
  }
}
