/*
 * Converts any Firebase-capable event by passing its name and params to FirebaseEvent.a. The
 * result is either a list of strings or the FirebaseEvent.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public static class IConvertableToFirebaseEventExts {
    public static Either<ImmutableList<string>, FirebaseEvent> toFirebase(this IFirebaseEvent evt) =>
      FirebaseEvent.a(evt.eventName, evt.firebaseParams());
  }
}
