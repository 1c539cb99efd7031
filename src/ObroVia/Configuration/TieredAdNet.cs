/*
 * Generic holder of exactly eight values of one type in fixed slots _1 to _8. The static helper a
 * builds one from eight arguments, so the type argument is inferred instead of written out.
 */
using com.beltelor.LORVARELLib.Functional;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public class TieredAdNet<A> {
    public readonly A _1, _2, _3, _4, _5, _6, _7, _8;

    public TieredAdNet(A _1, A _2, A _3, A _4, A _5, A _6, A _7, A _8) {
      this._1 = _1;
      this._2 = _2;
      this._3 = _3;
      this._4 = _4;
      this._5 = _5;
      this._6 = _6;
      this._7 = _7;
      this._8 = _8;
    }

    /// <summary>
    /// nameof(TieredAdNet) gives the bare type name, so the text starts with "TieredAdNet[" for any
    /// A.
    /// </summary>
    public override string ToString() =>
      $"{nameof(TieredAdNet)}[" +
        $"{nameof(_1)}: {_1}, " +
        $"{nameof(_2)}: {_2}, " +
        $"{nameof(_3)}: {_3}, " +
        $"{nameof(_4)}: {_4}, " +
        $"{nameof(_5)}: {_5}, " +
        $"{nameof(_6)}: {_6}, " +
        $"{nameof(_7)}: {_7}, " +
        $"{nameof(_8)}: {_8}" +
      "]";
  }

  public static class TieredAdNet {
    public static TieredAdNet<A> a<A>(A _1, A _2, A _3, A _4, A _5, A _6, A _7, A _8) =>
      new TieredAdNet<A>(_1, _2, _3, _4, _5, _6, _7, _8);
  }
}
