// Stand-in for Google Play services' com.google.android.gms.ads.identifier.AdvertisingIdClient, answering from Device.
using Android.android.content;

namespace Android.com.google.android.gms.ads.identifier {
  public class AdvertisingIdClient {
    /// <summary>
    /// Answers on any thread; Google's client throws on the main thread.
    /// </summary>
    public static Info getAdvertisingIdInfo(Context context) => new(Device.advertisingId, Device.limitAdTrackingEnabled);

    // AdvertisingIdClient$Info
    public class Info {
      readonly string id;
      readonly bool limitAdTracking;
      public Info(string id, bool limitAdTracking) { this.id = id; this.limitAdTracking = limitAdTracking; }
      public string getId() => id;
      public bool isLimitAdTrackingEnabled() => limitAdTracking;
    }
  }
}
