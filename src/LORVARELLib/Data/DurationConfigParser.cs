using com.beltelor.LORVARELLib.Configuration;

namespace com.beltelor.LORVARELLib.Data {
  public static class DurationConfigParser {
    // A duration in a config is a whole number of milliseconds.
    static readonly Config.Parser<Duration> parser = Config.intParser.map(millis => new Duration(millis));

    extension(Duration) {
      public static Config.Parser<Duration> configParser => parser;
    }
  }
}
