using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.location {
  // android.location.LocationManager
  public class LocationManager : Binding {
    /// <summary>
    /// The order sets priority: gps is asked first, then network, then passive.
    /// </summary>
    static readonly string[] PROVIDERS = { "gps", "network", "passive" };

    public LocationManager(AndroidJavaObject java) : base(java) {}

    // Throws AndroidJavaException (SecurityException) without a location permission.
    public Option<Location> getLastKnownLocation(string provider) =>
      java.cjo("getLastKnownLocation", provider).opt().map(jo => new Location(jo));

    // The first that a provider knows.
    public Option<Location> lastKnownLocation { get {
      // Returns the first location found. An exception from any provider ends the search.
      foreach (var provider in PROVIDERS)
        foreach (var location in getLastKnownLocation(provider)) return location.some();
      return Option<Location>.None;
    } }
  }

  // android.location.Location
  public class Location : Binding {
    public Location(AndroidJavaObject java) : base(java) {}

    public double latitude => java.Call<double>("getLatitude");
    public double longitude => java.Call<double>("getLongitude");
  }

  // android.location.Geocoder
  public class Geocoder : Binding {
    public Geocoder(Context context) : base(new AndroidJavaObject("android.location.Geocoder", context.java)) {}

    // Blocks on the network; throws AndroidJavaException (IOException) when the service is not there.
    public List<Address> getFromLocation(double latitude, double longitude, int maxResults) {
      // Disposes the Java list reference. Each Address wraps its own reference from get.
      using (var list = java.cjo("getFromLocation", latitude, longitude, maxResults)) {
        var addresses = new List<Address>();
        // The size is read once before the loop.
        for (int i = 0, size = list.Call<int>("size"); i < size; i++) addresses.Add(new Address(list.cjo("get", i)));
        return addresses;
      }
    }
  }

  // android.location.Address
  public class Address : Binding {
    public Address(AndroidJavaObject java) : base(java) {}

    public Option<string> countryCode {
      // Both null and empty map to None.
      get { var code = java.Call<string>("getCountryCode"); return string.IsNullOrEmpty(code) ? Option<string>.None : code.some(); }
    }
  }
}
