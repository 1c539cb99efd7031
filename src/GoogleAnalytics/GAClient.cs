/*
 * Wraps an IGAClient so that every hit kind is forwarded unchanged when it already carries a
 * referrer, and with the default referrer otherwise. A hit's own referrer always wins over the
 * default.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  public static class GAClient {
    // Gives every hit that has no referrer of its own the given one.
    public static IGAClient withDefaultReferrer(IGAClient client, GAReferrer referrer) =>
      new DefaultReferrerClient(client, referrer);

    /// <summary>
    /// The type is private, so callers reach it only through withDefaultReferrer, as a plain
    /// IGAClient.
    /// </summary>
    class DefaultReferrerClient : IGAClient {
      readonly IGAClient client;
      readonly GAReferrer referrer;

      public DefaultReferrerClient(IGAClient client, GAReferrer referrer) {
        this.client = client;
        this.referrer = referrer;
      }

      public void Event(GAEvent data) =>
        client.Event(data.referrer.isSome ? data : data.withReferrer(referrer));
      public void AppView(GAAppView data) =>
        client.AppView(data.referrer.isSome ? data : data.withReferrer(referrer));
      public void Item(GAItem data) =>
        client.Item(data.referrer.isSome ? data : data.withReferrer(referrer));
      public void Timing(GATiming data) =>
        client.Timing(data.referrer.isSome ? data : data.withReferrer(referrer));
    }
  }
}
