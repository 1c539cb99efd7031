/*
 * Parses one cross-promotion grid button from a config object: names, description, icon and game
 * URLs, promo images, optional country and app whitelists, optional tracking URLs and an ad flag.
 * The only constructor is private, so the static parser is the only way to build one. The parser
 * reads every key inside Config.configParser.flatMapTry and resolves promo image URLs against the
 * base URL it is given.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Data
{
    public struct XPromoGridButtonSettings
    {
        public readonly Url iconUrl;
        public readonly Url gameUrl;
        public readonly string description;
        public readonly string name;
        public readonly string tagLine;
        public readonly string bundleIdentifier;
        public readonly ImmutableArray<PromoImageUrls> promoImageUrls;
        public readonly Option<ImmutableList<string>> countryWhitelist;
        public readonly Option<ImmutableList<string>> appWhitelist;
        public readonly Option<Url> trackingIconView;
        public readonly Option<Url> trackingIconClick;
        public readonly bool isAd;

        private XPromoGridButtonSettings(
            ImmutableArray<PromoImageUrls> promoImageUrls, Url iconUrl, string description, string name,
            string tagLine, string bundleIdentifier, Url gameUrl, Option<ImmutableList<string>> countryWhitelist,
            Option<ImmutableList<string>> appWhitelist, Option<Url> trackingIconView,
            Option<Url> trackingIconClick, bool isAd
        )
        {
            this.promoImageUrls = promoImageUrls;
            this.iconUrl = iconUrl;
            this.description = description;
            this.name = name;
            this.tagLine = tagLine;
            this.gameUrl = gameUrl;
            this.bundleIdentifier = bundleIdentifier;
            this.countryWhitelist = countryWhitelist;
            this.appWhitelist = appWhitelist;
            this.trackingIconView = trackingIconView;
            this.trackingIconClick = trackingIconClick;
            this.isAd = isAd;
        }

        public override string ToString() => $"{GetType().Name}[" +
                                             $"{nameof(iconUrl)}: {iconUrl}, " +
                                             $"{nameof(description)}: {description}, " +
                                             $"{nameof(name)}: {name}, " +
                                             $"{nameof(tagLine)}: {tagLine}, " +
                                             $"{nameof(gameUrl)}: {gameUrl}, " +
                                             $"{nameof(bundleIdentifier)}: {bundleIdentifier}, " +
                                             $"{nameof(promoImageUrls)}: {promoImageUrls.mkStringEnum(", ", "[", "]")}, " +
                                             $"{nameof(countryWhitelist)}: {countryWhitelist}, " +
                                             $"{nameof(trackingIconView)}: {trackingIconView}, " +
                                             $"{nameof(trackingIconClick)}: {trackingIconClick}, " +
                                             $"{nameof(isAd)}: {isAd}" +
                                             $"]";

        /// <summary>
        /// Built once when the type is initialised and reused by every parse call; each wraps an
        /// inner parser with Config.opt to give an Option result.
        /// </summary>
        static readonly Config.Parser<Option<Url>>           optionUrlParser = Config.opt(Config.urlParser);
        static readonly Config.Parser<Option<ImmutableList<string>>> optionImmutableListStringParser = Config.opt(Config.immutableListParser(Config.stringParser));

        public static Config.Parser<XPromoGridButtonSettings> parser(Url baseUrl) => Config.configParser.flatMapTry((path, config) =>
        {
            var name = config.getString("name");
            // The icon uses the URI-escaped URL parser, while "url" below uses plain
            // Config.urlParser, so the two keys are parsed differently.
            var iconUrl = config.get("icon", Config.uriEscapedUrlParser);
            var description = config.getString("description");
            var tagLine = config.getString("tag-line");
            // The bundle identifier is read from the "pkg" key.
            var bundleId = config.getString("pkg");
            var gameUrl = config.get("url", Config.urlParser);
            // Every entry of "promo-pics" is parsed by PromoImageUrls.parser with the same
            // baseUrl, so each image URL is combined with it. The result is kept as an
            // ImmutableArray in the order getList returns.
            var promoImagesUrls = config.getList("promo-pics", PromoImageUrls.parser(baseUrl)).ToImmutableArray();
            // Whitelists and tracking URLs use the cached optional parsers, so each comes back as
            // an Option rather than a required value.
            var countryWhitelist = config.get("country-whitelist", optionImmutableListStringParser);
            var appWhitelist = config.get("app-whitelist", optionImmutableListStringParser);
            var trackingIconView = config.get("tracking-url-icon-view", optionUrlParser);
            var trackingIconClick = config.get("tracking-url-icon-click", optionUrlParser);
            var isAd = config.getBool("is-ad");

            // Argument order differs from field order: promo images come first and the game URL
            // follows the bundle id, so keep this call and the constructor in step when adding
            // fields.
            return new XPromoGridButtonSettings(promoImagesUrls, iconUrl, description, name, tagLine, bundleId, gameUrl,
                countryWhitelist, appWhitelist, trackingIconView, trackingIconClick, isAd);
        });
    }
}
