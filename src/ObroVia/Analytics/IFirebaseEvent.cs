using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  /// <summary>
  /// Nothing in this interface enforces the limits listed on firebaseParams. Each parameter value
  /// is exactly one of string, long or double, never a mix.
  /// </summary>
  public interface IFirebaseEvent : INamedAnalyticsEvent {
    /**
      <summary>
      - Maximum of 25 parameters can be associated with an event type but you can include additional<br/>
      non-canonical parameters by using setUserProperty.<br/>
      - Parameter keys must be alphanumeric and can include underscores (“_”)<br/>
      but must start with an alphabetic character. Parameter keys are case-sensitive.<br/>
      - Parameter values can be up to 100 characters long.<br/>
      - Event names must be no more than 40 characters long may not use the "firebase_" prefix<br/>
      and must start with an alphabetic character.<br/>
      - Event names are case-sensitive.<br/>
      - A maximum of 25 unique event names are supported per app.<br/>
      - Number values are rounded to 15 decimal places.
      </summary>
      <see cref="https://firebase.google.com/docs/reference/unity/class/firebase/analytics/firebase-analytics#logevent"/>
    */
    IDictionary<string, OneOf<string, long, double>> firebaseParams();
  }
}
