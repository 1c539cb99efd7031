/*
 * Holds data for configs that load right away. One struct carries a config's name, its fetcher
 * URLs and its version pair. A generic container keeps two optional values, one for the shared
 * config and one for the game config. It can be mapped and enumerated over whichever values are
 * present. A third class keeps the two loaded configs together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Init {
  public struct ImmediateConfigData {
    public readonly string name;
    public readonly Configuration.LORVARELConfigFetcherUrls urls;
    public readonly Configuration.CfgVer cfgVer;
    public readonly Configuration.CfgSubVer cfgSubVer;

    public ImmediateConfigData(string name, Configuration.LORVARELConfigFetcherUrls urls, Configuration.CfgVer cfgVer, Configuration.CfgSubVer cfgSubVer) {
      this.name = name;
      this.urls = urls;
      this.cfgVer = cfgVer;
      this.cfgSubVer = cfgSubVer;
    }
  }

  public class ImmediateConfigsData<A> : IEnumerable<A> {
    public readonly Option<A> gameCommon, game;

    public ImmediateConfigsData(Option<A> gameCommon, Option<A> game) {
      this.gameCommon = gameCommon;
      this.game = game;
    }

    /// <summary>
    /// The mapper runs only on values that are present, and an absent value stays absent.
    /// </summary>
    public ImmediateConfigsData<B> map<B>(Fn<A, B> mapper) =>
      new ImmediateConfigsData<B>(gameCommon.map(mapper), game.map(mapper));

    /// <summary>
    /// Yields zero, one or two items, with gameCommon before game; a None is skipped, not yielded.
    /// </summary>
    public IEnumerator<A> GetEnumerator() {
      foreach (var maybeGameCommon in gameCommon) yield return maybeGameCommon;
      foreach (var maybeGame in game) yield return maybeGame;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>
  /// Container for some useful and required configs needed for most games to run.
  /// </summary>
  public class ImmediateConfigs<GameCommonCfg, GameCfg> {
    public readonly GameCommonCfg gameCommon;
    public readonly GameCfg game;

    public ImmediateConfigs(GameCommonCfg gameCommon, GameCfg game) {
      this.gameCommon = gameCommon;
      this.game = game;
    }
  }
}
