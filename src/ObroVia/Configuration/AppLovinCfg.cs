/*
 * Holds the SDK key for this ad network; with no ToString override, printing it shows only the
 * struct's type name.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct AppLovinCfg {
    public readonly string sdkKey;

    public AppLovinCfg(string sdkKey) {
      this.sdkKey = sdkKey;
    }
  }
}
