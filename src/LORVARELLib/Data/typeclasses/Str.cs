using System;
using System.Globalization;

namespace com.beltelor.LORVARELLib.Data.typeclasses {
  // A value that knows its own string form (for URLs, logs and the like).
  public interface IStr {
    string asString();
  }

  // The string form of values of type A.
  public interface Str<in A> {
    string asString(A a);
  }

  public static class Str {
    public class LambdaStr<A> : Str<A> {
      readonly Fn<A, string> f;
      public LambdaStr(Fn<A, string> f) { this.f = f; }
      public string asString(A a) => f(a);
    }

    public static Str<A> a<A>(Fn<A, string> f) => new LambdaStr<A>(f);
    public static Str<A> lambda<A>(Fn<A, string> f) => new LambdaStr<A>(f);

    public static string s(this string s) => s;
    public static string s(this bool b) => b ? "true" : "false";
    public static string s(this int i) => i.ToString(CultureInfo.InvariantCulture);
    public static string s(this long l) => l.ToString(CultureInfo.InvariantCulture);
    public static string s<A>(this A a) where A : IStr => a.asString();
    public static string s<A>(this A a, Str<A> str) => str.asString(a);
  }
}
