using System;
using com.beltelor.LORVARELLib.Functional;
using Newtonsoft.Json.Linq;

namespace com.beltelor.LORVARELLib.Configuration {
  // Where in the config a value was looked up.
  public struct ConfigPath {
    public readonly string path;

    public ConfigPath(string path) { this.path = path; }

    public static ConfigPath operator /(ConfigPath p, string key) =>
      new ConfigPath(string.IsNullOrEmpty(p.path) ? key : $"{p.path}.{key}");

    public override string ToString() => path;
  }

  public struct ConfigLookupError {
    public readonly ConfigPath path;
    public readonly string message;

    public ConfigLookupError(ConfigPath path, string message) {
      this.path = path;
      this.message = message;
    }

    public override string ToString() => $"Config lookup error at '{path}': {message}";
  }

  public static partial class Config {
    // Reads a value of type A from a JSON node of the config.
    public delegate Either<ConfigLookupError, A> Parser<A>(ConfigPath path, JToken node);

    public static readonly Parser<string> stringParser = (path, node) =>
      node != null && node.Type == JTokenType.String
        ? new Either<ConfigLookupError, string>((string) node)
        : new Either<ConfigLookupError, string>(new ConfigLookupError(path, $"expected a string, got {node?.Type}"));
  }

  public static class ConfigParserExts {
    // None is a lookup error.
    public static Config.Parser<B> flatMap<A, B>(this Config.Parser<A> parser, Fn<ConfigPath, A, Option<B>> f) =>
      (path, node) => parser(path, node).fold(
        err => new Either<ConfigLookupError, B>(err),
        a => f(path, a).fold(
          () => new Either<ConfigLookupError, B>(new ConfigLookupError(path, $"can't map '{a}' to {typeof(B).Name}")),
          b => new Either<ConfigLookupError, B>(b)
        )
      );
  }
}
