/*
 * Declares the Twine facade, whose shared instance is a variant that only logs, and a holder for
 * the Twine token.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using Nullable = System.Nullable;

namespace com.beltelor.ObroVia.data_monetization.twine {
  public static class Twine {
    public static readonly ITwine instance = new TwineNoOp();
  }

  class TwineNoOp : ITwine {
    /// <summary>
    /// All eight parameters, including the optional profile values, are ignored; only a debug line
    /// is written.
    /// </summary>
    public void init(
      bool enableTestMode, string tag, string token,
      Option<int> birthYear, Option<Gender> gender, Option<string> emailOpt,
      Option<bool> wifiOnly, Option<int> signalQueueSize
    ) {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(TwineNoOp)}#{nameof(init)}");
    }

    public void deactivate() {
      if (Log.d.isDebug()) Log.d.debug($"{nameof(TwineNoOp)}#{nameof(deactivate)}");
    }
  }

  public class TwineBakedData {
    public readonly string token;
    public TwineBakedData(string token) {
      this.token = token;
    }
  }
}
