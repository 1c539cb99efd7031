/*
 * Starts fetching several configs and, in a later stage, turns whatever has arrived into parsed
 * configs. startFetchConfigs starts one fetch per immediate game config, plus optional ObroVia and
 * cross-promo fetches, and pairs each with an optional filesystem cache blob.
 * waitForImmediateCfgEnumerator can then be run as a coroutine to give the immediate configs a
 * bounded time to finish. parseConfigs reads each result as it stands at that moment, preferring a
 * network payload, then the cached copy, then the caller's defaults, and writes every successfully
 * parsed payload back to its cache. The ObroVia and cross-promo configs become delayed-init
 * subsystems, and initLORVARELAds builds the ads subsystem on top of the ObroVia one.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Serialization;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.ObroVia.Init {
  public static class ObroViaLoader {
    private const string CONFIG_NAME_OBROVIA = "obrovia";
    private const string CONFIG_NAME_TLPXPROMO = "tlpxpromo";
    /// <summary>
    /// Passed to the fetchers as their timeout for each network fetch.
    /// </summary>
    public static readonly Duration DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING = Duration.fromSeconds(120);
    /// <summary>
    /// Public wait budgets for an immediate config, chosen by whether a cached copy exists; callers
    /// can return these from a ConfigFetchMaxTime delegate.
    /// </summary>
    public static readonly Duration DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED = Duration.fromSeconds(10);
    public static readonly Duration DEFAULT_WAIT_FOR_CONFIGS_CACHED = Duration.fromSeconds(3);

    /// <summary>
    /// Uses the 120 s default fetch timeout. This overload takes xpromoUrls before obroViaUrls and
    /// forwards them in the other overloads' order.
    /// </summary>
    public static StartFetchConfigsStageResult startFetchConfigs(
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
      Option<LORVARELConfigFetcherUrls> xpromoUrls, 
      Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      Option<LORVARELConfigFetcherUrls> obroViaUrls,
      LORVARELAnalytics analytics, ILog log
    ) => startFetchConfigs(
      DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING, deviceGeocoding, playerAge,
      immediateConfigsData, obroViaUrls, xpromoUrls,
      analytics, log
    );

    /// <summary>
    /// Supplies the persistent filesystem cache when one is available. It also supplies the real
    /// fetcher when Parts.obrovia_config is set, and the no-op fetcher otherwise.
    /// </summary>
    public static StartFetchConfigsStageResult startFetchConfigs(
      Duration waitForBackgroundFetchForCaching, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
      Option<LORVARELConfigFetcherUrls> obroViaUrls,
      Option<LORVARELConfigFetcherUrls> xpromoUrls,
      LORVARELAnalytics analytics, ILog log
    ) => startFetchConfigs(
      waitForBackgroundFetchForCaching, deviceGeocoding, playerAge,
      immediateConfigsData, obroViaUrls, xpromoUrls,
      analytics,
      FilesystemDataCache.persistent.strict.map(a => a.upcast<FilesystemDataCache, ICache<byte[]>>()),
      Parts.obrovia_config ? LORVARELConfigFetcher.instance : LORVARELConfigFetcherNoOp.instance,
      log
    );

    public static StartFetchConfigsStageResult startFetchConfigs(
      Duration waitForBackgroundFetchForCaching, Option<GeocodeResult> deviceGeocoding, Option<Age> playerAge,
      ImmediateConfigsData<ImmediateConfigData> immediateConfigsData,
      Option<LORVARELConfigFetcherUrls> obroViaUrls,
      Option<LORVARELConfigFetcherUrls> xpromoUrls,
      LORVARELAnalytics analytics, 
      Option<ICache<byte[]>> cacheOpt,
      ITLPConfigFetcher cfgFetcher,
      ILog log,
      ITimeContext __timeContext = null
    ) {
      // A null time context is replaced with the default one.
      var timeContext = __timeContext.orDefault();
      // For each immediate config this builds a cache blob named from the config name plus its
      // version and sub-version. fetchConfig invokes the fetch lambda at once, so all immediate
      // fetches are already running when this method returns.
      var immediateCfgsData = immediateConfigsData.map(cfg => new StartFetchConfigsImmediateConfig(
        cfg.name,
        cacheOpt.map(c => c.blobFor(
          $"{cfg.name}-{LORVARELConfigsWithURLAndCfgVerCacheOps.instance.cacheFileNameFor(cfg.cfgVer, cfg.cfgSubVer.some())}"
        )),
        fetchConfig(cfg.name, log, analytics, timeContext, () => {
          // The fetch is started before the debug line, so the log appears after the request has
          // begun.
          var fetch = cfgFetcher.fetch(
            cfg.cfgVer, deviceGeocoding, waitForBackgroundFetchForCaching, cfg.urls, playerAge, log
          );
          if (log.isDebug()) log.debug(
            $"Fetching {cfg.name} configs for {cfg.cfgVer}, {deviceGeocoding}, " +
            $"timeout={waitForBackgroundFetchForCaching} from {cfg.urls.asDebugString()}"
          );
          return fetch;
        })
      ));

      // The ObroVia config is fetched only when URLs are given. A missing URL becomes an
      // unfulfilled future below.
      var lorvarelCfgJsonF = obroViaUrls.map(urls => fetchConfig(
        CONFIG_NAME_OBROVIA, log, analytics, timeContext, () => cfgFetcher.fetchObroViaCfg(
          waitForBackgroundFetchForCaching, urls, deviceGeocoding, playerAge, log
        )
      ));

      // Built even when obroViaUrls is None, so a cached ObroVia config can still be used without
      // a network fetch.
      var lorvarelCfgCache = cacheOpt.map(c => c.blobFor(
        $"lorvarel-{LORVARELConfigsWithURLAndCfgVerCacheOps.instance.cacheFileNameFor(LORVARELConfig.cfgVer, LORVARELConfig.cfgSubVersion.some())}"
      ));

      // This fetch bypasses fetchConfig, so it produces no FetchStart/FetchFailed analytics and no
      // timing log. Each URL gets empty extra header lists, and the geocode argument is dropped
      // from the result.
      var xpromoCfgJsonF = xpromoUrls.map(urls => LORVARELConfigFetcher.fetchConfig(
        waitForBackgroundFetchForCaching,
        urls.urls, urls.checkServerHeaders,
        url => new ConfigFetcher.UrlWithContext(
          new Uri((string) url),
          ImmutableArray<Tpl<string, string>>.Empty, ImmutableArray<Tpl<string, string>>.Empty
        ),
        (cfg, fetchUrls, geocode) => new ConfigJsonWithURL(
          cfg, fetchUrls
        ), log
      ));

      // The cross-promo cache file name comes from its config name and TLPXPromoConfig.version.
      var xpromoCfgCache = cacheOpt.map(c => c.blobFor(
        LORVARELConfigsWithURLOps.instance.cacheFileNameFor(
          CONFIG_NAME_TLPXPROMO, TLPXPromoConfig.version
        )));

      // Missing URLs become unfulfilled futures. Their value stays None forever, so later stages
      // treat them as not loaded and fall back to cache.
      return new StartFetchConfigsStageResult(immediateCfgsData, lorvarelCfgCache, deviceGeocoding,
        lorvarelCfgJsonF.getOrElse(Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>.unfulfilled),
        xpromoCfgJsonF.getOrElse(Future.unfulfilled<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>>()),
        xpromoCfgCache
      );
    }

    /// <summary>
    /// Reports FetchStart, runs the supplied fetch and returns that same future. On completion it
    /// logs the time elapsed since the start; a failure also reports FetchFailed, while a success
    /// only logs.
    /// </summary>
    static Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> fetchConfig(
      string name, ILog log, LORVARELAnalytics analytics, ITimeContext timeContext, Fn<Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>>> fetch
    ) {
      var startTime = timeContext.passedSinceStartup;
      analytics.report(new AE_Loader_Config(AE_Loader_Config.Kind.FetchStart, name));
      var future = fetch();
      future.onComplete(e => {
        var time = timeContext.passedSinceStartup - startTime;
        e.voidFold(
          fail => {
            analytics.report(new AE_Loader_Config(AE_Loader_Config.Kind.FetchFailed, name));
            if (log.isInfo()) log.info($"Config {name} fetch failed in {time}: {fail}");
          },
          t => {
            if (log.isInfo()) log.info($"Config {name} fetch completed in {time}");
          }
        );
      });

      return future;
    }

    /// <summary>
    /// One immediate config in flight: its name, its optional cache blob and its running fetch
    /// future.
    /// </summary>
    public struct StartFetchConfigsImmediateConfig {
      public readonly string name;
      public readonly Option<ICachedBlob<byte[]>> cache;
      public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> future;

      public StartFetchConfigsImmediateConfig(
        string name, 
        Option<ICachedBlob<byte[]>> cache, 
        Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> future
      ) {
        this.name = name;
        this.cache = cache;
        this.future = future;
      }

      /// <summary>
      /// False when there is no cache blob at all, not only when the blob is empty.
      /// </summary>
      public bool cached => cache.exists(a => a.cached);
    }

    /// <summary>
    /// Everything startFetchConfigs started, handed on to the waiting and parsing stages.
    /// </summary>
    public struct StartFetchConfigsStageResult {
      /// <summary>
      /// Maps whether a config has a cached copy to how long it may be waited for.
      /// </summary>
      public delegate Duration ConfigFetchMaxTime(bool isCached);

      public readonly ImmediateConfigsData<StartFetchConfigsImmediateConfig> immediateCfgsData;
      public readonly Option<ICachedBlob<byte[]>> lorvarelCfgCache;
      public readonly Option<ICachedBlob<byte[]>> xpromoCfgCache;
      public readonly Option<GeocodeResult> deviceGeocoding;
      public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> obroViaConfigJsonF;
      public readonly Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>> xpromoConfigJsonF;

      public StartFetchConfigsStageResult(
        ImmediateConfigsData<StartFetchConfigsImmediateConfig> immediateCfgsData, Option<ICachedBlob<byte[]>> lorvarelCfgCache,
        Option<GeocodeResult> deviceGeocoding,
        Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> obroViaConfigJsonF,
        Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURL>> xpromoConfigJsonF,
        Option<ICachedBlob<byte[]>> xpromoCfgCache
      ) {
        this.immediateCfgsData = immediateCfgsData;
        this.lorvarelCfgCache = lorvarelCfgCache;
        this.deviceGeocoding = deviceGeocoding;
        this.obroViaConfigJsonF = obroViaConfigJsonF;
        this.xpromoConfigJsonF = xpromoConfigJsonF;
        this.xpromoCfgCache = xpromoCfgCache;
      }

      /// <summary>
      /// Polls every 0.2 s of real time until every immediate future has a value or the largest
      /// per-config budget has passed. Elapsed time is measured from startRealtime, not from this
      /// call. Example: one cached config (3 s) and one uncached (10 s) give maxTime 10 s, so the
      /// loop ends when both are done or when more than 10 s has passed since startRealtime.
      /// </summary>
      public IEnumerator waitForImmediateCfgEnumerator(
        Duration startRealtime, ConfigFetchMaxTime configFetchMaxTime, ILog log, ITimeContext timeContext = null
      ) {
        Duration cfgWaitTime(StartFetchConfigsImmediateConfig cfg) => configFetchMaxTime(cfg.cached);
        timeContext = timeContext.orDefault();

        if (Parts.obrovia_config) {
          // Check for unresolved configs.
          var self = this;
          // Copies the struct into a local, because lambdas inside a struct cannot capture this.
          bool requiredConfigNotLoaded() => self.immediateCfgsData.Any(b => b.future.value.isNone);

          var maxTime = immediateCfgsData.map(cfgWaitTime).max(Duration.comparable);
          // With no immediate configs there is nothing to wait for or report.
          if (maxTime.isNone) yield break;

          // One wait object is reused for every step of the loop.
          var timeStep = new WaitForSecondsRealtimeReusable(0.2f);
          for (; requiredConfigNotLoaded() && (timeContext.passedSinceStartup - startRealtime) <= maxTime.get;) {
            yield return timeStep;
          }

          // Log the state of every config.
          foreach (var cfg in immediateCfgsData) reportConfigState(cfg.name, cfg.future, log);
        }
        yield break;
      }

      /// <summary>
      /// Does not wait: it reads each future's value at call time, so fetches that are still
      /// running count as absent. The immediate configs are parsed right away, while the two
      /// subsystem configs are parsed only when their subsystems initialize.
      /// </summary>
      public IParseConfigsStageResult<GameCommonCfg, GameCfg> parseConfigs<GameCommonCfg, GameCfg>(
        Config.Parser<GameCommonCfg> gameCommonCfgParser, GameCommonCfg defaultGameCommonCfg, 
        Config.Parser<GameCfg> gameCfgParser, GameCfg defaultGameCfg,
        string selfBundleIdentifier,
        LORVARELAnalytics analytics,
        ILog log, FallbackAdsCfg fallbackAdsCfg, 
        ITiming timing = null
      ) {
        // Without a timing object, a no-op one is used; the result is then tied to the log's DEBUG
        // level.
        timing = timing ?? TimingNoOp.instance;
        timing = timing.ifLogLevel(Log.Level.DEBUG, log);
        var self = this;
        // Strips the error side, leaving a future of the bare payload as initSubsystem expects.
        var lorvarelCfgJsonF = self.obroViaConfigJsonF.dropError();
        // The parser ignores its input and builds LORVARELConfig from the parsed JSON plus device
        // geocoding, fallback ads config and timing. The constructor runs inside flatMapTry.
        var lorvarelSubsystem = initSubsystem(
          CONFIG_NAME_OBROVIA,
          lorvarelCfgJsonF,
          lorvarelCfgCache,
          LORVARELConfigsWithURLAndCfgVerCacheOps.instance,
          a => a.configJson,
          _ => Config.configParser.flatMapTry((path, cfg) => new LORVARELConfig(cfg, self.deviceGeocoding, fallbackAdsCfg, timing)),
          analytics, timing, log);
        var lorvarelXPromoCfgJsonF = self.xpromoConfigJsonF.dropError();
        var lorvarelXPromoSubsystem = initSubsystem(
          CONFIG_NAME_TLPXPROMO,
          lorvarelXPromoCfgJsonF,
          xpromoCfgCache,
          LORVARELConfigsWithURLOps.instance,
          a => a,
          cfgSrc => {
            var storageUrl = new Url(new Uri(cfgSrc.url.url, ".").AbsoluteUri);
            return TLPXPromoConfig.parser(storageUrl, selfBundleIdentifier.some());
          },
          analytics, timing, log
        );

        // Each entry is (name, source plus payload, cache blob). The network result is used only
        // if it succeeded, and the cache is read otherwise. With Parts.obrovia_config off, the
        // source is always None, so every immediate config falls to its default.
        var cfgSrcs = immediateCfgsData.map(cfg => F.t(
          cfg.name,
          Parts.obrovia_config
            ? getOrTryRecoverFromCache(cfg.future.value, cfg.cache, log, LORVARELConfigsWithURLAndCfgVerCacheOps.instance)
            : Option<Tpl<Source, ConfigJsonWithURLAndCfgVer>>.None,
          cfg.cache
        ));
        // A failed parse, or a missing source, yields the caller's default tagged Source.Defaults,
        // and the analytics event records where each value came from. fold's first argument is the
        // default, which is returned without any analytics report.
        var initedImmediateCfgsData = new ImmediateConfigs<GameCommonCfg, GameCfg>(
          cfgSrcs.gameCommon.fold(defaultGameCommonCfg, data => analyticsReportInit(
            analytics, data._1,
            parseOrDefaults(data._2, data._3, gameCommonCfgParser, defaultGameCommonCfg, log, timing)
          )),
          cfgSrcs.game.fold(defaultGameCfg, data => analyticsReportInit(
            analytics, data._1,
            parseOrDefaults(data._2, data._3, gameCfgParser, defaultGameCfg, log, timing)
          ))
        );
        
        // IP geocoding comes from the game-common config's payload if it has one, otherwise from
        // the game config's payload.
        return new ParseConfigsStageResult<GameCommonCfg, GameCfg>(
          lorvarelSubsystem,
          initedImmediateCfgsData,
          self.deviceGeocoding,
          cfgSrcs.gameCommon.flatMap(data => {
            var sourceConfigJsonOpt = data._2;
            return sourceConfigJsonOpt.flatMap(t => t._2.ipGeocoding);
          }) || cfgSrcs.game.flatMap(data => {
            var sourceConfigJsonOpt = data._2;
            return sourceConfigJsonOpt.flatMap(t => t._2.ipGeocoding);
          }),
          lorvarelXPromoSubsystem
        );
      }

      /// <summary>
      /// The first delegate picks the input: the network value if the future has already completed,
      /// else the cached payload. The cache is read when that delegate runs, even if the network
      /// value wins. The second delegate parses, caches on success and reports analytics. firstTry
      /// is shared by all init attempts, so later retries, such as the console's "try init", report
      /// nothing.
      /// </summary>
      static IDelayedInitSubsystem<Ret> initSubsystem<In, Ret>(
        string configName,
        Future<In> future,
        Option<ICachedBlob<byte[]>> cacheOpt, LORVARELCacheOpsBase<In> cacheOps,
        Fn<In, ConfigJsonWithURL> extract, Fn<In, Config.Parser<Ret>> parser,
        LORVARELAnalytics analytics,
        ITiming timing, ILog log
      ) {
        var firstTry = true;
        return DelayedInitSubsystem.a(
          () => readCacheInit(future, cacheOpt.flatMap(blob => cacheOps.read(blob, log))),
          inT => {
            timing.openScope(configName);
            var t = parseAndCacheConfig(inT._2, extract, parser(inT._2), cacheOpt, cacheOps, log, timing);
            if (firstTry) {
              analytics.report(new AE_Loader_Config(
                t.isSome ? analyticsKind(inT._1) : AE_Loader_Config.Kind.InitFail, configName
              ));
              firstTry = false;
            }
            // Forces a full garbage collection after every parse attempt, whether it succeeded or
            // not.
            GC.Collect();
            timing.closeScope();
            return t;
          }, configName, log, analytics
        );
      }

      /// <summary>
      /// The network result takes precedence; the cached payload is used only when the future has
      /// no value yet.
      /// </summary>
      static Option<Tpl<Source, A>> readCacheInit<A>(Future<A> netFtr, Option<A> cacheOpt) =>
        netFtr.value.map(cfg => F.t(Source.Net, cfg))
        || cacheOpt.map(cfg => F.t(Source.Cache, cfg));

      /// <summary>
      /// Reports the init event for the value's source and returns the value without its source
      /// tag.
      /// </summary>
      static A analyticsReportInit<A>(LORVARELAnalytics analytics, string name, Tpl<Source, A> t) {
        var source = t._1;
        analytics.report(new AE_Loader_Config(analyticsKind(source), name));
        return t._2;
      }

      /// <summary>
      /// Keeps the source of a successful parse, so a config recovered from cache is still reported
      /// as Cache and is stored back to the blob. With no source, or a failed parse, it yields
      /// (Defaults, defaultValue).
      /// </summary>
      static Tpl<Source, A> parseOrDefaults<A>(
        Option<Tpl<Source, ConfigJsonWithURLAndCfgVer>> cfgSrcOpt, 
        Option<ICachedBlob<byte[]>> cacheOpt,
        Config.Parser<A> parser,
        A defaultValue, ILog log, ITiming timing
      ) =>
        cfgSrcOpt
          .flatMap(cfgSrcT => parseAndCacheConfig(cfgSrcT._2, a => a.configJson, parser, cacheOpt, LORVARELConfigsWithURLAndCfgVerCacheOps.instance, log, timing)
            .map(cfg => F.t(cfgSrcT._1, cfg))).getOrElse(() => F.t(Source.Defaults, defaultValue));

      /// <summary>
      /// Three states are logged: not loaded (future still pending), error with its failure, or
      /// loaded.
      /// </summary>
      static void reportConfigState(
        string name, Future<Either<LORVARELConfigFetcher.Failure, ConfigJsonWithURLAndCfgVer>> configF, ILog log
      ) {
        if (log.isInfo()) {
          var state = configF.value.fold(
            "not loaded",
            e => e.fold(err => $"error: {err}", _ => "loaded")
          );
          log.info($"Config {name}: {state}");
        }
      }
    }

    public interface IParseConfigsStageResult<GameCommonCfg, GameCfg> {
      IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem { get; }
      IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem { get; }
      ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs { get; }
      Option<GeocodeResult> deviceGeocoding { get; }
      Option<GeocodeResult> ipGeocoding { get; }
      /// <summary>
      /// Builds the ads subsystem, which takes its input from lorvarelCfgSubsystem.
      /// </summary>
      IDelayedInitSubsystem<LORVARELAds> initLORVARELAds(
        ObroVia obrovia, ITiming timing, Option<LORVARELAds> editorLORVARELAds,
        AdTargetingData targetingData, ILog log, LORVARELAnalytics analytics, Fn<bool> somethingEverPurchased
      );
    }

    /// <summary>
    /// Holds the parsed stage results and exposes both config subsystems in the debug console.
    /// </summary>
    class ParseConfigsStageResult<GameCommonCfg, GameCfg> : IParseConfigsStageResult<GameCommonCfg, GameCfg> {
      public IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem { get; }
      public IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem { get; }
      public ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs { get; }
      public Option<GeocodeResult> deviceGeocoding { get; }
      public Option<GeocodeResult> ipGeocoding { get; }

      public ParseConfigsStageResult(
        IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem, 
        ImmediateConfigs<GameCommonCfg, GameCfg> immediateConfigs,
        Option<GeocodeResult> deviceGeocoding, Option<GeocodeResult> ipGeocoding,
        IDelayedInitSubsystem<TLPXPromoConfig> lorvarelXPromoCfgSubsystem
      ) {
        this.lorvarelCfgSubsystem = lorvarelCfgSubsystem;
        this.immediateConfigs = immediateConfigs;
        this.deviceGeocoding = deviceGeocoding;
        this.ipGeocoding = ipGeocoding;
        this.lorvarelXPromoCfgSubsystem = lorvarelXPromoCfgSubsystem;

        // Each constructed instance adds its own handlers, so registrations repeat for every
        // instance.
        registerSubsystemToDConsole("lorvarelCfgSubsystem", lorvarelCfgSubsystem);
        registerSubsystemToDConsole("lorvarelXPromoCfgSubsystem", lorvarelXPromoCfgSubsystem);
      }

      /// <summary>
      /// Registers on every console show. The "current" entry reads the subsystem's future when
      /// invoked, so it shows the live state.
      /// </summary>
      void registerSubsystemToDConsole<A>(string name, IDelayedInitSubsystem<A> subsystem) =>
        DConsole.instance.onShow += dc => {
          var r = dc.registrarFor(name);
          r.register("current", () => subsystem.future.value);
          r.register("try init", subsystem.tryInit);
        };

      public IDelayedInitSubsystem<LORVARELAds> initLORVARELAds(
        ObroVia obrovia, ITiming timing, Option<LORVARELAds> editorLORVARELAds, 
        AdTargetingData targetingData, ILog log, LORVARELAnalytics analytics,
        Fn<bool> somethingEverPurchased
      ) {
        // The input is the ObroVia config obtained through lorvarelCfgSubsystem.tryInit. It is
        // used only when nothing was ever purchased and Parts.obrovia_ads is set. Example:
        // somethingPurchased = true gives false.opt(...) = None, so no ads are initialized, and
        // tryInit is never called.
        var lorvarelSubsystem = DelayedInitSubsystem.a(
          () => {
            var somethingPurchased = somethingEverPurchased();
            if (log.isDebug()) log.debug(
              "LORVARELAds subsystem source filter: " + 
              $"{nameof(somethingPurchased)}: {somethingPurchased}, " +
              $"{nameof(Parts.obrovia_ads)}: {Parts.obrovia_ads}"
            );
            return (!somethingPurchased && Parts.obrovia_ads)
              .opt(() => lorvarelCfgSubsystem.tryInit()).flatten();
          },
          (LORVARELConfig cfg) => {
            // Collects garbage after each ads init attempt.
            var r = LORVARELAdsInitializer.initialize(cfg, obrovia.analytics, timing, log, targetingData, editorLORVARELAds);
            GC.Collect();
            return r;
          },
          "tlpads", log, analytics
        );
        registerSubsystemToDConsole("lorvarelAdsSubsystem", lorvarelSubsystem);
        return lorvarelSubsystem;
      }
    }

    // Parses the config and validates that it is valid.
    static Option<A> parseConfig<Src, A>(Src cfgSrc, Fn<Src, ConfigJsonWithURL> extract, Config.Parser<A> parser, ILog log, ITiming timing) {
      // The creator returns either an error or the parsed value. An error is logged with the URL's
      // tags and extras, with the URL itself and the error's extras added.
      var cfg = extract(cfgSrc);
      var created = LORVARELConfigCreator.apply(cfg, parser, timing);
      // leftValue is an Option, so this body runs once on failure and not at all on success.
      foreach (var error in created.leftValue) log.error(new LogEntry(
        $"Error while parsing config: {error.message}", tags: cfg.url.tags, extras: cfg.url.extras
          .Add(F.t("url", cfg.url.url.ToString())).AddRange(error.extras)
      ));
      var result = created.rightValue;
      // Runs once on success: verbose logging prints the whole value, while debug only notes the
      // read.
      foreach (var t in result) {
        if (log.isVerbose()) log.verbose($"Config {typeof(A)} from {cfgSrc} read: {t}");
        else if (log.isDebug()) log.debug($"Config {typeof(A)} from {cfgSrc} read");
      }
      return result;
    }

    /// <summary>
    /// Stores the payload only after it parsed, so a payload that fails to parse never replaces the
    /// cached copy. Each step runs in its own timing scope.
    /// </summary>
    static Option<A> parseAndCacheConfig<Src, A>(
      Src cfgSrc, Fn<Src, ConfigJsonWithURL> extract, Config.Parser<A> parser, Option<ICachedBlob<byte[]>> cacheBlobOpt,
      LORVARELCacheOpsBase<Src> ops,
      ILog log, ITiming timing
    ) {
      timing.openScope("parse cfg");
      var configOpt = parseConfig(cfgSrc, extract, parser, log, timing);
      timing.closeScope();

      timing.openScope("cache cfg");
      if (configOpt.isSome) {
        foreach (var blob in cacheBlobOpt) ops.store(blob, cfgSrc, log);
      }
      else if (log.isDebug()) log.debug($"Not caching to {cacheBlobOpt}, because config couldn't be parsed.");
      timing.closeScope();
      return configOpt;
    }

    /// <summary>
    /// Any value outside the three enum members goes to F.matchErr.
    /// </summary>
    static AE_Loader_Config.Kind analyticsKind(Source s) {
      switch (s) {
        case Source.Net: return AE_Loader_Config.Kind.InitFromNet;
        case Source.Cache: return AE_Loader_Config.Kind.InitFromCache;
        case Source.Defaults: return AE_Loader_Config.Kind.InitFromDefaults;
        default: return F.matchErr<AE_Loader_Config.Kind>(nameof(Source), s.ToString());
      }
    }

    /// <summary>
    /// Uses the network value only if the future completed with Right. Otherwise, whether the fetch
    /// failed or has not finished, it reads the cache blob. It returns None when neither is
    /// available.
    /// </summary>
    static Option<Tpl<Source, A>> getOrTryRecoverFromCache<A>(
      Option<Either<LORVARELConfigFetcher.Failure, A>> configOpt,
      Option<ICachedBlob<byte[]>> cachedBlobOpt,
      ILog log,
      LORVARELCacheOpsBase<A> lorvarelCache
    ) {
      foreach (var s in configOpt.flatMap(a => a.rightValue))
        return F.some(F.t(Source.Net, s));
      
      var loaded = cachedBlobOpt.flatMap(blob => lorvarelCache.read(blob, log));
      return loaded.map(s => F.t(Source.Cache, s));
    }

    /// <summary>
    /// Where a config value came from, used to pick the analytics init kind.
    /// </summary>
    enum Source : byte {
      Net, Cache, Defaults
    }
  }
}
