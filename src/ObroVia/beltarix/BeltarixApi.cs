/*
 * Provides a no-op IBeltarixApi that reports every feature as available and completes every show
 * call at once with a fixed successful result. It also defines the result types those calls use.
 * BeltarixApi.init ignores its arguments and resolves to None. AdCloseResult can be built from
 * Java maps, falling back to "N/A" and no error when reading them fails. BeltarixTDEvent is an
 * immutable event name with a parameter dictionary.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using AndroidDroid = com.beltelor.LORVARELLib.Android.Droid;

namespace com.beltelor.ObroVia.beltarix {
  public class NoOpBeltarixApi : IBeltarixApi {
    /// <summary>
    /// A cached value fixed at true, matching isVideoAvailable.
    /// </summary>
    public IRxVal<bool> videoAvailable { get; } = RxVal.cached(true);

    /// <summary>
    /// Only showOfferWall pushes to this subject; subscribers see it through onOfferwallResult.
    /// </summary>
    readonly Subject<BeltarixApi.FyberResult> _onOfferwallResult =
      new Subject<BeltarixApi.FyberResult>();

    public bool isVideoAvailable() => true;

    public Future<BeltarixApi.AdCloseResult> showAd() => Future.successful(
      new BeltarixApi.AdCloseResult(BeltarixApi.AdCloseReason.Finished, "test", Option<string>.None)
    );

    public Future<BeltarixApi.AdCloseResult> showVideo() => Future.successful(
      new BeltarixApi.AdCloseResult(BeltarixApi.AdCloseReason.Finished, "test", Option<string>.None)
    );

    public bool isOfferwallAvailable() => true;

    /// <summary>
    /// Pushes the fixed coin result to subscribers before returning the already completed future,
    /// so subscribers are notified synchronously within this call.
    /// </summary>
    public Future<BeltarixApi.FyberResult> showOfferWall() {
      var result = new BeltarixApi.FyberResult(new BeltarixApi.FyberCoins(666));
      _onOfferwallResult.push(result);
      return Future.successful(result);
    }

    public com.beltelor.LORVARELLib.Reactive.IObservable<BeltarixApi.FyberResult> onOfferwallResult => _onOfferwallResult;
  }

  public static class BeltarixApi {
    /// <summary>
    /// Both flags are ignored, and the future is already completed with None.
    /// </summary>
    public static Future<Option<IBeltarixApi>> init(bool isFirstSession, bool isFireTV) =>
      Future.successful(F.none<IBeltarixApi>());

    public struct FyberResult {
      /// <summary>
      /// The coins constructor stores the coins and the error constructor stores the message, each
      /// through Either's implicit conversion.
      /// </summary>
      public readonly Either<string, FyberCoins> value;
      public FyberResult(FyberCoins coins) { value = coins; }
      public FyberResult(string error) { value = error; }
    }
    public struct FyberCoins {
      public readonly int amount;
      public FyberCoins(int amount) { this.amount = amount; }
      public override string ToString() { return $"{nameof(FyberCoins)}({amount})"; }
    }
    public enum AdCloseReason { Finished, Closed, Skipped }
    public struct AdCloseResult : IEquatable<AdCloseResult> {
      public readonly AdCloseReason reason;
      public readonly string adNetwork;
      public readonly Option<string> errorInBetween;

      public AdCloseResult(AdCloseReason reason, AndroidJavaObject map, Option<AndroidJavaObject> errorMap) {
        // Defaults are assigned before the try block so the fields stay "N/A" and None if a Java
        // call throws.
        adNetwork = "N/A";
        errorInBetween = F.none<string>();
        try {
          adNetwork = map.Call<string>("get", "Ad Network");
          // Iterating the Option runs the body only when an error map was supplied.
          foreach (var error in errorMap) {
            errorInBetween = error.Call<string>("get", "Error Msg").nonEmptyOpt();
          }
        }
        catch (Exception e) { Log.d.error(e); }
        // Set after the try block so reason is always assigned, even when reading the maps failed.
        this.reason = reason;
      }

      public AdCloseResult(AdCloseReason reason, string adNetwork, Option<string> errorInBetween) {
        this.reason = reason;
        this.adNetwork = adNetwork;
        this.errorInBetween = errorInBetween;
      }

      public override string ToString() => $"{nameof(AdCloseResult)}(" +
                                           $"reason: {reason}, adNetwork: {adNetwork}, " +
                                           $"errorInBetween: {errorInBetween})";

      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ reason.GetHashCode();
          // Fields are combined in a fixed order with factor 397. A null adNetwork contributes 0.
          hashCode = (hashCode * 397) ^ (adNetwork == null ? 0 : adNetwork.GetHashCode());
          hashCode = (hashCode * 397) ^ errorInBetween.GetHashCode();
          return hashCode;
        }
      }

      /// <summary>
      /// The static string.Equals treats two null network names as equal without throwing.
      /// </summary>
      public bool Equals(AdCloseResult other) =>
        reason.Equals(other.reason) && string.Equals(adNetwork, other.adNetwork) &&
        errorInBetween.Equals(other.errorInBetween);

      public override bool Equals(object obj) {
        if (obj == null) return false; return obj is AdCloseResult && Equals((AdCloseResult) obj);
      }

      public static bool operator ==(AdCloseResult left, AdCloseResult right) =>
        left.Equals(right);

      public static bool operator !=(AdCloseResult left, AdCloseResult right) =>
        !left.Equals(right);
    }
  }

  public class BeltarixTDEvent : IBeltarixTDEvent {
    public BeltarixTDEvent(string eventName, IDictionary<string, string> beltarixParams) {
      this.eventName = eventName;
      this.beltarixParams = beltarixParams;
    }

    public string eventName { get; }
    public IDictionary<string, string> beltarixParams { get; }
  }
}
