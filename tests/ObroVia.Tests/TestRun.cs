using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using UnityEngine;

// A test run keeps the device's storage in a folder of its own, made fresh and removed when the run ends.
static class TestRun {
  /// <summary>
  /// A GUID in "N" format is 32 hex digits, so each run gets its own folder.
  /// </summary>
  public static readonly string folder = Path.Combine(Path.GetTempPath(), "obrovia-tests-" + Guid.NewGuid().ToString("N"));

  /// <summary>
  /// Runs before any test code in this assembly.
  /// </summary>
  [ModuleInitializer]
  internal static void start() {
    Application.persistentDataPath = Path.Combine(folder, "persistent");
    // The device was installed from a campaign link: the maker's receiver kept the install referrer.
    Android.Device.sharedPreferences("LORVAREL").edit().putString("referrer", "utm_source=tests&utm_campaign=run").commit();
    AppDomain.CurrentDomain.ProcessExit += (_, _) => {
      // Only IOException is swallowed at exit.
      try { Directory.Delete(folder, true); } catch (IOException) {}
    };
  }

  // The debug console as a new start of the game finds it: without the entries that earlier tests registered.
  public static void freshConsole() =>
    typeof(DConsole).GetField("onShow", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DConsole.instance, null);
}
