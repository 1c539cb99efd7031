using System.Linq;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Android.Bindings.android.content.pm;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine.Android;

namespace com.beltelor.ObroVia.Android {
  // Asks for the dangerous permissions the app declares but has not been granted: first explains them in a dialog,
  // then asks Android. Completes once every permission got an answer, whatever it was.
  class AndroidPermissionAskerReal : IAndroidPermissionAsker {
    public Future<Unit> askForDangerousPermissions(
      string bundleIdentifier, AndroidPermissionAskerExplanations explanations
    ) {
      var pm = AndroidActivity.current.packageManager;
      // Keeps only permissions that are dangerous and not yet granted.
      var notGranted = pm.getPackageInfo(bundleIdentifier, PackageManager.GET_PERMISSIONS).requestedPermissions
        .Where(p => pm.getPermissionInfo(p, 0).isDangerous && !Permission.HasUserAuthorizedPermission(p))
        .ToArray();
      // Nothing to ask: completes at once and shows no dialog.
      if (notGranted.Length == 0) return Future.successful(F.unit);

      var future = Future<Unit>.async(out var promise);
      // The answers are queued from Android's threads: the behaviour that runs them is made now, on the main thread.
      _ = ASync.behaviour;
      void request() {
        // One count per permission. Every kind of answer counts it down, and the count is only
        // touched on the main thread, so the future completes exactly once, at zero.
        var unanswered = notGranted.Length;
        var callbacks = new PermissionCallbacks();
        void answered(string _) => ASync.OnMainThread(() => { if (--unanswered == 0) promise.complete(F.unit); });
        callbacks.PermissionGranted += answered;
        callbacks.PermissionDenied += answered;
        callbacks.PermissionDeniedAndDontAskAgain += answered;
        Permission.RequestUserPermissions(notGranted, callbacks);
      }
      // With no dialog content, permissions are requested straight away. Otherwise the dialog
      // shows on the UI thread, and it cannot be cancelled, so the only way out is OK, which
      // queues the request on the main thread.
      explanations.dialogContent(notGranted).voidFold(request, content => AndroidActivity.runOnUI(() =>
        new AlertDialog.Builder(AndroidActivity.current)
          .setTitle(explanations.dialogTitle)
          .setMessage(content)
          .setPositiveButton(explanations.dialogOkButtonText, () => ASync.OnMainThread(request))
          .setCancelable(false)
          .create().show()
      ));
      return future;
    }
  }
}
