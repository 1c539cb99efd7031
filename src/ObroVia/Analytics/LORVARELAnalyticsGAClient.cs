/*
 * Wraps a GA client so that on Android its calls carry the install referrer as the default
 * referrer; on other platforms, or without an install referrer, every call goes to the given
 * client unchanged. The referrer is computed once in a static field and shared by every instance.
 */
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

#pragma warning disable 1591

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsGAClient : IGAClient {
    /// <summary>
    /// Empty off Android; on Android it holds the install referrer parsed from its query string,
    /// when one exists.
    /// </summary>
    public static readonly Option<GAReferrer> referrer =
      (Application.platform == RuntimePlatform.Android).opt(F.unit)
      // This must be a function or it will break. For some reason, the enclosing static class
      // is initialized before AndroidJavaClass is ready.
      .flatMap(_ => AndroidActivity.installReferrer).map(GAReferrer.fromQueryString);

    protected IGAClient client { get; }

    public LORVARELAnalyticsGAClient(IGAClient client) {
      // Runs at most once, replacing the wrapped client with one that applies the referrer.
      foreach (var referrer in referrer) {
        if (Log.d.isDebug())
          Log.d.debug($"Wrapping analytics into default referrer: {referrer}");
        client = GAClient.withDefaultReferrer(client, referrer);
      }
      this.client = client;
    }

    public void Event(GAEvent data) { client.Event(data); }
    public void AppView(GAAppView data) { client.AppView(data); }
    public void Item(GAItem data) { client.Item(data); }
    public void Timing(GATiming data) { client.Timing(data); }
  }
}
