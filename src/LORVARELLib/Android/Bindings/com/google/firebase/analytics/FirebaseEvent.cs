/*
 * Models a Firebase Analytics event and checks it against Firebase's naming and size limits before
 * building it. The constructor is private, so callers go through a, which gathers every rule
 * broken by the name, the parameter count, each parameter name and each string value, and returns
 * either that list or the event. Parameter values are a string, long or double; param and
 * firebaseParam build them, and the string form may be trimmed or cut to fit.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics {
  public struct FirebaseEvent {
    public const int MAX_NAME_LENGTH = 40, MAX_PARAMS = 25, MAX_PARAM_VALUE_LENGTH = 100;
    /// <summary>
    /// nameErrors reports one error for each of these prefixes that a name starts with.
    /// </summary>
    static readonly string[] reservedPrefixes = { "firebase_", "google_", "ga_" };

    public enum Trim : byte {
      // Keep the value as it is.
      None, KeepIntact = None,
      // Strip leading and trailing whitespace.
      Whitespace,
      // Cut to MAX_PARAM_VALUE_LENGTH characters.
      Length
    }

    public readonly string name;
    /// <summary>
    /// Holds the very dictionary passed to a, not a copy, so it shares any later change made to it.
    /// </summary>
    public readonly IDictionary<string, OneOf<string, long, double>> parameters;

    FirebaseEvent(string name, IDictionary<string, OneOf<string, long, double>> parameters) {
      this.name = name;
      this.parameters = parameters;
    }

    // Checks the event by Firebase's rules; Left holds every broken rule.
    public static Either<ImmutableList<string>, FirebaseEvent> a(
      string name, IDictionary<string, OneOf<string, long, double>> parameters
    ) {
      var errors = ImmutableList.CreateBuilder<string>();
      errors.AddRange(nameErrors("Event name", name));
      // The count check does not stop the loop, so every name and value is still checked too.
      if (parameters.Count > MAX_PARAMS)
        errors.Add($"Event '{name}' has {parameters.Count} parameters, max {MAX_PARAMS}");
      foreach (var kv in parameters) {
        errors.AddRange(nameErrors($"Event '{name}' parameter name", kv.Key));
        // Only string values have a length limit; long and double values always pass.
        kv.Value.voidFold(
          s => {
            if (s.Length > MAX_PARAM_VALUE_LENGTH) errors.Add(
              $"Event '{name}' parameter '{kv.Key}' value is {s.Length} chars, max {MAX_PARAM_VALUE_LENGTH}: '{s}'"
            );
          },
          _ => {}, _ => {}
        );
      }
      return errors.Count == 0
        ? new Either<ImmutableList<string>, FirebaseEvent>(new FirebaseEvent(name, parameters))
        : new Either<ImmutableList<string>, FirebaseEvent>(errors.ToImmutable());
    }

    static IEnumerable<string> nameErrors(string what, string name) {
      // An empty name gives only the length error, since the start check needs a first character
      // and All is true on empty; "1abc" breaks the start rule, "a-b" the character rule.
      if (name.Length == 0 || name.Length > MAX_NAME_LENGTH)
        yield return $"{what} '{name}' is {name.Length} chars, must be 1..{MAX_NAME_LENGTH}";
      if (name.Length != 0 && !isLetter(name[0]))
        yield return $"{what} '{name}' must start with a letter";
      if (!name.All(c => isLetter(c) || (c >= '0' && c <= '9') || c == '_'))
        yield return $"{what} '{name}' may only hold letters, digits and underscores";
      foreach (var prefix in reservedPrefixes.Where(name.StartsWith))
        yield return $"{what} '{name}' starts with the reserved prefix '{prefix}'";
    }

    /// <summary>
    /// ASCII letters only, so 'é' fails both the start and the character rules.
    /// </summary>
    static bool isLetter(char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

    public static IDictionary<string, OneOf<string, long, double>> createEmptyParams() =>
      new Dictionary<string, OneOf<string, long, double>>();
    /// <summary>
    /// One instance shared by every caller, so adding to it changes it for all of them.
    /// </summary>
    public static readonly IDictionary<string, OneOf<string, long, double>> emptyParamsDoNotMutate =
      createEmptyParams();

    public static OneOf<string, long, double> param(string value, Trim trim) {
      switch (trim) {
        case Trim.None: return value;
        case Trim.Whitespace: return value.Trim();
        case Trim.Length:
          // A 150-char value becomes its first 100 chars; shorter ones are returned as they are.
          return value.Length > MAX_PARAM_VALUE_LENGTH ? value.Substring(0, MAX_PARAM_VALUE_LENGTH) : value;
        default: throw new System.ArgumentOutOfRangeException(nameof(trim), trim, null);
      }
    }
    public static OneOf<string, long, double> param(long value) => value;

    public override string ToString() =>
      $"{nameof(FirebaseEvent)}[{name}: " +
      string.Join(", ", parameters.Select(kv => $"{kv.Key}={paramStr(kv.Value)}")) +
      "]";

    static string paramStr(OneOf<string, long, double> value) {
      var str = "";
      // Strings are quoted so that empty or spaced values stay visible.
      value.voidFold(s => str = $"'{s}'", l => str = l.ToString(), d => str = d.ToString());
      return str;
    }
  }

  public static class FirebaseEventExts {
    /// <summary>
    /// Defaults to cutting at MAX_PARAM_VALUE_LENGTH, so the value passes a's length check.
    /// </summary>
    public static OneOf<string, long, double> firebaseParam(
      this string value, FirebaseEvent.Trim trim = FirebaseEvent.Trim.Length
    ) => FirebaseEvent.param(value, trim);
  }
}
