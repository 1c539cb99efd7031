/*
 * Converts unsigned ints to int, capping at int.MaxValue.
 */
namespace com.beltelor.LORVARELLib.Extensions {
  public static class UIntExts {
    // Past int.MaxValue, int.MaxValue.
    public static int toIntClamped(this uint a) => a > int.MaxValue ? int.MaxValue : (int) a;
  }
}
