using System;

namespace com.beltelor.LORVARELLib.Data {
  // A plain mutable cell.
  public static class Ref {
    class Simple<A> : Ref<A> {
      public A value { get; set; }
      public Simple(A value) { this.value = value; }
      public override string ToString() => $"Ref({value})";
    }

    public static Ref<A> a<A>(A value) => new Simple<A>(value);
  }

  public static class DurationAdapterExts {
    public static Duration millis(this int v) => new Duration(v);
    public static Duration toDuration(this TimeSpan ts) => new Duration((int) ts.TotalMilliseconds);
  }
}
