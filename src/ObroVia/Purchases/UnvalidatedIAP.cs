/*
 * Pairs an IAP with a path string; withPrefix returns a copy with text prepended.
 */
namespace com.beltelor.ObroVia.Purchases {
  public struct UnvalidatedIAP {
    public readonly string path;
    public readonly IAP iap;

    public UnvalidatedIAP(string path, IAP iap) {
      this.path = path;
      this.iap = iap;
    }

    /// <summary>
    /// Adds the prefix with no separator, so "shop/" and "gems" give "shop/gems".
    /// </summary>
    public UnvalidatedIAP withPrefix(string prefix) =>
      new UnvalidatedIAP(prefix + path, iap);
  }
}
