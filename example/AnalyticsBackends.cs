// Stand-ins for the Google Analytics, Firebase and Flurry back ends, which the game hands to
// LORVARELAnalyticsDependencies: they record and print what they receive.
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android;

/// <summary>
/// Keeps every GA hit in arrival order and prints it; all four hit kinds go through record.
/// </summary>
public class RecordingGAClient : IGAClient {
  public readonly List<object> hits = new List<object>();

  void record(object hit) {
    hits.Add(hit);
    Console.WriteLine($"  GA got {hit}");
  }

  public void Event(GAEvent data) => record(data);
  public void AppView(GAAppView data) => record(data);
  public void Item(GAItem data) => record(data);
  public void Timing(GATiming data) => record(data);
}

/// <summary>
/// Keeps every Firebase event in arrival order and prints it.
/// </summary>
public class RecordingFirebase : IFirebaseAnalytics {
  public readonly List<FirebaseEvent> events = new List<FirebaseEvent>();

  public void logEvent(FirebaseEvent evt) {
    events.Add(evt);
    Console.WriteLine($"  Firebase got {evt}");
  }
}

/// <summary>
/// Both overloads append to the same list. With parameters, the entry is the name followed by
/// key=value pairs, so ("x", {a=1, b=2}) is stored as "x a=1, b=2".
/// </summary>
public class RecordingFlurry : IFlurryAgent {
  public readonly List<string> events = new List<string>();

  public void logEvent(string eventName) {
    events.Add(eventName);
    Console.WriteLine($"  Flurry got {eventName}");
  }

  public void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters) {
    var line = $"{eventName} {string.Join(", ", parameters.Select(kv => $"{kv.Key}={kv.Value}"))}";
    events.Add(line);
    Console.WriteLine($"  Flurry got {line}");
  }
}
