/*
 * Turns fetched config JSON into a typed value in two timed steps, parsing the text and then
 * reading it with the given parser, and reports which step failed.
 */
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.ObroVia.Configuration {
  public static class LORVARELConfigCreator {
    public static Either<ApplyError, A> apply<A>(
      ConfigJsonWithURL cfgJson, Config.Parser<A> parser, ITiming timing
    ) {
      // Each step opens and closes its own timing scope, so the two durations are recorded
      // separately.
      timing.openScope($"json_to_{nameof(IConfig)}");
      var config_ = Config.parseJson(cfgJson.json);
      timing.closeScope();

      // The parser runs only when the JSON parsed; a parse failure becomes ConfigParsingError, a
      // read failure becomes ConfigReadingError carrying the parsed config.
      return config_
        .mapLeft(err => (ApplyError) new ConfigParsingError(err))
        .flatMapRight(cfg => {
          timing.openScope($"{nameof(IConfig)}_to_{typeof(A).Name}");
          var r = cfg.eitherAs(parser);
          timing.closeScope();
          return r.mapLeft(err => (ApplyError) new ConfigReadingError(cfg, err));
        });
    }
  }
}
