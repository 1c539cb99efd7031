using System;

namespace com.beltelor.LORVARELLib.Functional {
  public static class Scope {
    // Runs f in a scope of its own, so its locals don't leak out.
    public static A locally<A>(Fn<A> f) => f();
  }

  public static class FnExts {
    public static Fn<B> andThen<A, B>(this Fn<A> f, Fn<A, B> g) => () => g(f());
  }
}
