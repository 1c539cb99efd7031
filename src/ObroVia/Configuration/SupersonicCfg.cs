/*
 * Immutable Supersonic settings: an app key plus names for the incentivized and video placements.
 * Its ToString writes the type and field names as literals instead of nameof, so renaming a field
 * will not update the text.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct SupersonicCfg {
    public readonly string appKey;
    public readonly string incentivizedName;
    public readonly string videoName;

    public SupersonicCfg(string appKey, string incentivizedName, string videoName) {
      this.appKey = appKey;
      this.incentivizedName = incentivizedName;
      this.videoName = videoName;
    }

    public override string ToString() {
      return $"SupersonicCfg[appKey: {appKey}, incentivizedName: {incentivizedName}, videoName: {videoName}]";
    }
  }
}
