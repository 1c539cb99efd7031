/*
 * Describes an event with no parameters for four analytics back ends. GA, Firebase and Flurry see
 * the name dconsole_invoked and Crunchy sees the type dconsole. The Firebase and Flurry calls
 * return shared empty dictionaries that no caller may change.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_DConsoleInvoked : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public string eventName => "dconsole_invoked";

    public GAEvent toGA() => new GAEvent(eventName);
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() => FirebaseEvent.emptyParamsDoNotMutate;
    public IDictionary<string, string> flurryParams() => FlurryEvent.emptyParamsDoNotMutate;

    public CrunchyData crunchy => new CrunchyData("dconsole", CrunchyData.emptyParams);
  }
}
