using System;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class MapValExts {
    // Passes the value to the function: `a.mapVal(f)` is `f(a)`, for chaining.
    public static B mapVal<A, B>(this A a, Fn<A, B> mapper) => mapper(a);
  }
}
