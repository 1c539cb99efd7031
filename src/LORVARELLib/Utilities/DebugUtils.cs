using UnityEngine;

namespace com.beltelor.LORVARELLib.Utilities {
  public static class DebugUtils {
    public static void log(LogType type, string message) {
      switch (type) {
        case LogType.Error:
        case LogType.Assert: Debug.LogError(message); break;
        case LogType.Warning: Debug.LogWarning(message); break;
        case LogType.Exception: Debug.LogException(new System.Exception(message)); break;
        default: Debug.Log(message); break;
      }
    }
  }

  // Imported by the fallback ads; none of its members are called yet.
  public static class UnityUtils {}
}
