#if !NET_4_6
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.Services {
  [PublicAPI]
  public class LORVARELGeocoderNoOp : ITLPGeocoder {
    public static readonly LORVARELGeocoderNoOp instance = new LORVARELGeocoderNoOp();
    LORVARELGeocoderNoOp() {}

    public Future<Option<string>> androidCountryCode { get; } = Future<Option<string>>.unfulfilled;
  }

  [PublicAPI]
  public class LORVARELGeocoder : ITLPGeocoder {
    public static readonly ITLPGeocoder instance = new LORVARELGeocoder();

    LORVARELGeocoder() {
      androidCountryCode = Application.platform != RuntimePlatform.Android
        ? Future.successful(F.none<string>())
        : AndroidActivity.current.telephonyManager.phoneCountryIso.fold(
          () =>
            LORVARELBridge.countryCodeFromLastKnownLocation.map(_ => _.rightValue.flatten()),
          country => Future.successful(F.some(country))
        );
    }

    public Future<Option<string>> androidCountryCode { get; }
  }
}
#endif
