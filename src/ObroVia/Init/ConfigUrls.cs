/*
 * Groups the config fetcher URL sets for three config sources, plus one optional cross-promotion
 * set. The two-argument constructor gives the same set to all three sources. A static array holds
 * three production config URLs.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.Init {
  public struct ConfigUrls {
    public readonly LORVARELConfigFetcherUrls gameCommon, game, obroVia;
    public readonly Option<LORVARELConfigFetcherUrls> xpromo;

    /// <summary>
    /// The index runs from 0 to 2, so idx+1 numbers the three hosts 1, 2 and 3.
    /// </summary>
    public static readonly ImmutableArray<Url> PRODUCTION_URLS = F.iArrayFill(3, idx =>
      new Url($"https://{idx+1}.config.configs-host.example/configs-v2/configs.json")
    );

    public ConfigUrls(LORVARELConfigFetcherUrls gameCommon, LORVARELConfigFetcherUrls game, LORVARELConfigFetcherUrls obroVia, Option<LORVARELConfigFetcherUrls> xpromo) {
      this.gameCommon = gameCommon;
      this.game = game;
      this.obroVia = obroVia;
      this.xpromo = xpromo;
    }

    public ConfigUrls(LORVARELConfigFetcherUrls all, Option<LORVARELConfigFetcherUrls> xpromo) :
      this(all, all, all, xpromo) {}
  }
}
