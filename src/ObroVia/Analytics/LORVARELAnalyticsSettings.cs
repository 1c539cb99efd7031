/*
 * Single shared holder of persisted analytics settings: the GA event-name whitelist, stored as a
 * string set in player preferences.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsSettings {
    public static readonly LORVARELAnalyticsSettings instance = new LORVARELAnalyticsSettings();

    public readonly PrefVal<ImmutableHashSet<string>> gaWhitelist = init("GA");
    
    /// <summary>
    /// Private constructor, so instance is the only object.
    /// </summary>
    LORVARELAnalyticsSettings() {}

    static PrefVal<ImmutableHashSet<string>> init(string name) {
      // Cleanup previous versions.
      UnityEngine.PlayerPrefs.DeleteKey($"LORVARELAnalyticsSettings_{name}_whitelist");
      UnityEngine.PlayerPrefs.DeleteKey($"LORVARELAnalyticsSettings_{name}_whitelist_v2");
      // The older keys are deleted on every start, so only this key is kept.
      return PrefVal.player.hashSet($"LORVARELAnalyticsSettings_{name}_whitelist_v3", SerializedRW.str);
    }
  }
}
