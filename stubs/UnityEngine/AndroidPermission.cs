// Stand-in for Unity's runtime permission API (UnityEngine.Android.Permission, PermissionCallbacks), over the Java side in stubs/Android.
using System;

namespace UnityEngine.Android {
  public class PermissionCallbacks : AndroidJavaProxy {
    public event Action<string> PermissionGranted, PermissionDenied, PermissionDeniedAndDontAskAgain;

    public PermissionCallbacks() : base("com.unity3d.player.IPermissionRequestCallbacks") {}

    void onPermissionGranted(string permissionName) => PermissionGranted?.Invoke(permissionName);
    void onPermissionDenied(string permissionName) => PermissionDenied?.Invoke(permissionName);
    void onPermissionDeniedAndDontAskAgain(string permissionName) => PermissionDeniedAndDontAskAgain?.Invoke(permissionName);
  }

  public struct Permission {
    static AndroidJavaObject activity =>
      new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

    public static bool HasUserAuthorizedPermission(string permission) =>
      activity.Call<int>("checkSelfPermission", permission) == 0;  // PackageManager.PERMISSION_GRANTED

    // The answers come on a later frame, one callback per permission.
    public static void RequestUserPermissions(string[] permissions, PermissionCallbacks callbacks) {
      using (var helper = new AndroidJavaClass("com.unity3d.player.UnityPermissions"))
        helper.CallStatic("requestUserPermissions", activity, permissions, callbacks);
    }
  }
}
