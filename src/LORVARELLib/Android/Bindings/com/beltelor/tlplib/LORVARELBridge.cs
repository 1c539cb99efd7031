using System.Linq;
using com.beltelor.LORVARELLib.Android.Bindings.android.location;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib {
  public static class LORVARELBridge {
    // The country of the device's last known location, by the Android geocoder. None when there is no location or
    // no country at it; Left when Android throws (no location permission, no geocoder service).
    public static Future<Either<ErrorMsg, Option<string>>> countryCodeFromLastKnownLocation { get {
      var future = Future<Either<ErrorMsg, Option<string>>>.async(out var promise);
      try {
        var activity = AndroidActivity.current;
        promise.complete(new Either<ErrorMsg, Option<string>>(
          activity.locationManager.lastKnownLocation.flatMap(location =>
            new Geocoder(activity).getFromLocation(location.latitude, location.longitude, 1)
              .Select(address => address.countryCode).FirstOrDefault()
          )
        ));
      }
      catch (AndroidJavaException e) {
        promise.complete(new Either<ErrorMsg, Option<string>>(new ErrorMsg(e.Message)));
      }
      return future;
    } }
  }
}
