/*
 * Declares logging of one FirebaseEvent, leaving the sending to implementers.
 */
namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics {
  // com.google.firebase.analytics.FirebaseAnalytics
  public interface IFirebaseAnalytics {
    void logEvent(FirebaseEvent evt);
  }
}
