using System;
using System.Linq;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.ObroVia {
  public static class ObroViaAnalytics {
    /// <summary>
    /// Five minutes.
    /// </summary>
    public static readonly Duration DEFAULT_KEEP_ALIVE = 300.seconds();

    /// <summary>
    /// An empty string means no id has been made yet.
    /// </summary>
    static readonly PrefVal<string> clientIdPref = PrefVal.player.custom("ObroViaAnalytics_clientId", "", SerializedRW.str);

    // Made once for this install and kept by the device.
    public static readonly string clientId = initClientId();

    // The A/B segment of this install, 0 to 99, from its client id, so it stays the same between runs.
    public static readonly Val<int> segment = RxVal.cached(
      (int) (BitConverter.ToUInt32(clientId.calculate(CryptoHash.Kind.MD5).bytes.ToArray(), 0) % 100)
    );

    static string initClientId() {
      // The GUID is stored on first use, so later runs return the same id.
      if (clientIdPref.value == "") clientIdPref.value = Guid.NewGuid().ToString();
      return clientIdPref.value;
    }
  }
}
