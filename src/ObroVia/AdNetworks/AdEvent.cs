/*
 * Defines three ad events and an extension giving each a lowercase string name.
 */
using System;

namespace com.beltelor.ObroVia.AdNetworks {
  public enum AdEvent {
    Shown,
    Clicked,
    Closed
  }

  public static class AdEvent_ {
    public static string asStr(this AdEvent evt) {
      switch (evt) {
        case AdEvent.Shown:
          return "shown";
        case AdEvent.Clicked:
          return "clicked";
        case AdEvent.Closed:
          return "closed";
        default:
          // Reached only for out-of-range casts such as (AdEvent)5.
          throw new ArgumentOutOfRangeException(nameof(evt), evt, null);
      }
    }
  }
}
