/*
 * Reports a named screen. GA receives an app view rather than an event, while Firebase and Flurry
 * get a game_screen_view event with the screen name under the key name.
 */
using System.Collections.Generic;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_ScreenView : IConvertableToGAAppView, IFirebaseEvent, IFlurryEvent {
    public readonly string screenName;
    public string eventName => "game_screen_view";

    public AE_ScreenView(string screenName) {
      this.screenName = screenName;
    }

    public GAAppView toGA() => new GAAppView(screenName);
    
    /// <summary>
    /// Firebase gets the name through Trim.Whitespace, while Flurry gets it unchanged.
    /// </summary>
    public IDictionary<string, OneOf<string,long,double>> firebaseParams() =>
        FirebaseEvent.createEmptyParams().addAnd("name", screenName.firebaseParam(FirebaseEvent.Trim.Whitespace));
    
    public IDictionary<string, string> flurryParams() =>
        FlurryEvent.createEmptyParams().addAnd("name", screenName);

    /// <summary>
    /// A screen called menu prints as AE_ScreenView(menu).
    /// </summary>
    public override string ToString() => $"{nameof(AE_ScreenView)}({screenName})";
  }
}
