/*
 * Applies a stored log level at start. Every time the debug console shows, it registers one button
 * per level, which sets and stores that level, plus a reset button.
 */
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.ObroVia {
  // The log level a developer picks in the debug console, kept between runs.
  public static class ReadLogLevel {
    /// <summary>
    /// The level is stored as its byte value and mapped back to the enum when read.
    /// </summary>
    public static readonly PrefVal<Option<Log.Level>> level = PrefVal.player.create(
      "ReadLogLevel_level", Option<Log.Level>.None,
      PrefValRW.opt(SerializedRW.mapTry(SerializedRW.byte_, b => (Log.Level) b, l => (byte) l))
    );

    public static void readLogLevel(ILog log) {
      foreach (var l in level.value) log.level = l;
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor(nameof(ReadLogLevel));
        foreach (var l in EnumUtils.GetValues<Log.Level>())
          r.register(l.ToString(), () => {
            level.value = l.some();
            log.level = l;
          });
        // Reset only clears the stored choice: the current log level stays until the next run.
        r.register("reset", () => level.value = Option<Log.Level>.None);
      };
    }
  }
}
