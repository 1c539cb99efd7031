/*
 * Two ApplyError implementations: one wraps a failed key lookup in a config, the other wraps JSON
 * that could not be parsed. Both expose a message and key/value extras for reporting.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.Configuration {
    public sealed class ConfigReadingError : ApplyError {
        public readonly IConfig config;
        public readonly ConfigLookupError error;

        /// <summary>
        /// The message is only the name of the lookup error's kind. The details travel in extras.
        /// </summary>
        public string message => error.kind.ToString();
        public ImmutableArray<Tpl<string, string>> extras => error.extras;

        public ConfigReadingError(IConfig config, ConfigLookupError error) {
            this.config = config;
            this.error = error;
        }

        public override string ToString() =>
            $"{nameof(ConfigReadingError)}" +
            $"[{nameof(error)}: {error}," +
            $"{nameof(config)}: {config}]";
    }

    public sealed class ConfigParsingError : ApplyError {
        public readonly Config.ParsingError error;

        public ConfigParsingError(Config.ParsingError error) {
            this.error = error;
        }

        public override string ToString() => $"{nameof(ConfigParsingError)}({error})";
        public string message => "Can't parse config";
        /// <summary>
        /// The unparsed JSON is attached under the key json so the failing input can be inspected.
        /// </summary>
        public ImmutableArray<Tpl<string, string>> extras => ImmutableArray.Create(F.t("json", error.jsonString));
    }
}
