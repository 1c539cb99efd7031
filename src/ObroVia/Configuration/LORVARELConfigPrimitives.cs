/*
 * Reads a width/height pair stored under a key of a config as a Size, e.g. sub-config "banner"
 * with w 320 and h 50 gives Size(320, 50).
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.ObroVia.Configuration {
  public static class LORVARELConfigExts {
    static Size asSize(this IConfig cfg) =>
      new Size(cfg.getInt("w"), cfg.getInt("h"));
    public static Size getSize(this IConfig cfg, string key) =>
      cfg.getSubConfig(key).asSize();
  }
}
