/*
 * Types and helpers that shape a log entry into the parts of a Sentry report: tags, extras, user
 * data, fingerprint and level. Entry tags and extras arrive as pairs and are turned into
 * dictionaries, which addAll merges with the static ones held in SendOnErrorData and the ones
 * dynamicTags and dynamicExtras build fresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Logger.Reporting {
  // What a Sentry error report is made of.
  public static class SentryAPI {
    public struct DSN {
      public readonly string url;
      public override string ToString() => $"DSN({url})";
    }

    /// <summary>
    /// Declared from most to least severe, as Log.Level is, but with no NONE member.
    /// </summary>
    public enum LogLevel : byte { FATAL, ERROR, WARNING, INFO, DEBUG }

    public struct Tag {
      public readonly string s;
      public Tag(string s) { this.s = s; }
      public override string ToString() => s;
    }

    public struct UserId {
      public readonly string value;
      public UserId(string value) { this.value = value; }
    }

    public struct IpAddress {
      public readonly string value;
    }

    public struct UserInterface {
      public readonly Option<UserId> id;
      public readonly Option<IpAddress> ipAddress;
      public readonly Option<string> username, email;
      public readonly IDictionary<string, string> extras;

      public UserInterface(Option<UserId> id, Option<string> username, Option<IpAddress> ipAddress, Option<string> email, IDictionary<string, string> extras) {
        this.id = id;
        this.username = username;
        this.ipAddress = ipAddress;
        this.email = email;
        this.extras = extras;
      }
    }

    public struct SendOnErrorData {
      public readonly IDictionary<string, Tag> staticTags;
      public readonly IDictionary<string, string> staticExtras;
      public readonly Option<UserInterface> userOpt;
      /// <summary>
      /// Supplies game-specific tags and extras through callbacks that write into the report's
      /// dictionaries.
      /// </summary>
      public readonly ExtraData addExtraData;

      public SendOnErrorData(
        IDictionary<string, Tag> staticTags, IDictionary<string, string> staticExtras, Option<UserInterface> userOpt, ExtraData addExtraData
      ) {
        this.staticTags = staticTags;
        this.staticExtras = staticExtras;
        this.userOpt = userOpt;
        this.addExtraData = addExtraData;
      }
    }

    // Tags and extras that change while the game runs.
    public static IDictionary<string, Tag> dynamicTags() => new Dictionary<string, Tag> {
      { "App:platform", new Tag(Application.platform.ToString()) },
      { "App:isEditor", new Tag(Application.isEditor ? "true" : "false") }
    };

    /// <summary>
    /// Built anew on each call, so the values are read at the moment of the report.
    /// </summary>
    public static IDictionary<string, string> dynamicExtras() => new Dictionary<string, string> {
      { "App:realtimeSinceStartup", Time.realtimeSinceStartup.ToString() },
      { "App:frameCount", Time.frameCount.ToString() }
    };

    public static IDictionary<string, Tag> convertTags(this ImmutableArray<Tpl<string, string>> tags) {
      var d = new Dictionary<string, Tag>();
      // Uses indexer assignment, so a repeated key keeps its last value instead of throwing.
      foreach (var t in tags) d[t._1] = new Tag(t._2);
      return d;
    }

    public static IDictionary<string, string> convertExtras(this ImmutableArray<Tpl<string, string>> extras) {
      var d = new Dictionary<string, string>();
      foreach (var t in extras) d[t._1] = t._2;
      return d;
    }

    public static IDictionary<K, V> addAll<K, V>(this IDictionary<K, V> dict, IDictionary<K, V> other) {
      // Mutates and returns dict, with other's values replacing existing keys, so calls chain and
      // the last merge wins.
      foreach (var kv in other) dict[kv.Key] = kv.Value;
      return dict;
    }

    // Reports with the same message are grouped as one error.
    public static string[] toSentryFingerprint(this LogEntry entry) => new[] { entry.message };

    /// <summary>
    /// Worked example: WARN maps to WARNING and NONE to FATAL, while DEBUG and VERBOSE both fall to
    /// the default, DEBUG.
    /// </summary>
    public static LogLevel asSentry(this Log.Level level) {
      switch (level) {
        case Log.Level.ERROR: return LogLevel.ERROR;
        case Log.Level.WARN: return LogLevel.WARNING;
        case Log.Level.INFO: return LogLevel.INFO;
        case Log.Level.NONE: return LogLevel.FATAL;
        default: return LogLevel.DEBUG;
      }
    }
  }
}
