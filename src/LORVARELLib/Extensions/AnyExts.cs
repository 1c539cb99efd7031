using System;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class AnyExts {
    public static void forSideEffects<A>(this A any) {}

    // A one-element array.
    public static A[] a<A>(this A a) => new[] { a };

    // Runs f on the value and gives the value back.
    public static A tap<A>(this A a, Act<A> f) {
      f(a);
      return a;
    }

    // `x.cast<A>().to<B>()` casts x to B.
    public static CastBuilder<A> cast<A>(this A a) => new CastBuilder<A>(a);
  }

  public struct CastBuilder<A> {
    readonly A a;

    public CastBuilder(A a) { this.a = a; }

    public B to<B>() => (B) (object) a;
  }
}
