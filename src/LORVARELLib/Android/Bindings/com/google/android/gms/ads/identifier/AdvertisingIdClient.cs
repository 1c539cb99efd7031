using System;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.android.gms.ads.identifier {
  // com.google.android.gms.ads.identifier.AdvertisingIdClient; blocks, so not on the UI thread.
  public static class AdvertisingIdClient {
    public static AdvertisingIdClientInfo getAdvertisingIdInfo(Context context) {
      using (var klass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient"))
        return new AdvertisingIdClientInfo(klass.csjo("getAdvertisingIdInfo", context.java));
    }
  }

  // com.google.android.gms.ads.identifier.AdvertisingIdClient$Info
  public class AdvertisingIdClientInfo : Binding {
    public AdvertisingIdClientInfo(AndroidJavaObject java) : base(java) {}

    // Google allows the id only where the user has not limited ad tracking.
    [Obsolete] public string id => java.Call<string>("getId");
    public bool limitAdTrackingEnabled => java.Call<bool>("isLimitAdTrackingEnabled");
  }
}
