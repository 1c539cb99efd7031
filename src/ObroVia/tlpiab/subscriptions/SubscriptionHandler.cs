/*
 * Picks a subscription-handler factory for the running platform and defines the state model that
 * subscription handlers share. The factory option is filled only on Android when the build's IAP
 * store is Google Play; otherwise it is None. SubscriptionHandlerBase keeps a private reactive
 * state cell. Subclasses change it through updateState, which also sets a flag once state from a
 * server arrives. State is a three-way union of no info, not subscribed, or a subscription date,
 * and stateRW serializes it case by case.
 */
using System;
using System.Collections.Generic;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.tlpiab.subscriptions.android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

#pragma warning disable 1591

namespace com.beltelor.ObroVia.tlpiab.subscriptions {
  public static class SubscriptionHandler {
    /// <summary>
    /// Evaluated once during static initialization. Both checks must pass: on Android with a
    /// different store kind, the value is None, so callers must handle a missing factory.
    /// </summary>
    public static readonly Option<SubscriptionHandler.Factory> factory = 
      Application.platform == RuntimePlatform.Android 
      && GeneratedBuildInfo.iapStore.exists(_ => _.storeKind == Purchases.IAP.StoreKind.GooglePlay) 
        ? new SubscriptionHandler.Factory(SubscriptionHandlerAndroid.a).some() 
        : Option<SubscriptionHandler.Factory>.None;

    /// <summary>
    /// Every platform handler constructor is supplied through this signature, so the factory option
    /// can hold any of them.
    /// </summary>
    public delegate ISubscriptionHandler Factory(
      IAPStateProvider iab, string uniqueId, ICollection<SubscriptionIAP> iaps, LORVARELAnalytics analytics
    );
  }

  abstract partial class SubscriptionHandlerBase : ISubscriptionHandler {
    /// <summary>
    /// Writable only inside this class; subclasses read it through state and write it through
    /// updateState, which keeps contactedServerThisSession in step.
    /// </summary>
    readonly IRxRef<State> _state;
    protected IRxVal<State> state => _state;
    protected readonly IRxVal<bool> purchasedFromIab;
    public IRxVal<bool> subscriptionActive { get; }
    public abstract IRxVal<bool> contactingServer { get; }
    /// <summary>
    /// The shown code only ever sets this to true and never back to false, so it stays set for the
    /// rest of the session.
    /// </summary>
    readonly IRxRef<bool> contactedServerThisSession;

    /// <summary>
    /// The state is stored first and the flag is set after. A later change back to noInfo does not
    /// clear the flag.
    /// </summary>
    protected void updateState(State newState) {
      _state.value = newState;

      // We only count the data received if state changes to something that is
      // from a server.
      if (newState.contactedWithServer) contactedServerThisSession.value = true;
    }

    public abstract Future<Option<bool>> checkIfSubscribed();

    /// <summary>
    /// A payload-free marker, so every instance equals every other and all share one constant hash.
    /// </summary>
    protected struct StateNoInfo : IEquatable<StateNoInfo> {
      public bool Equals(StateNoInfo other) => true;

      public override bool Equals(object obj) {
        return ReferenceEquals(null, obj) == false && obj is StateNoInfo && Equals((StateNoInfo) obj);
      }

      public override int GetHashCode() => 783245;
      public static bool operator ==(StateNoInfo left, StateNoInfo right) => left.Equals(right);
      public static bool operator !=(StateNoInfo left, StateNoInfo right) => !left.Equals(right);
    }

    /// <summary>
    /// Same unit pattern as StateNoInfo, with its own constant hash.
    /// </summary>
    protected struct StateNotSubscribed : IEquatable<StateNotSubscribed> {
      public bool Equals(StateNotSubscribed other) => true;

      public override bool Equals(object obj) => 
        ReferenceEquals(null, obj) == false 
        && obj is StateNotSubscribed 
        && Equals((StateNotSubscribed) obj);

      public override int GetHashCode() => 91235;
      public static bool operator ==(StateNotSubscribed left, StateNotSubscribed right) => left.Equals(right);
      public static bool operator !=(StateNotSubscribed left, StateNotSubscribed right) => !left.Equals(right);
    }

    /// <summary>
    /// Two dates are equal only when their DateTime values are equal.
    /// </summary>
    protected struct StateHasDate : IEquatable<StateHasDate> {
      public readonly DateTime date;
      public StateHasDate(DateTime date) { this.date = date; }
      /// <summary>
      /// Compared against local DateTime.Now on each read, so a stored date from yesterday reads
      /// false even though the state itself never changed.
      /// </summary>
      public bool valid => date > DateTime.Now;

      public bool Equals(StateHasDate other) => date.Equals(other.date);

      public override bool Equals(object obj) => 
        ReferenceEquals(null, obj) == false 
        && obj is StateHasDate 
        && Equals((StateHasDate) obj);

      public override int GetHashCode() => date.GetHashCode();
      public static bool operator ==(StateHasDate left, StateHasDate right) => left.Equals(right);
      public static bool operator !=(StateHasDate left, StateHasDate right) => !left.Equals(right);
    }

    /// <summary>
    /// Equality and hashing delegate to the wrapped OneOf, so two States are equal when they hold
    /// the same case with an equal payload.
    /// </summary>
    protected struct State : IEquatable<State> {
      public readonly OneOf<StateNoInfo, StateNotSubscribed, StateHasDate> s;

      public bool Equals(State other) => s.Equals(other.s);

      public override bool Equals(object obj) {
        return ReferenceEquals(null, obj) == false && obj is State && Equals((State) obj);
      }

      public override int GetHashCode() => s.GetHashCode();

      public static bool operator ==(State left, State right) {
        return left.Equals(right);
      }

      public static bool operator !=(State left, State right) {
        return !left.Equals(right);
      }

      public State(OneOf<StateNoInfo, StateNotSubscribed, StateHasDate> s) { this.s = s; }
      public static State hasDate(DateTime date) => 
        new State(new OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>(new StateHasDate(date)));

      /// <summary>
      /// Cases B and C are NotSubscribed and HasDate, so only NoInfo counts as not having heard
      /// from a server.
      /// </summary>
      public bool contactedWithServer => s.isB || s.isC;

      /// <summary>
      /// Shared instances for the two payload-free cases; hasDate builds the third case.
      /// </summary>
      public static readonly State noInfo = 
        new State(new OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>(new StateNoInfo()));
      public static readonly State notSubscribed = 
        new State(new OneOf<StateNoInfo, StateNotSubscribed, StateHasDate>(new StateNotSubscribed()));
    }

    /// <summary>
    /// Cases are listed in the same A, B, C order as the OneOf. The two unit cases write no
    /// payload, and HasDate is written as its DateTime alone. The outer map wraps the decoded union
    /// back into a State.
    /// </summary>
    static readonly ISerializedRW<State> stateRW = 
      SerializedRW
        .oneOf(
          SerializedRW.unitType<StateNoInfo>(), 
          SerializedRW.unitType<StateNotSubscribed>(), 
          SerializedRW
            .dateTime
            .map(
              date => new StateHasDate(date).some(),
              _ => _.date
            )
        )
        .map(
          oneOf => new State(oneOf).some(),
          _ => _.s
        );
  }
}
