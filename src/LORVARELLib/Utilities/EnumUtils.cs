/*
 * Lists enum T's values in Enum.GetValues order; a non-enum struct throws.
 */
using System;
using System.Linq;

namespace com.beltelor.LORVARELLib.Utilities {
  public static class EnumUtils {
    public static T[] GetValues<T>() where T : struct => Enum.GetValues(typeof(T)).Cast<T>().ToArray();
  }
}
