using System;
namespace com.beltelor.LORVARELLib.Functional {
  public static class F {
    public static A[] emptyArray<A>() => EmptyArray<A>.instance;
    public static LazyVal<A> lazy<A>(Fn<A> f) => new LazyVal<A>(f);

    static class EmptyArray<A> { public static readonly A[] instance = new A[0]; }
  }

  public struct Unit {
    public static readonly Unit instance = new Unit();
    public override string ToString() => "Unit";
  }

  public class LazyVal<A> {
    Fn<A> initializer;
    A obj;

    public LazyVal(Fn<A> initializer) { this.initializer = initializer; }

    public bool isCompleted => initializer == null;

    public A strict { get {
      if (initializer != null) {
        obj = initializer();
        initializer = null;
      }
      return obj;
    } }
  }
}
