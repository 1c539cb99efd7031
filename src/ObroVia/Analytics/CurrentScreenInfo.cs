/*
 * Holds the name of the current screen and optional extra data about it, with a ToString that
 * prints both fields by name.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public struct CurrentScreenInfo {
    public readonly string name;
    public readonly Option<string> additionalData;

    public CurrentScreenInfo(string name, Option<string> additionalData) {
      this.name = name;
      this.additionalData = additionalData;
    }

    public override string ToString() =>
      $"{nameof(CurrentScreenInfo)}[" +
      $"{nameof(name)}: {name}, " +
      $"{nameof(additionalData)}: {additionalData}" +
      "]";
  }
}
