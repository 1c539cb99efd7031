namespace com.beltelor.ObroVia.tlpiab.subscriptions {
  // Where the subscription server answers; builds for testing point it at their own server.
  public static class SubscriptionServerSettings {
    public static string url = "https://subscriptions-server.example/";
  }
}
