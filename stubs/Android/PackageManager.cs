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
          packageName = packageName, versionName = Device.versionName,
          requestedPermissions = (flags & GET_PERMISSIONS) != 0 && Device.declaredPermissions.Count != 0 ? Device.declaredPermissions.ToArray() : null
        }
        : throw new AndroidJavaException("android.content.pm.PackageManager$NameNotFoundException: " + packageName);

    public PermissionInfo getPermissionInfo(string name, int flags) => new() {
      name = name, protectionLevel = PermissionInfo.dangerous.Contains(name) ? PermissionInfo.PROTECTION_DANGEROUS : PermissionInfo.PROTECTION_NORMAL
    };
  }

  public class PackageInfo {
    public string packageName, versionName;
    // Null when nothing is declared or GET_PERMISSIONS was not asked for.
    public string[] requestedPermissions;
  }

  public class PermissionInfo {
    public const int PROTECTION_NORMAL = 0, PROTECTION_DANGEROUS = 1, PROTECTION_SIGNATURE = 2, PROTECTION_MASK_BASE = 0xf;
    public string name;
    public int protectionLevel;

    // Android's dangerous permissions (API 29).
    internal static readonly string[] dangerous = new[] {
      "READ_CALENDAR", "WRITE_CALENDAR", "CAMERA", "READ_CONTACTS", "WRITE_CONTACTS", "GET_ACCOUNTS",
      "ACCESS_FINE_LOCATION", "ACCESS_COARSE_LOCATION", "ACCESS_BACKGROUND_LOCATION", "ACCESS_MEDIA_LOCATION", "RECORD_AUDIO",
      "READ_PHONE_STATE", "READ_PHONE_NUMBERS", "CALL_PHONE", "ANSWER_PHONE_CALLS", "READ_CALL_LOG", "WRITE_CALL_LOG",
      "ADD_VOICEMAIL", "USE_SIP", "PROCESS_OUTGOING_CALLS", "BODY_SENSORS", "ACTIVITY_RECOGNITION", "SEND_SMS", "RECEIVE_SMS",
      "READ_SMS", "RECEIVE_WAP_PUSH", "RECEIVE_MMS", "READ_EXTERNAL_STORAGE", "WRITE_EXTERNAL_STORAGE"
    }.Select(p => "android.permission." + p).ToArray();
  }
}

namespace Android.android.content.res {
  public class Resources {
    public Configuration getConfiguration() => new() {
      screenLayout = Configuration.SCREENLAYOUT_LONG_NO | (Device.isTablet ? Configuration.SCREENLAYOUT_SIZE_LARGE : Configuration.SCREENLAYOUT_SIZE_NORMAL)
    };
  }

  public class Configuration {
    public const int SCREENLAYOUT_SIZE_MASK = 0x0f, SCREENLAYOUT_SIZE_SMALL = 1, SCREENLAYOUT_SIZE_NORMAL = 2,
      SCREENLAYOUT_SIZE_LARGE = 3, SCREENLAYOUT_SIZE_XLARGE = 4, SCREENLAYOUT_LONG_NO = 0x10;
    public int screenLayout;
  }
}
