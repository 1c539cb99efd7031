/*
 * Reads package and permission info from Android's PackageManager as bindings. getPackageInfo and
 * getPermissionInfo each return a new binding over the Java result, and the info classes read
 * their Java fields again on each access.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content.pm {
  // android.content.pm.PackageManager
  public class PackageManager : Binding {
    /// <summary>
    /// Pass as flags to getPackageInfo so that requestedPermissions is filled.
    /// </summary>
    public const int GET_PERMISSIONS = 0x1000;

    public PackageManager(AndroidJavaObject java) : base(java) {}

    public PackageInfo getPackageInfo(string packageName, int flags) =>
      new PackageInfo(java.cjo("getPackageInfo", packageName, flags));
    public PermissionInfo getPermissionInfo(string permission, int flags) =>
      new PermissionInfo(java.cjo("getPermissionInfo", permission, flags));
  }

  // android.content.pm.PackageInfo
  public class PackageInfo : Binding {
    public PackageInfo(AndroidJavaObject java) : base(java) {}

    public string versionName => java.Get<string>("versionName");
    // The manifest's <uses-permission> names; filled only when asked for with GET_PERMISSIONS.
    public string[] requestedPermissions => java.Get<string[]>("requestedPermissions") ?? F.emptyArray<string>();
  }

  // android.content.pm.PermissionInfo
  public class PermissionInfo : Binding {
    public const int PROTECTION_DANGEROUS = 1, PROTECTION_MASK_BASE = 0xf;

    public PermissionInfo(AndroidJavaObject java) : base(java) {}

    public int protectionLevel => java.Get<int>("protectionLevel");
    /// <summary>
    /// Only the base protection bits count: a level of 0x11 masks to 1 and is dangerous.
    /// </summary>
    public bool isDangerous => (protectionLevel & PROTECTION_MASK_BASE) == PROTECTION_DANGEROUS;
  }
}
