#if !NET_4_6
using System;
using com.beltelor.ObroVia.Data;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.Services {
  [PublicAPI]
  public static class ITLPGeocoderExts {
    static readonly PrefVal<Option<string>> countryCodeOverride = PrefVal.player.create(
      "ITLPGeocoderExts_countryCodeOverride", Option<string>.None,
      PrefValRW.opt(SerializedRW.str)
    );

    static ITLPGeocoderExts() {
      DConsole.instance.onShow += dc => {
        var reg = dc.registrarFor(nameof(ITLPGeocoderExts));
        Act<string> register = code =>
            reg.register(code, () => countryCodeOverride.value = code.some());

        reg.register("reset", () => countryCodeOverride.value = F.none<string>());
        register("us");
        register("in");
        register("br");
        register("uk");
        register("ru");

        reg.register("current", () => countryCodeOverride.value);
      };
    }

    public static Future<Option<GeocodeResult>> geocode(this ITLPGeocoder geocoder) {
      return countryCodeOverride.value.fold(
        () => geocoder.androidCountryCode, 
        country => Future.successful(country.some())
      ).map(codeOpt => codeOpt.map(code => new GeocodeResult(code)));
    }
  }
}
#endif
