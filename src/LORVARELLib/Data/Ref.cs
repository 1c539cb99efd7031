namespace com.beltelor.LORVARELLib.Data {
  // A value that can be read and written.
  public interface Ref<A> : Val<A> {
    new A value { get; set; }
  }

  // A plain mutable cell.
  public static class Ref {
    class Simple<A> : Ref<A> {
      public A value { get; set; }
      public Simple(A value) { this.value = value; }
      public override string ToString() => $"Ref({value})";
    }

    public static Ref<A> a<A>(A value) => new Simple<A>(value);
  }
}
