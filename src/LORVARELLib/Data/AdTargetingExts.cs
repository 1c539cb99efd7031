using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  // The Java-side values of the ad targeting data, for the ad networks' Android bridges.
  public static class AdTargetingExts {
    // "male" or "female".
    public static string toJava(this Gender gender) => Gender_.str.asString(gender);

    // The age in years.
    public static int toJava(this Age age) => age.value.toIntClamped();

    // A java.lang.String, or null when unknown.
    public static string toJava(this Option<Gender> gender) => gender.map(g => g.toJava()).getOrNull();

    // A java.lang.Integer, or null when unknown.
    public static Integer toJava(this Option<Age> age) => age.map(a => new Integer(a.toJava())).getOrNull();
  }
}
