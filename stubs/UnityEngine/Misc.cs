// Stand-in for Unity's engine: Time, Application, Debug, PlayerPrefs, Random, Screen, Handheld and SystemInfo, for running the SDK off-device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
  public static class Time {
    internal static double s_Time, s_UnscaledTime, s_FixedTime, s_Realtime;
    internal static float s_DeltaTime, s_UnscaledDeltaTime;
    internal static int s_FrameCount;
    internal static bool s_InFixed;

    internal static double now => s_InFixed ? s_FixedTime : s_Time;
    public static float time => (float)now;
    public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
    public static float unscaledTime => (float)s_UnscaledTime;
    public static float unscaledDeltaTime => s_UnscaledDeltaTime;
    public static float fixedTime => (float)s_FixedTime;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float timeScale { get; set; } = 1f;
    public static float realtimeSinceStartup => (float)s_Realtime;
    public static int frameCount => s_FrameCount;

    internal static void advance(float dt) {
      s_UnscaledDeltaTime = dt;
      s_DeltaTime = dt * timeScale;
      s_Time += s_DeltaTime;
      s_UnscaledTime += dt;
      // Real time moves only here, by the unscaled step, not with the wall clock as Unity's
      // realtimeSinceStartup does.
      s_Realtime += dt;
      s_FrameCount++;
    }
    internal static void reset() {
      s_Time = s_UnscaledTime = s_FixedTime = s_Realtime = 0;
      s_DeltaTime = s_UnscaledDeltaTime = 0;
      s_FrameCount = 0;
      s_InFixed = false;
      fixedDeltaTime = 0.02f;
      timeScale = 1f;
    }
  }

  public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;

    // The device's storage: a reset, like a restart, keeps it and what is in it.
    static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "obrovia-persistent");
    public static RuntimePlatform platform { get; set; }
    public static bool isEditor { get; set; }
    /// <summary>
    /// Always true, even with isEditor set; Unity gives false in the editor outside play mode.
    /// </summary>
    public static bool isPlaying => true;
    public static string identifier { get; set; }
    public static string unityVersion => "2017.4.40f1";
    public static string persistentDataPath {
      get { Directory.CreateDirectory(s_PersistentDataPath); return s_PersistentDataPath; }
      set => s_PersistentDataPath = value;
    }

    static Application() => reset();
    internal static void reset() {
      platform = RuntimePlatform.Android;
      isEditor = false;
      Debug.isDebugBuild = true;
      identifier = "com.beltelor.obrovia";
    }

    public static void OpenURL(string url) {
      // Records and logs the address instead of handing it to the system as Unity does.
      EngineHost.openedUrls.Add(url);
      Debug.Log("Application.OpenURL(" + url + ")");
    }
    internal static void raiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
  }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Debug {
    // Set by the host; a debug build by default.
    public static bool isDebugBuild { get; set; } = true;

    static void write(LogType type, object message) {
      string text = message == null ? "Null" : message.ToString();
      if (EngineHost.printLogs) Console.WriteLine($"[{(type == LogType.Log ? "Log" : type.ToString())}] {text}");
      Application.raiseLog(text, "", type);
    }
    public static void Log(object message) => write(LogType.Log, message);
    public static void Log(object message, Object context) => write(LogType.Log, message);
    public static void LogWarning(object message) => write(LogType.Warning, message);
    public static void LogWarning(object message, Object context) => write(LogType.Warning, message);
    public static void LogError(object message) => write(LogType.Error, message);
    public static void LogError(object message, Object context) => write(LogType.Error, message);
    public static void LogException(Exception exception) => LogException(exception, null);
    public static void LogException(Exception exception, Object context) {
      string text = $"{exception.GetType().Name}: {exception.Message}";
      if (EngineHost.printLogs) Console.WriteLine("[Exception] " + text);
      Application.raiseLog(text, exception.StackTrace ?? "", LogType.Exception);
    }
  }

  // Kept as JSON in <persistentDataPath>/PlayerPrefs.json; read lazily, written on every change.
  public static class PlayerPrefs {
    internal sealed class Store {
      public Dictionary<string, int> ints { get; set; } = new();
      public Dictionary<string, string> strings { get; set; } = new();
    }
    internal static Store s_Store;
    static string s_Path;

    static Store store {
      get {
        var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        if (s_Store != null && path == s_Path) return s_Store;
        s_Path = path;
        s_Store = new Store();
        try { if (File.Exists(path)) s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store(); }
        catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
        return s_Store;
      }
    }
    /// <summary>
    /// Every setter and delete writes the file at once; Unity holds changes in memory until Save or
    /// quit.
    /// </summary>
    static void changed() => Save();
    static void removeKey(Store s, string key) { s.ints.Remove(key); s.strings.Remove(key); }

    public static void SetInt(string key, int value) { var s = store; removeKey(s, key); s.ints[key] = value; changed(); }
    public static void SetString(string key, string value) { var s = store; removeKey(s, key); s.strings[key] = value ?? ""; changed(); }
    public static int GetInt(string key, int defaultValue) => store.ints.TryGetValue(key, out var v) ? v : defaultValue;
    public static int GetInt(string key) => GetInt(key, 0);
    public static string GetString(string key, string defaultValue) => store.strings.TryGetValue(key, out var v) ? v : defaultValue;
    public static string GetString(string key) => GetString(key, "");
    public static bool HasKey(string key) { var s = store; return s.ints.ContainsKey(key) || s.strings.ContainsKey(key); }
    public static void DeleteKey(string key) { removeKey(store, key); changed(); }
    public static void DeleteAll() { s_Store = store; s_Store.ints.Clear(); s_Store.strings.Clear(); changed(); }
    public static void Save() { var s = store; File.WriteAllText(s_Path, JsonSerializer.Serialize(s)); }
  }

  public static class Random {
    internal const int DefaultSeed = 12345;
    static System.Random s_Random = new(DefaultSeed);

    public static void InitState(int seed) => s_Random = new System.Random(seed);
    /// <summary>
    /// Draws come from System.Random, so a given seed yields a different sequence than Unity's
    /// generator does.
    /// </summary>
    public static float value => (float)(s_Random.Next() / (double)(int.MaxValue - 1));
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
  }

  public static class Screen {
    public static int width { get; set; } = 1280;
    public static int height { get; set; } = 720;
    public static float dpi { get; set; } = 160;
    public static bool autorotateToLandscapeLeft { get; set; } = true;
    public static bool autorotateToLandscapeRight { get; set; } = true;
    public static bool autorotateToPortrait { get; set; } = true;
    public static bool autorotateToPortraitUpsideDown { get; set; } = true;
    public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    internal static void reset() { width = 1280; height = 720; dpi = 160; }
  }

  public static class SleepTimeout {
    public const int SystemSetting = -2;
  }

  public static class Handheld {
    /// <summary>
    /// Counts and logs the call; no device vibrates.
    /// </summary>
    public static void Vibrate() { EngineHost.vibrations++; Debug.Log("Handheld.Vibrate()"); }
  }

  public static class SystemInfo {
    // Set by the host; the default is a modern Android GPU.
    public static HashSet<TextureFormat> supportedTextureFormats { get; set; } = new() { TextureFormat.ETC2_RGBA8, TextureFormat.ASTC_RGBA_8x8 };
    public static bool SupportsTextureFormat(TextureFormat format) => supportedTextureFormats.Contains(format);
  }
}
