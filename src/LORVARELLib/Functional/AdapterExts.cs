using System;

namespace com.beltelor.LORVARELLib.Functional {
  public static partial class F {
    // Throws e; usable where a value of type A is expected.
    public static A throws<A>(Exception e) => throw e;
  }
}
