/*
 * Reads the ObroVia config in two ways. The analytics whitelist, sub-version check, forced
 * networks, each ad type's waterfall and the offerwall list are parsed once in the constructor.
 * Each ad network's own settings are exposed as properties that re-read and rebuild their config
 * object on every access. Tiered networks read up to eight numbered sub-configs. The enabled
 * checks answer from the already parsed waterfalls and offerwall list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.ObroVia.Configuration {
  // The "obrovia" config: analytics, the ads and each ad network's keys. The JSON is described in the README.
  public class LORVARELConfig {
    /// <summary>
    /// cfgSubVersion is compared with the config's "sub-version" below.
    /// </summary>
    public static readonly CfgVer cfgVer = new CfgVer("44");
    public static readonly CfgSubVer cfgSubVersion = new CfgSubVer(1);

    readonly IConfig config;

    public readonly Option<GeocodeResult> deviceGeocoding;
    public readonly AnalyticsEventWhitelist analyticsEventWhitelist;
    public readonly bool clientAndConfigSubversionsMatch;
    public readonly ForceInitAdNetworks forceInitAdNetworks;
    public readonly InterstitialsCfg interstitials;
    public readonly BannerCfg banners;
    public readonly RewardedCfg rewarded;
    public readonly OfferwallsCfg offerwalls;
    public readonly LinksCfg links;

    public LORVARELConfig(IConfig config, Option<GeocodeResult> deviceGeocoding, FallbackAdsCfg fallbackAdsCfg, ITiming timing) {
      this.config = config;
      this.deviceGeocoding = deviceGeocoding;
      // Only the "ga" list is read, and turning it into a set collapses duplicate event names.
      analyticsEventWhitelist = new AnalyticsEventWhitelist(
        config.getSubConfig("analytics-event-whitelist").get("ga", Config.immutableListParser(Config.stringParser)).ToImmutableHashSet()
      );
      // True only when "sub-version" is present and equals cfgSubVersion, 1. A missing key or a
      // value of 2 gives false.
      clientAndConfigSubversionsMatch = config.optGet("sub-version", Config.intParser).exists(v => v == cfgSubVersion.value);
      // Duplicate network names in the list collapse in the HashSet.
      forceInitAdNetworks = new ForceInitAdNetworks(
        new HashSet<AdNetwork>(config.get("force-init-ad-networks", Config.immutableListParser(AdNetwork_.cfgParser)))
      );
      var i = config.getSubConfig("interstitials");
      // The fallback-interstitial function is passed along here, not called.
      interstitials = new InterstitialsCfg(
        i.getInt("refresh-period"), i.getInt("first-interstitial-delay"), i.getInt("cooldown-between-interstitials"),
        waterfall(i), fallbackAdsCfg.retrieveFallbackInterstitial
      );
      var b = config.getSubConfig("banners");
      // The comparison is exact and case-sensitive, so only "top" gives Top. "Top", "bottom" or
      // any other value gives Bottom.
      banners = new BannerCfg(
        b.getString("type") == "top" ? BannerCfg.Type.Top : BannerCfg.Type.Bottom, waterfall(b), fallbackAdsCfg.retrieveFallbackBanner
      );
      // Rewarded ads carry only a waterfall: no timings and no fallback.
      rewarded = new RewardedCfg(waterfall(config.getSubConfig("rewarded")));
      // Offerwalls take a plain list of entries rather than a waterfall.
      offerwalls = new OfferwallsCfg(config.get("offerwalls", Config.immutableListParser(OfferwallsCfg.OfferwallEntry.parser)));
      links = new LinksCfg(config.getSubConfig("links"));
    }

    /// <summary>
    /// Every ad type's waterfall is read from its "waterfall" key. Networks whose names the parser
    /// does not know are skipped rather than failing the parse.
    /// </summary>
    static AdWaterfallConfig waterfall(IConfig cfg) => cfg.get("waterfall", AdWaterfallConfig.ignoreUnknownNetworksParser);

    // A network serves an ad type when the type's waterfall has it.
    public Option<BannerCfg.Type> adNetBannerType(AdNetwork network) =>
      banners.waterfallConfig.networkEnabled(network).opt(banners.type);
    public bool adNetInterstitialsEnabled(AdNetwork network) => interstitials.waterfallConfig.networkEnabled(network);
    public bool adNetIncentivizedEnabled(AdNetwork network) => rewarded.waterfallConfig.networkEnabled(network);
    /// <summary>
    /// Offerwalls are enabled by appearing as an entry type in the list, unlike the other ad types,
    /// which are enabled through their waterfalls.
    /// </summary>
    public bool adNetOfferwallEnabled(AdNetwork network) => offerwalls.entries.Any(e => e.type == network);

    // Each network's keys are read when its adapter asks for them.
    A sub<A>(string key, Fn<IConfig, A> parse) => parse(config.getSubConfig(key));
    /// <summary>
    /// The enum name is matched ignoring case, so "bottom" matches BOTTOM. Enum.Parse throws on a
    /// name that matches no member.
    /// </summary>
    static E enumValue<E>(IConfig c, string key) where E : struct => (E) Enum.Parse(typeof(E), c.getString(key), true);
    static Size size(IConfig c, string key) => c.getSize(key);
    /// <summary>
    /// A config without "offerwall-more-expensive-than-banner" gets false.
    /// </summary>
    static OfferwallMoreExpensiveThanBanner moreExpensive(IConfig c) =>
      c.optGet("offerwall-more-expensive-than-banner", OfferwallMoreExpensiveThanBanner.parser)
        .getOrElse(new OfferwallMoreExpensiveThanBanner(false));

    /// <summary>
    /// Each access parses the sub-config again, so a caller that reads one repeatedly can keep the
    /// result.
    /// </summary>
    public AdmobCfg admob => sub("admob", c => new AdmobCfg(
      c.getString("interstitial-id"), c.getString("banner-id"), c.getString("rewarded-id"), c.optGet("child-directed", Config.boolParser)
    ));
    public AdColonyCfg adColony => sub("adcolony", c => new AdColonyCfg(
      c.getString("app-id"), c.getString("interstitial-zone-id"), c.getString("rewarded-zone-id")
    ));
    public AdBuddizCfg adBuddiz => sub("adbuddiz", c => new AdBuddizCfg(c.getString("publisher-key")));
    public AppLovinCfg appLovin => sub("applovin", c => new AppLovinCfg(c.getString("sdk-key")));
    public ChartboostCfg chartboost => sub("chartboost", c => new ChartboostCfg(
      c.getString("app-id"), c.getString("app-signature"), moreExpensive(c)
    ));
    public UnityAdsCfg unityAds => sub("unityads", c => new UnityAdsCfg(
      c.getString("game-id"), c.getString("zone-id"), c.getString("inc-zone-id"), c.getString("inc-reward-key")
    ));
    public SupersonicCfg supersonic => sub("supersonic", c => new SupersonicCfg(
      c.getString("app-key"), c.getString("incentivized-name"), c.getString("video-name")
    ));
    public KidozCfg kidoz => sub("kidoz", c => new KidozCfg(
      c.getString("publisher-id"), c.getString("security-token"),
      new KidozCfg.SdkButton(enumValue<KidozSDK.Kidoz.PANEL_TYPE>(c, "panel-type"), enumValue<KidozSDK.Kidoz.HANDLE_POSITION>(c, "handle-position")),
      moreExpensive(c)
    ));
    /// <summary>
    /// "keywords" is optional, and the skip mode is parsed from its string.
    /// </summary>
    public InneractiveCfg inneractive => sub("inneractive", c => new InneractiveCfg(
      c.getString("banner-app-id"), c.getString("interstitial-app-id"), c.getInt("banner-refresh-interval"),
      c.optString("keywords"), c.getBool("is-portrait"), InneractiveInterstitialSkip.parse(c.getString("skip-mode")),
      c.getBool("preload-banner")
    ));
    /// <summary>
    /// The three placement ids are parsed as longs and the account id as a string.
    /// </summary>
    public InMobiCfg inMobi => sub("inmobi", c => new InMobiCfg(
      c.getString("account-id"), c.get("banner-placement-id", Config.longParser), c.get("interstitial-placement-id", Config.longParser),
      c.get("rewarded-placement-id", Config.longParser), c.getInt("banner-refresh-interval"),
      size(c, "top-banner-size"), size(c, "bottom-banner-size"), c.getBool("preload-banner")
    ));
    public MobFoxCfg mobFox => sub("mobfox", c => new MobFoxCfg(c.getString("property-id"), size(c, "banner-size"), c.getBool("preload-banner")));
    public RevMobCfg revmob => sub("revmob", c => new RevMobCfg(
      c.getString("app-id"), c.getString("banner-placement-id"), c.getString("interstitial-placement-id"),
      c.getString("rewarded-placement-id"), c.getFloat("banner-width-percentage"), c.getFloat("banner-height-percentage")
    ));
    public AppNextCfg appNext => sub("appnext", c => new AppNextCfg(
      c.getString("banner-id"), c.getString("interstitial-id"), c.getString("incentivized-id")
    ));
    public YouAPPiCfg youappi => sub("youappi", c => new YouAPPiCfg(c.getString("app-token")));
    public MobvistaCfg mobvista => sub("mobvista", c => new MobvistaCfg(
      c.getString("app-id"), c.getString("api-key"), c.getString("interstitial-id"), c.getString("interstitial-video-id"),
      c.getString("rewarded-id")
    ));
    public InLocoMediaCfg inLocoMedia => sub("inlocomedia", c => new InLocoMediaCfg(
      c.getString("app-id"), c.getString("app-secret"), c.getBool("preload-banner")
    ));
    public MoPubCfg moPub => sub("mopub", c => new MoPubCfg(
      c.getString("banner-ad-id"), c.getString("tablet-banner-ad-id"), c.getString("interstitial-ad-id"),
      c.getString("tablet-interstitial-ad-id"), c.getString("rewarded-ad-id"), c.getString("tablet-rewarded-ad-id"),
      c.getBool("preload-banners")
    ));
    public AmazonCfg amazon => sub("amazon", c => new AmazonCfg(
      c.getString("app-key"), c.get("banner-size", AmazonAdSize_.parser), c.getBool("preload-banners")
    ));
    /// <summary>
    /// "video-ad-space-id" is what SmaatoVideoAdNet passes to its Java video object, and the reload
    /// frequency is cast to uint.
    /// </summary>
    public SmaatoCfg smaato => sub("smaato", c => new SmaatoCfg(
      c.getInt("publisher-id"), c.getInt("banner-ad-space-id"), c.getInt("interstitial-ad-space-id"),
      c.optString("banner-keyword-list"), c.optString("banner-search-query"), c.getBool("banner-enable-coppa"),
      (uint) c.getInt("banner-reload-frequency"), c.getBool("location-update"), c.getInt("video-ad-space-id"),
      c.getBool("preload-banner")
    ));

    // Up to eight accounts of one network, "<key>1" to "<key>8"; a tier that the config leaves out is the default value.
    TieredAdNet<A> tiers<A>(string key, Fn<IConfig, A> parse) {
      // The config parser reads "<key><n>" as a sub-config and parses it. A missing key yields
      // default(A). For example, if only "loopme1" and "loopme3" exist, tiers 1 and 3 are parsed
      // and the other six are the default.
      A tier(int n) => config.optGet($"{key}{n}", Config.configParser).fold(default(A), parse);
      return TieredAdNet.a(tier(1), tier(2), tier(3), tier(4), tier(5), tier(6), tier(7), tier(8));
    }

    /// <summary>
    /// Each "banners" entry becomes an (id, size) pair, and the size name is matched against the
    /// enum ignoring case.
    /// </summary>
    public TieredAdNet<SuperAwesomeCfg> superAwesomes => tiers("superawesome", c => new SuperAwesomeCfg(
      new SuperAwesomeCfg.AdId(c.getInt("interstitial-id")), new SuperAwesomeCfg.AdId(c.getInt("rewarded-id")),
      new SuperAwesomeCfg.AdId(c.getInt("interstitial-video-id")),
      c.get("banners", Config.immutableListParser(Config.configParser)).Select(bc => F.t(
        new SuperAwesomeCfg.AdId(bc.getInt("id")), enumValue<SuperAwesomeCfg.BannerSize>(bc, "size")
      )).ToImmutableArray(),
      c.getBool("is-parental-gate-enabled")
    ));
    public TieredAdNet<LoopMeCfg> loopmes => tiers("loopme", c => new LoopMeCfg(
      c.getString("banner-app-key"), c.getString("interstitial-app-key"), c.getString("rewarded-app-key")
    ));
    public TieredAdNet<AerservCfg> aerservs => tiers("aerserv", c => new AerservCfg(
      c.getString("banner-placement-id"), c.getString("interstitial-placement-id"), c.getString("rewarded-placement-id"),
      c.getBool("preload-banners")
    ));

    /// <summary>
    /// Printing shows the whole underlying config.
    /// </summary>
    public override string ToString() => $"{nameof(LORVARELConfig)}({config})";
  }
}
