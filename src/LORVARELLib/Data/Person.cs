/*
 * Gender and Age values with their string forms: Gender_.str gives "male" or "female", and Age
 * prints its number of years.
 */
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELLib.Data {
  public enum Gender : byte { Male, Female }

  public static class Gender_ {
    public static readonly Str<Gender> str = Str.a<Gender>(g => g == Gender.Male ? "male" : "female");
  }

  // Age of the player in years.
  public struct Age : IStr {
    public readonly uint value;

    public Age(uint value) { this.value = value; }

    public string asString() => value.ToString();
    public override string ToString() => $"Age({value})";
  }
}
