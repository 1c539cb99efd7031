/*
 * Asks for Android dangerous permissions for a bundle, with explanations, completing a Future of
 * Unit.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Android {
  public interface IAndroidPermissionAsker {
    Future<Unit> askForDangerousPermissions(string bundleIdentifier, AndroidPermissionAskerExplanations explanations);
  }
}
