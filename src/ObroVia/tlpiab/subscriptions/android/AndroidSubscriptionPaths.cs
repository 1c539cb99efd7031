/*
 * Builds dot-prefixed file paths in the device's public Downloads directory for subscription
 * tokens and data, keyed by unique id.
 */
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Android.Bindings.android.os;
using com.beltelor.LORVARELLib.Filesystem;

namespace com.beltelor.ObroVia.tlpiab.subscriptions.android {
  public static class AndroidSubscriptionPaths {
    /// <summary>
    /// Resolved once, when the class is first used.
    /// </summary>
    static readonly PathStr sharedDirectory = 
      PathStr.a(Environment.getExternalStoragePublicDirectoryDownloads().getPath());

    public static PathStr tokenFilePath(SubscriptionIAP iap) => 
      sharedDirectory / $".ValsaViaGamesData_sub_token_{iap.uniqueId}.data";

    public static PathStr subscriptionDataPath(string uniqueId) => 
      sharedDirectory / $".ValsaViaGamesData_sub_data_{uniqueId}.data";
  }
}
