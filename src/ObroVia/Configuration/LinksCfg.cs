/*
 * Reads six link strings from a config section once, at construction. It keeps the section for
 * further lookups, either required through get or optional through the indexer.
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
    public class LinksCfg {
        private readonly IConfig links;

        public readonly string googlePlus;
        public readonly string twitter;
        public readonly string facebook;
        public readonly string moreGames;
        public readonly string rate;
        public readonly string web;

        public string get(string key) {
            return links.getString(key);
        }

        /// <summary>
        /// Returns an Option instead of a plain string, for keys that may be absent.
        /// </summary>
        public Option<string> this[string key] => links.optString(key);

        public LinksCfg(IConfig links) {
            // Must be assigned before the get calls below, because they read it.
            this.links = links;

            googlePlus = get("g+");
            twitter = get("twitter");
            facebook = get("facebook");
            moreGames = get("more-games");
            rate = get("rate");
            web = get("web");
        }

        public override string ToString() {
            return $"Links({links})";
        }
    }
}
