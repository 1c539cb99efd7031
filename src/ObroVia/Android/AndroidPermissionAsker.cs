/*
 * Picks one shared IAndroidPermissionAsker when the class is first initialized: the real asker on
 * Android, otherwise a no-op implementation that logs the request at debug level and completes at
 * once.
 */
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Android {
  public static class AndroidPermissionAsker {
    public static readonly IAndroidPermissionAsker instance;

    static AndroidPermissionAsker() {
      // The platform is checked once, in the static constructor, so the choice stays fixed after
      // that.
      instance = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android
        ? ((IAndroidPermissionAsker) new AndroidPermissionAskerReal())
        : new NoOpAndroidPermissionAsker();
    }
  }

  internal class NoOpAndroidPermissionAsker : IAndroidPermissionAsker {

    public Future<Unit> askForDangerousPermissions(
      string bundleIdentifier, AndroidPermissionAskerExplanations explanations
    ) {
      if (Log.d.isDebug()) Log.d.debug(
        $"{nameof(NoOpAndroidPermissionAsker)}#{nameof(askForDangerousPermissions)}(" + 
        $"{nameof(bundleIdentifier)}={bundleIdentifier}, {nameof(explanations)}={explanations})"
      );
      // Returns an already completed, successful future, so callers waiting on the permission
      // request continue immediately.
      return Future.successful(F.unit);
    }
  }
}
