using System.Linq;
using System.Threading;
using com.beltelor.LORVARELLib.Android.Bindings.android.location;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib {
  public static class LORVARELBridge {
    // The country of the device's last known location, by the Android geocoder. None when there is no location or
    // no country at it; Left when Android throws (no location permission, no geocoder service).
    // The geocoder blocks on the network, so it runs on a thread of its own and the answer comes on the main thread.
    public static Future<Either<ErrorMsg, Option<string>>> countryCodeFromLastKnownLocation { get {
      var future = Future<Either<ErrorMsg, Option<string>>>.async(out var promise);
      // The answer is queued from that thread: the behaviour that runs it is made now, on the main thread.
      _ = ASync.behaviour;
      new Thread(() => {
        // A thread that calls into Java must attach to the VM first, and it detaches in the
        // finally before it ends, even when a call throws.
        AndroidJNI.AttachCurrentThread();
        try {
          var activity = AndroidActivity.current;
          using (var locationManager = activity.locationManager) {
            var code = locationManager.lastKnownLocation.flatMap(location => {
              // Both Java objects are disposed once the country code is read, releasing their
              // references on this thread.
              using (location) using (var geocoder = new Geocoder(activity))
                return geocoder.getFromLocation(location.latitude, location.longitude, 1)
                  .Select(address => { using (address) return address.countryCode; }).FirstOrDefault();
            });
            // The promise is completed only on the main thread, both here and on failure.
            ASync.OnMainThread(() => promise.complete(new Either<ErrorMsg, Option<string>>(code)));
          }
        }
        catch (AndroidJavaException e) {
          ASync.OnMainThread(() => promise.complete(new Either<ErrorMsg, Option<string>>(new ErrorMsg(e.Message))));
        }
        finally { AndroidJNI.DetachCurrentThread(); }
      }).Start();
      return future;
    } }
  }
}
