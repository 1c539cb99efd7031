/*
 * A string URL with path joining by /. The slashes at the join are trimmed and one is put back, so
 * Url("a/") / "/b" gives "a/b", while + joins the two strings as they are.
 */
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELLib.Data {
  [System.Serializable]
  public struct Url : IStr {
    public readonly string url;

    public Url(string url) { this.url = url; }

    // Appends a path part, with one '/' between the two.
    public static Url operator /(Url url, string part) =>
      new Url(url.url.TrimEnd('/') + "/" + part.TrimStart('/'));

    public static Url operator +(Url a, Url b) => new Url(a.url + b.url);
    public static explicit operator string(Url url) => url.url;

    public string asString() => url;
    public override string ToString() => $"Url({url})";
  }
}
