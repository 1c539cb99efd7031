// Stand-in for Android's android.telephony.TelephonyManager and android.location (LocationManager, Location, Geocoder, Address), answering from Device.
using System.Linq;
using Android.android.content;
using Android.java.util;
using UnityEngine;

namespace Android.android.telephony {
  public class TelephonyManager {
    public const int PHONE_TYPE_NONE = 0;
    public string getSimCountryIso() => Device.simCountryIso;
    public string getNetworkCountryIso() => Device.networkCountryIso;
    public int getPhoneType() => Device.phoneType;
  }
}

namespace Android.android.location {
  public class LocationManager {

    // Needs a location permission, as on Android; every provider knows Device.lastKnownLocation.
    public Location getLastKnownLocation(string provider) {
      if (!new[] { "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION" }.Any(Device.grantedPermissions.Contains))
        throw new AndroidJavaException($"java.lang.SecurityException: \"{provider}\" location provider requires ACCESS_COARSE_LOCATION or ACCESS_FINE_LOCATION permission.");
      return Device.lastKnownLocation is var (lat, lon, _) ? new Location { latitude = lat, longitude = lon } : null;
    }
  }

  public class Location {
    internal double latitude, longitude;
    public double getLatitude() => latitude;
    public double getLongitude() => longitude;
  }

  public class Geocoder {
    public Geocoder(Context context) {}

    // The one place the device knows is its last known location.
    public ArrayList getFromLocation(double latitude, double longitude, int maxResults) {
      // This stub never checks the range of the coordinates, so an out-of-range latitude or
      // longitude just finds nothing; Android's Geocoder throws IllegalArgumentException for a
      // latitude outside -90 to 90 or a longitude outside -180 to 180.
      var found = new ArrayList();
      if (maxResults > 0 && Device.lastKnownLocation is var (lat, lon, country) && lat == latitude && lon == longitude && country != null)
        found.add(new Address(country));
      return found;
    }
  }

  public class Address {
    readonly string countryCode;
    public Address(string countryCode) { this.countryCode = countryCode; }
    public string getCountryCode() => countryCode;
  }
}
