/*
 * Chooses a package check by platform. On Android it wraps the current activity's PackageManager
 * and treats an AndroidJavaException from getPackageInfo as "not installed"; elsewhere every query
 * answers false. The property builds a new checker on each read, so nothing is cached between
 * calls.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.android.content.pm;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Platform {
  public interface IPlatformPackageManager {
    bool hasAppInstalled(string bundleIdentifier);
  }

  public static class PlatformPackageManager {
    public static IPlatformPackageManager packageManager =>
      Application.platform == RuntimePlatform.Android
        ? new AndroidPackageManager(AndroidActivity.current.packageManager)
        : (IPlatformPackageManager) new NoAppsPackageManager();
  }

  // Asks Android's PackageManager: a package that it has no info about is not installed.
  class AndroidPackageManager : IPlatformPackageManager {
    readonly PackageManager packageManager;

    public AndroidPackageManager(PackageManager packageManager) { this.packageManager = packageManager; }

    public bool hasAppInstalled(string bundleIdentifier) {
      try {
        // Flags 0 requests no extra info; only whether the call throws matters.
        packageManager.getPackageInfo(bundleIdentifier, 0);
        return true;
      }
      catch (AndroidJavaException) { return false; }
    }
  }

  // Off a device nothing is installed.
  class NoAppsPackageManager : IPlatformPackageManager {
    public bool hasAppInstalled(string bundleIdentifier) => false;
  }
}
