// Stand-in for Android's android.content.pm (PackageManager, PackageInfo, PermissionInfo) and android.content.res (Resources, Configuration), answering from Device.
using System.Linq;
using UnityEngine;

namespace Android.android.content.pm {
  public class PackageManager {
    public const int GET_PERMISSIONS = 0x1000, PERMISSION_GRANTED = 0, PERMISSION_DENIED = -1;

    // Only the app itself is installed.
    public PackageInfo getPackageInfo(string packageName, int flags) =>
      packageName == UnityEngine.Application.identifier
        ? new PackageInfo {
          versionName = Device.versionName,
          requestedPermissions = (flags & GET_PERMISSIONS) != 0 && Device.declaredPermissions.Count != 0 ? Device.declaredPermissions.ToArray() : null
        }
        : throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + packageName);

    public PermissionInfo getPermissionInfo(string name, int flags) => new() {
      protectionLevel = PermissionInfo.dangerous.Contains(name) ? PermissionInfo.PROTECTION_DANGEROUS : PermissionInfo.PROTECTION_NORMAL
    };
  }

  public class PackageInfo {
    public string versionName;
    // Null when nothing is declared or GET_PERMISSIONS was not asked for.
    public string[] requestedPermissions;
  }

  public class PermissionInfo {
    public const int PROTECTION_NORMAL = 0, PROTECTION_DANGEROUS = 1;
    public int protectionLevel;

    // The dangerous ones among the permissions the app asks about: location and storage.
    internal static readonly string[] dangerous = {
      "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION",
      "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE"
    };
  }
}

namespace Android.android.content.res {
  public class Resources {
    public Configuration getConfiguration() => new() {
      screenLayout = Device.isTablet ? Configuration.SCREENLAYOUT_SIZE_LARGE : Configuration.SCREENLAYOUT_SIZE_NORMAL
    };
  }

  public class Configuration {
    public const int SCREENLAYOUT_SIZE_NORMAL = 2, SCREENLAYOUT_SIZE_LARGE = 3;
    public int screenLayout;
  }
}
