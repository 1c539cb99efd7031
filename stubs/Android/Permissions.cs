// Stand-in for Unity's Java permission helper (com.unity3d.player.UnityPermissions): answers requests on the next frame,
// from Device.permissionAnswers, on a Java thread.
using System.Collections.Generic;
using Android.android.app;
using UnityEngine;

namespace Android.com.unity3d.player {
  public static class UnityPermissions {
    static readonly List<(string permission, AndroidJavaProxy callbacks)> pending = new();

    // The callbacks are an IPermissionRequestCallbacks proxy, or null.
    public static void requestUserPermissions(Activity activity, string[] permissions, AndroidJavaProxy callbacks) {
      // The activity is ignored here; Unity's helper requests the permissions through it.
      foreach (var p in permissions) pending.Add((p, callbacks));
    }

    // A granted permission is granted at once; others wait until the user has an answer for them.
    internal static void deliver() {
      foreach (var (p, callbacks) in pending.ToArray()) {
        var granted = Device.grantedPermissions.Contains(p);
        if (!granted && !Device.permissionAnswers.ContainsKey(p)) continue;
        pending.Remove((p, callbacks));
        var answer = granted ? Device.PermissionAnswer.Grant : Device.permissionAnswers[p];
        if (answer == Device.PermissionAnswer.Grant) Device.grantedPermissions.Add(p);
        Device.onJavaThread(() => callbacks?.Invoke(
          answer == Device.PermissionAnswer.Grant ? "onPermissionGranted" : "onPermissionDenied", new object[] { p }));
      }
    }

    internal static void reset() => pending.Clear();
  }
}
