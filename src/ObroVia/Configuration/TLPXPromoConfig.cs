/*
 * Parses the cross-promotion config, a list of app buttons plus a shared base URL, and leaves out
 * the running app's own entry. The stateful form pairs each button with a per-player "is new" flag
 * kept in player prefs and an installed flag.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
  public struct TLPXPromoSharedConfig {
    public readonly Url baseUrl;

    public TLPXPromoSharedConfig(Url baseUrl) {
      this.baseUrl = baseUrl;
    }
  }

  public struct TLPXPromoConfig {
    public readonly ImmutableArray<XPromoGridButtonSettings> apps;
    public readonly TLPXPromoSharedConfig shared;

    public TLPXPromoConfig(ImmutableArray<XPromoGridButtonSettings> apps, TLPXPromoSharedConfig shared) {
      this.apps = apps;
      this.shared = shared;
    }

    /// <summary>
    /// The config version as a constant and as a CfgVer, for code that needs either form.
    /// </summary>
    public const string VERSION = "2";
    public static readonly CfgVer version = new CfgVer(VERSION);

    /// <summary>
    /// Reads the "apps" list with each entry parsed against baseUrl; when selfBundleIdentifier has
    /// a value, buttons with that bundle id are removed, and when it is empty every app is kept.
    /// </summary>
    public static Config.Parser<TLPXPromoConfig> parser(
      Url baseUrl, Option<string> selfBundleIdentifier
    ) =>
      Config.configParser
        .flatMapTry((path, cfg) => {
          IEnumerable<XPromoGridButtonSettings> apps = cfg.getList("apps", XPromoGridButtonSettings.parser(baseUrl));
          foreach (var self in selfBundleIdentifier) {
            apps = apps.Where(__ => __.bundleIdentifier != self);
          }
          var sharedCfg = new TLPXPromoSharedConfig(baseUrl);
          return new TLPXPromoConfig(apps.ToImmutableArray(), sharedCfg);
        });
  }

  public class TLPXPromoStatefulConfig {
    public readonly ImmutableArray<XPromoGridButtonStatefulSettings> apps;
    public readonly TLPXPromoSharedConfig shared;

    public TLPXPromoStatefulConfig(ImmutableArray<XPromoGridButtonStatefulSettings> apps, TLPXPromoSharedConfig shared) {
      this.apps = apps;
      this.shared = shared;
    }
  }

  public struct XPromoGridButtonStatefulSettings {
    public readonly XPromoGridButtonSettings gridButtonSettings;
    public readonly IRxRef<bool> isNew;
    public readonly bool isInstalled;

    public XPromoGridButtonStatefulSettings(
      XPromoGridButtonSettings gridButtonSettings,
      bool isFirstLoad,
      bool isInstalled
    ) {
      this.gridButtonSettings = gridButtonSettings;
      this.isInstalled = isInstalled;
      // Keyed by bundle id plus "XPromoButton", so each app keeps its own flag; the default is
      // !isFirstLoad, false on a first load and true otherwise.
      this.isNew = PrefVal.player.boolean($"{gridButtonSettings.bundleIdentifier}XPromoButton", !isFirstLoad, true);
    }
  }
}
