using System;
using System.Globalization;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class AdapterExts {
    // A one-element array.
    public static A[] a<A>(this A a) => new[] { a };

    // Runs f on the value and gives the value back.
    public static A tap<A>(this A a, Act<A> f) {
      f(a);
      return a;
    }

    // `x.cast<A>().to<B>()` casts x to B.
    public static CastBuilder<A> cast<A>(this A a) => new CastBuilder<A>(a);

    public static Either<string, int> parseInt(this string s) =>
      int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
        ? new Either<string, int>(i)
        : new Either<string, int>($"Can't parse '{s}' as int");
  }

  public struct CastBuilder<A> {
    readonly A a;

    public CastBuilder(A a) { this.a = a; }

    public B to<B>() => (B) (object) a;
  }
}
