using System;

namespace com.beltelor.LORVARELLib.Functional {
  public static class Scope {
    // Runs f in a scope of its own, so its locals don't leak out.
    public static A locally<A>(Fn<A> f) => f();
  }
}
