/*
 * Connects error reporting to logging. registerToLog forwards ERROR events raised through
 * Log.onLogEvent, adding one more handler on each call, and ExtraData gathers tags and extras from
 * callbacks into dictionaries.
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Logger {
  public static class ErrorReporter {
    public delegate void OnError(LogEvent logEvent);

    public struct AppInfo {
      public readonly string bundleIdentifier, productName;
    }

    // Sends each error that a log writes to onError.
    public static void registerToLog(OnError onError) =>
      Log.onLogEvent += e => { if (e.level == Log.Level.ERROR) onError(e); };
  }

  // Adds the game's own tags and extras to each error report.
  public class ExtraData {
    public delegate void AddTag(string key, Reporting.SentryAPI.Tag tag);
    public delegate void AddExtra(string key, string value);

    readonly Act<AddTag> addTags;
    readonly Act<AddExtra> addExtras;

    public ExtraData(Act<AddTag> addTags, Act<AddExtra> addExtras) {
      this.addTags = addTags;
      this.addExtras = addExtras;
    }

    /// <summary>
    /// addTags is handed a writer that overwrites any existing key, so a later tag replaces an
    /// earlier one with the same key.
    /// </summary>
    public void addTagsToDictionary(IDictionary<string, Reporting.SentryAPI.Tag> tags) =>
      addTags((key, tag) => tags[key] = tag);

    public void addExtrasToDictionary(IDictionary<string, string> extras) =>
      addExtras((key, value) => extras[key] = value);
  }
}
