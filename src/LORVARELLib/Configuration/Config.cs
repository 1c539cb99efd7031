/*
 * Reads typed values out of a JSON config. parseJson turns text into an IConfig over its top-level
 * object. eitherGet walks a dotted key through nested objects, tracking the ConfigPath, and hands
 * the node it reaches (null when missing) to a Parser. Parsers are functions from path and node to
 * either an error or a value. They are built from small ones and combined with map, flatMap and
 * and. The throwing helpers in IConfigExts turn a Left into a ConfigLookupException, while optGet
 * turns it into None.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Text;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.beltelor.LORVARELLib.Configuration {
  // Where in the config a value was looked up.
  public struct ConfigPath {
    public static readonly ConfigPath root = new ConfigPath("");

    public readonly string path;

    public ConfigPath(string path) { this.path = path; }

    /// <summary>
    /// root / "ads" gives "ads", then / "banner" gives "ads.banner"; the empty root path adds no
    /// leading dot.
    /// </summary>
    public static ConfigPath operator /(ConfigPath p, string key) =>
      new ConfigPath(string.IsNullOrEmpty(p.path) ? key : $"{p.path}.{key}");

    /// <summary>
    /// For example, "items" indexed 2 becomes "items[2]", used for list elements.
    /// </summary>
    public ConfigPath indexed(int idx) => new ConfigPath($"{path}[{idx}]");

    public override string ToString() => string.IsNullOrEmpty(path) ? "<root>" : path;
  }

  public struct ConfigLookupError {
    public enum Kind : byte { WRONG_TYPE, KEY_NOT_FOUND, EXCEPTION }

    public readonly Kind kind;
    public readonly ConfigPath path;
    public readonly string message;
    public readonly Option<Exception> exception;

    public ConfigLookupError(Kind kind, ConfigPath path, string message, Option<Exception> exception = default) {
      this.kind = kind;
      this.path = path;
      this.message = message;
      this.exception = exception;
    }

    /// <summary>
    /// The message is the exception's type name followed by its message.
    /// </summary>
    public static ConfigLookupError fromException(ConfigPath path, Exception e) =>
      new ConfigLookupError(Kind.EXCEPTION, path, $"{e.GetType().Name}: {e.Message}", e.some());

    /// <summary>
    /// Always path and message, plus the exception text when there is one.
    /// </summary>
    public ImmutableArray<Tpl<string, string>> extras =>
      ImmutableArray.Create(F.t("path", path.ToString()), F.t("message", message))
        .AddRange(exception.map(e => F.t("exception", e.ToString())));

    /// <summary>
    /// Merges these extras with the caller's and takes the backtrace from the exception, if any.
    /// </summary>
    public LogEntry toLogEntry(string message, params Tpl<string, string>[] extras) => new LogEntry(
      $"{message}: {this}", extras: this.extras.AddRange(extras), backtrace: exception.flatMap(Backtrace.fromException)
    );

    public override string ToString() => $"{nameof(ConfigLookupError)}({kind} at '{path}': {message})";
  }

  // Thrown by the IConfig members that don't return an Either.
  public class ConfigLookupException : Exception {
    public readonly ConfigLookupError error;
    /// <summary>
    /// The lookup's exception, if any, becomes the inner exception.
    /// </summary>
    public ConfigLookupException(ConfigLookupError error) : base(error.ToString(), error.exception.getOrNull()) {
      this.error = error;
    }
  }

  // A JSON object of the config, looked up by keys. A key may be a dotted path ("ads.banner.size").
  public interface IConfig {
    Either<ConfigLookupError, A> eitherAs<A>(Config.Parser<A> parser);
    Either<ConfigLookupError, A> eitherGet<A>(string key, Config.Parser<A> parser);
  }

  public static partial class Config {
    // Reads a value of type A from a JSON node of the config; the node is null when the key is missing.
    public delegate Either<ConfigLookupError, A> Parser<A>(ConfigPath path, JToken node);

    public struct ParsingError {
      public readonly string jsonString;
      public ParsingError(string jsonString) { this.jsonString = jsonString; }
      public override string ToString() => $"{nameof(ParsingError)}({jsonString})";
    }

    // The JSON must be an object.
    public static Either<ParsingError, IConfig> parseJson(string json) {
      try {
        // DateParseHandling.None keeps date-like strings as strings, so stringParser still accepts
        // them.
        using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }) {
          var token = JToken.ReadFrom(reader);
          // A top-level array or plain value is a ParsingError, and so is anything left after the
          // object ends.
          return token is JObject obj && !reader.Read()
            ? new Either<ParsingError, IConfig>(new JsonConfig(obj, ConfigPath.root))
            : new Either<ParsingError, IConfig>(new ParsingError(json));
        }
      }
      catch (Exception) { return new Either<ParsingError, IConfig>(new ParsingError(json)); }
    }

    /// <summary>
    /// The sub-config keeps the current path as its scope, so errors from its own lookups show the
    /// full dotted path.
    /// </summary>
    public static readonly Parser<IConfig> configParser = (path, node) =>
      node is JObject obj ? ok<IConfig>(new JsonConfig(obj, path)) : notFoundOrWrongType<IConfig>(path, node, "an object");

    public static readonly Parser<string> stringParser =
      valueParser("a string", node => node.Type == JTokenType.String ? ((string) node).some() : Option<string>.None);

    /// <summary>
    /// JSON integers are held as long; a value outside int range, like 3000000000, is WRONG_TYPE
    /// rather than wrapping, and a float such as 1.5 is rejected too.
    /// </summary>
    public static readonly Parser<int> intParser = valueParser("an int", node =>
      node is JValue v && v.Value is long l && l >= int.MinValue && l <= int.MaxValue ? ((int) l).some() : Option<int>.None
    );

    public static readonly Parser<long> longParser =
      valueParser("a long", node => node is JValue v && v.Value is long l ? l.some() : Option<long>.None);

    /// <summary>
    /// Integers are accepted as well: 3 reads as 3f.
    /// </summary>
    public static readonly Parser<float> floatParser = valueParser("a float", node =>
      node.Type == JTokenType.Float || node.Type == JTokenType.Integer ? ((float) node).some() : Option<float>.None
    );

    public static readonly Parser<bool> boolParser =
      valueParser("a bool", node => node.Type == JTokenType.Boolean ? ((bool) node).some() : Option<bool>.None);

    public static readonly Parser<Url> urlParser = stringParser.map(s => new Url(s));

    // Characters that can't stand in a URL (spaces, non-ASCII...) are %-escaped.
    public static readonly Parser<Url> uriEscapedUrlParser = stringParser.map(s => new Url(escapeUri(s)));

    // A missing key or a JSON null is None.
    public static Parser<Option<A>> opt<A>(Parser<A> parser) => (path, node) =>
      node == null || node.Type == JTokenType.Null
        ? ok(Option<A>.None)
        : parser(path, node).fold(err<Option<A>>, a => ok(a.some()));

    /// <summary>
    /// The first failing element stops parsing, with an error at its indexed path such as
    /// "items[2]"; an empty array yields an empty list.
    /// </summary>
    public static Parser<ImmutableList<A>> immutableListParser<A>(Parser<A> parser) => (path, node) => {
      var arr = node as JArray;
      if (arr == null) return notFoundOrWrongType<ImmutableList<A>>(path, node, "a list");
      var builder = ImmutableList.CreateBuilder<A>();
      for (var idx = 0; idx < arr.Count; idx++) {
        var parsed = parser(path.indexed(idx), arr[idx]);
        if (parsed.isLeft) return err<ImmutableList<A>>(parsed.leftOrThrow);
        builder.Add(parsed.rightValue.get);
      }
      return ok(builder.ToImmutable());
    };

    // Reads the value under the key of a config object.
    public static Parser<A> configPathedParser<A>(string key, Parser<A> parser) => (path, node) =>
      configParser(path, node).fold(err<A>, cfg => cfg.eitherGet(key, parser));

    /// <summary>
    /// ok and err wrap a value or an error in the Either that all parsers return.
    /// </summary>
    internal static Either<ConfigLookupError, A> ok<A>(A a) => new Either<ConfigLookupError, A>(a);
    internal static Either<ConfigLookupError, A> err<A>(ConfigLookupError e) => new Either<ConfigLookupError, A>(e);

    /// <summary>
    /// A null node means the key was absent (KEY_NOT_FOUND); any other node is WRONG_TYPE, and the
    /// message quotes it in compact JSON.
    /// </summary>
    internal static Either<ConfigLookupError, A> notFoundOrWrongType<A>(ConfigPath path, JToken node, string expected) =>
      err<A>(node == null
        ? new ConfigLookupError(ConfigLookupError.Kind.KEY_NOT_FOUND, path, $"expected {expected}, but the key is missing")
        : new ConfigLookupError(
          ConfigLookupError.Kind.WRONG_TYPE, path, $"expected {expected}, got {node.Type} {node.ToString(Formatting.None)}"
        )
      );

    /// <summary>
    /// Missing nodes never reach read; a read returning None becomes WRONG_TYPE through
    /// notFoundOrWrongType.
    /// </summary>
    static Parser<A> valueParser<A>(string expected, Fn<JToken, Option<A>> read) => (path, node) =>
      (node == null ? Option<A>.None : read(node)).fold(() => notFoundOrWrongType<A>(path, node, expected), ok);

    /// <summary>
    /// Escapes UTF-8 bytes rather than characters: a space becomes %20 and é becomes %C3%A9, while
    /// ASCII letters, digits and the listed URI characters stay as they are.
    /// </summary>
    static string escapeUri(string s) {
      const string allowed = "-._~:/?#[]@!$&'()*+,;=";
      var sb = new StringBuilder();
      foreach (var b in Encoding.UTF8.GetBytes(s)) {
        var c = (char) b;
        // The b < 128 check is needed because some bytes from 128 up, cast to char, count as
        // letters.
        if (b < 128 && (char.IsLetterOrDigit(c) || allowed.IndexOf(c) >= 0)) sb.Append(c);
        else sb.Append('%').Append(b.ToString("X2"));
      }
      return sb.ToString();
    }

    /// <summary>
    /// An IConfig over one JSON object; scope is the path of that object from the root.
    /// </summary>
    class JsonConfig : IConfig {
      readonly JObject obj;
      readonly ConfigPath scope;

      public JsonConfig(JObject obj, ConfigPath scope) {
        this.obj = obj;
        this.scope = scope;
      }

      public Either<ConfigLookupError, A> eitherAs<A>(Parser<A> parser) => parser(scope, obj);

      public Either<ConfigLookupError, A> eitherGet<A>(string key, Parser<A> parser) {
        JToken node = obj;
        var path = scope;
        // For example, with "ads.banner.size", each part must land on an object. If "banner" is
        // missing, the next step sees null and reports KEY_NOT_FOUND at "ads.banner"; a missing
        // last part is passed to the parser as null.
        foreach (var part in key.Split('.')) {
          var current = node as JObject;
          // If a middle part is a number or string, the error is WRONG_TYPE at the path reached so
          // far.
          if (current == null) return notFoundOrWrongType<A>(path, node, "an object");
          path = path / part;
          node = current[part];
        }
        return parser(path, node);
      }

      public override string ToString() => $"{nameof(IConfig)}({scope}: {obj.ToString(Formatting.None)})";
    }
  }

  /// <summary>
  /// Combinators that build new parsers from existing ones; each passes the first Left through
  /// unchanged.
  /// </summary>
  public static class ConfigExts {
    /// <summary>
    /// f also receives the node's path.
    /// </summary>
    public static Config.Parser<B> map<A, B>(this Config.Parser<A> parser, Fn<ConfigPath, A, B> f) =>
      (path, node) => parser(path, node).fold(Config.err<B>, a => Config.ok(f(path, a)));

    public static Config.Parser<B> map<A, B>(this Config.Parser<A> parser, Fn<A, B> f) =>
      parser.map((_, a) => f(a));

    // None is a lookup error.
    public static Config.Parser<B> flatMap<A, B>(this Config.Parser<A> parser, Fn<ConfigPath, A, Option<B>> f) =>
      (path, node) => parser(path, node).fold(
        Config.err<B>,
        a => f(path, a).fold(
          () => Config.err<B>(new ConfigLookupError(
            ConfigLookupError.Kind.WRONG_TYPE, path, $"can't map '{a}' to {typeof(B).Name}"
          )),
          Config.ok
        )
      );

    public static Config.Parser<B> flatMap<A, B>(this Config.Parser<A> parser, Fn<A, Option<B>> f) =>
      parser.flatMap((_, a) => f(a));

    // An exception thrown by f is a lookup error; one from a nested IConfig lookup keeps that lookup's error.
    public static Config.Parser<B> flatMapTry<A, B>(this Config.Parser<A> parser, Fn<ConfigPath, A, B> f) =>
      (path, node) => parser(path, node).fold(Config.err<B>, a => {
        // Only the call to f is guarded; errors from parser itself already come back as a Left.
        try { return Config.ok(f(path, a)); }
        catch (ConfigLookupException e) { return Config.err<B>(e.error); }
        catch (Exception e) { return Config.err<B>(ConfigLookupError.fromException(path, e)); }
      });

    // Both parsers read the same node.
    public static Config.Parser<Tpl<A, B>> and<A, B>(this Config.Parser<A> pa, Config.Parser<B> pb) =>
      (path, node) => pa(path, node).fold(
        Config.err<Tpl<A, B>>,
        a => pb(path, node).fold(Config.err<Tpl<A, B>>, b => Config.ok(F.t(a, b)))
      );
  }

  public static class IConfigExts {
    /// <summary>
    /// Parses the whole object this config covers rather than one key.
    /// </summary>
    public static A as_<A>(this IConfig cfg, Config.Parser<A> parser) => orThrow(cfg.eitherAs(parser));

    // Throws ConfigLookupException when the value is missing or can't be read.
    public static A get<A>(this IConfig cfg, string key, Config.Parser<A> parser) => orThrow(cfg.eitherGet(key, parser));

    // None when the value is missing or can't be read.
    public static Option<A> optGet<A>(this IConfig cfg, string key, Config.Parser<A> parser) =>
      cfg.eitherGet(key, parser).rightValue;

    /// <summary>
    /// These shorthands throw ConfigLookupException on a missing or mistyped key, except optString,
    /// which gives None.
    /// </summary>
    public static string getString(this IConfig cfg, string key) => cfg.get(key, Config.stringParser);
    public static Option<string> optString(this IConfig cfg, string key) => cfg.optGet(key, Config.stringParser);
    public static int getInt(this IConfig cfg, string key) => cfg.get(key, Config.intParser);
    public static float getFloat(this IConfig cfg, string key) => cfg.get(key, Config.floatParser);
    public static bool getBool(this IConfig cfg, string key) => cfg.get(key, Config.boolParser);
    public static IConfig getSubConfig(this IConfig cfg, string key) => cfg.get(key, Config.configParser);

    public static ImmutableList<A> getList<A>(this IConfig cfg, string key, Config.Parser<A> parser) =>
      cfg.get(key, Config.immutableListParser(parser));

    /// <summary>
    /// The throw expression lets fold return A while turning any Left into an exception.
    /// </summary>
    static A orThrow<A>(Either<ConfigLookupError, A> e) =>
      e.fold(err => throw new ConfigLookupException(err), a => a);
  }
}
