/*
 * Holds the clients and settings an analytics stack needs: the GA, Firebase and Flurry clients,
 * the crunchy parameters and the analytics settings. Every field is read-only and set once in the
 * constructor.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using JetBrains.Annotations;
using flurry = com.beltelor.ObroVia.FlurryAnalytics.com.flurry.android;

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsDependencies {
    [NotNull] public readonly IGAClient gaClient;
    [NotNull] public readonly IFirebaseAnalytics firebaseAnalytics;
    [NotNull] public readonly flurry.IFlurryAgent flurry;
    /// <summary>
    /// The only dependency annotated as possibly null, so consumers must handle its absence.
    /// </summary>
    [CanBeNull] public readonly CrunchyParams crunchy;
    [NotNull] public readonly LORVARELAnalyticsSettings settings;

    public LORVARELAnalyticsDependencies(
      [NotNull] IGAClient gaClient, 
      [NotNull] IFirebaseAnalytics firebaseAnalytics, 
      [NotNull] flurry.IFlurryAgent flurry, 
      [CanBeNull] CrunchyParams crunchy,
      [NotNull] LORVARELAnalyticsSettings settings
    ) {
      this.gaClient = gaClient; this.firebaseAnalytics = firebaseAnalytics; 
      this.flurry = flurry; this.crunchy = crunchy;
      this.settings = settings;
    }
  }
}
