/*
 * Names and serializes cached config files, using one singleton per cached type so every caller
 * uses the same file naming and reader/writer.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
  public class LORVARELConfigsWithURLAndCfgVerCacheOps : LORVARELCacheOpsBase<ConfigJsonWithURLAndCfgVer> {
    public static readonly LORVARELConfigsWithURLAndCfgVerCacheOps instance = new LORVARELConfigsWithURLAndCfgVerCacheOps();
    LORVARELConfigsWithURLAndCfgVerCacheOps() { }

    /// <summary>
    /// For cfgVer "3", sub version "a", product "game" and variant "free" this gives
    /// "3_a_game_free.json"; with no sub version and no variant it gives "3_game_.json".
    /// </summary>
    public string cacheFileNameFor(CfgVer cfgVer, Option<CfgSubVer> subVersion) {
      var gameVariantName = GeneratedBuildInfo.gameVariantName.getOrElse("");
      var subVer = subVersion.fold("", a => $"_{a.value}");
      return $"{cfgVer.value}{subVer}_{GeneratedBuildInfo.productShortName}_{gameVariantName}.json";
    }

    /// <summary>
    /// Delegates to the cached type's own reader/writer so the cache format always matches that
    /// type.
    /// </summary>
    public override ISerializedRW<ConfigJsonWithURLAndCfgVer> serializedRW =>
      ConfigJsonWithURLAndCfgVer.serializedRW;
  }

  public class LORVARELConfigsWithURLOps : LORVARELCacheOpsBase<ConfigJsonWithURL> {
    public static readonly LORVARELConfigsWithURLOps instance = new LORVARELConfigsWithURLOps();
    LORVARELConfigsWithURLOps() { }

    /// <summary>
    /// Puts the version last: name "x", version "2", product "game", variant "free" give
    /// "x_game_free_2.json".
    /// </summary>
    public string cacheFileNameFor(
      string name, CfgVer version
    ) {
      var gameVariantName = GeneratedBuildInfo.gameVariantName.getOrElse("");
      return $"{name}_{GeneratedBuildInfo.productShortName}_{gameVariantName}_{version.value}.json";
    }

    public override ISerializedRW<ConfigJsonWithURL> serializedRW =>
      ConfigJsonWithURL.serializedRW;
  }
}
