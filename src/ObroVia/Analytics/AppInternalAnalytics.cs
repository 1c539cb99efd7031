/*
 * Keeps the timing of the last session and builds app lifecycle analytics events for Crunchy.
 * LastSessionData is an immutable pair of local timestamps that is updated by copying and can be
 * stored through its serializer. The bootup and retention events turn stored times into elapsed
 * seconds. The config loader and subsystem events each send a kind string and a name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  /// <summary>
  /// Immutable; withLastBootup and withLastActivity return new copies and leave the receiver
  /// unchanged.
  /// </summary>
  public struct LastSessionData : IEquatable<LastSessionData> {
    public readonly DateTime lastBootup;
    public readonly DateTime lastActivity;

    public static LastSessionData now {
      get {
        // The clock is read once so both fields start equal; DateTime.Now is local time.
        var t = DateTime.Now;
        return new LastSessionData(lastBootup: t, lastActivity: t);
      }
    }
  
    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(lastBootup)}: {lastBootup}, " +
      $"{nameof(lastActivity)}: {lastActivity}" +
      "]";

    /// <summary>
    /// DateTime.Equals compares ticks only, so two values with the same ticks but different
    /// DateTimeKind are equal.
    /// </summary>
    public bool Equals(LastSessionData other) {
      return
        lastBootup.Equals(other.lastBootup) 
        && lastActivity.Equals(other.lastActivity);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is LastSessionData && Equals((LastSessionData)obj);
    }

    public override int GetHashCode() {
      unchecked { return (lastBootup.GetHashCode() * 397) ^ lastActivity.GetHashCode(); }
    }

    public static bool operator ==(LastSessionData left, LastSessionData right) => left.Equals(right);

    public static bool operator !=(LastSessionData left, LastSessionData right) => !left.Equals(right);

    /// <summary>
    /// Private by default in a struct, so callers build instances through now, the with methods or
    /// serializedRW.
    /// </summary>
    LastSessionData(DateTime lastBootup, DateTime lastActivity) {
      this.lastBootup = lastBootup;
      this.lastActivity = lastActivity;
    }

    public LastSessionData withLastBootup(DateTime lastBootup) =>
      new LastSessionData(lastBootup, lastActivity);

    public LastSessionData withLastActivity(DateTime lastActivity) =>
      new LastSessionData(lastBootup, lastActivity);

    /// <summary>
    /// Writes lastBootup then lastActivity; the readers, the constructor lambda and the getters
    /// must keep this order, or previously stored data would load with the two fields swapped.
    /// </summary>
    public static readonly ISerializedRW<LastSessionData> serializedRW =
      SerializedRW.and(
        SerializedRW.dateTime, SerializedRW.dateTime,
        (lastBootup, lastActivity) => new LastSessionData(lastBootup, lastActivity),
        lsd => lsd.lastBootup, lsd => lsd.lastActivity
      );
  }
  
  public class AE_Bootup : ICrunchyEvent {
    readonly Option<LastSessionData> lastSessionData;
    readonly Option<Age> playerAge;
    readonly Option<Gender> gender;
    public AE_Bootup(
      Option<LastSessionData> lastSessionData,
      Option<Age> playerAge, Option<Gender> gender
    ) {
      this.lastSessionData = lastSessionData;
      this.playerAge = playerAge;
      this.gender = gender;
    }

    /// <summary>
    /// Elapsed seconds are computed each time this property is read, not when the event is built,
    /// so a later read gives larger values.
    /// </summary>
    public CrunchyData crunchy {
      get {
        return new CrunchyData(
          "bootup", new Dictionary<string, string>()
          .addOptAnd("age", playerAge.map(Str.s))
          .addOptAnd("gender", gender.map(g => g.s(Gender_.str)))
          .addOptAnd("last_activity", lastSessionData.map(d => d.lastActivity.secondsFromNow().s()))
          .addOptAnd("last_bootup", lastSessionData.map(d => d.lastBootup.secondsFromNow().s()))
        );
      }
    }
  }

  public class AE_Retention : ICrunchyEvent {
    readonly DateTime firstBootupTime;
    readonly Option<DateTime> lastBootupTime;

    public AE_Retention(DateTime firstBootupTime, Option<DateTime> lastBootupTime) {
      this.firstBootupTime = firstBootupTime;
      this.lastBootupTime = lastBootupTime;
    }

    public CrunchyData crunchy {
      get {
        // first_bootup is always sent, while last_bootup depends on whether an earlier bootup time
        // exists.
        return new CrunchyData(
          "retention", new Dictionary<string, string>()
            .addAnd("first_bootup", firstBootupTime.secondsFromNow().s())
            .addOptAnd("last_bootup", lastBootupTime.map(d => d.secondsFromNow().s()))
        );
      }
    }
  }

  public class AE_Loader_Config : ICrunchyEvent {
    public enum Kind : byte {
      FetchStart, FetchFailed, InitFromNet, InitFromCache, InitFromDefaults, InitFail
    }

    public static class Kind_ {
      /// <summary>
      /// The Init kinds use shortened strings, e.g. InitFromNet becomes "InitNet"; any other value
      /// goes to F.matchErr.
      /// </summary>
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.FetchStart: return "FetchStart";
          case Kind.FetchFailed: return "FetchFailed";
          case Kind.InitFromNet: return "InitNet";
          case Kind.InitFromCache: return "InitCache";
          case Kind.InitFromDefaults: return "InitDefault";
          case Kind.InitFail: return "InitFail";
          default: return F.matchErr<string>("Kind", k.ToString());
        }
      });
    }

    public readonly Kind kind;

    public readonly string name;

    public AE_Loader_Config(Kind kind, string name) {
      this.kind = kind; this.name = name;
    }
    
    public CrunchyData crunchy =>
      new CrunchyData(
        "config",
        new System.Collections.Generic.Dictionary<string, string> {
          { "kind", kind.s(Kind_.str) },
          { "name", name }
        }
      );
  }

  public class AE_Subsystem : ICrunchyEvent {
    public enum Kind : byte {
      Success, NoSource, Error, MapperNone
    }

    public static class Kind_ {
      /// <summary>
      /// Each kind is sent under its own enum name; any other value goes to F.matchErr.
      /// </summary>
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
        switch (k) {
          case Kind.Success: return "Success";
          case Kind.NoSource: return "NoSource";
          case Kind.Error: return "Error";
          case Kind.MapperNone: return "MapperNone";
          default: return F.matchErr<string>("Kind", k.ToString());
        }
      });
    }

    public readonly string name;
    public readonly Kind kind;

    public AE_Subsystem(string name, Kind kind) {
      this.name = name;
      this.kind = kind;
    }

    /// <summary>
    /// Subsystem outcome event that sends the kind string and the subsystem name.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      "subsystem",
      ImmutableArray.Create(
        F.kv("kind", kind.s(Kind_.str)),
        F.kv("name", name)
      )
    );
  }
}
