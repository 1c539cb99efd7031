/*
 * Picks which ad network's ad to serve by walking an ordered waterfall of entries, and tracks two
 * kinds of state: a waterfall state per entry (Initial, Ongoing or Consumed) and a per-network
 * state in adNetworkStates. The constructor subscribes once to each network's status stream and
 * starts the first fetch. tryStartFetching advances one eligible entry per call, and fetch parks a
 * promise in requestedFetches that onAdStatusChange completes; a timeout marks the network
 * delayed. retrieveAd takes the first ready entry in waterfall order, otherwise the best-priority
 * network holding a value, otherwise the fallback. The consume callback and checkStartFetching
 * then reset the waterfall once every entry is finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using Object = System.Object;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public class AdWaterfallController<A> : IAdWaterfallController<A> {
    /// <summary>
    /// Read-only view over adNetworkStates, created in the constructor, so it always reflects the
    /// live per-network states.
    /// </summary>
    public IReadOnlyDictionary<AdNetwork, IAdNetworkState<A>> debugAdNetStates { get; }
    
    /// <summary>
    /// Per-network state; a missing key means the network is clean (idle, with nothing fetched),
    /// which adNetworkClean and reset rely on.
    /// </summary>
    private readonly Dictionary<AdNetwork, IAdNetworkState<A>> adNetworkStates =
      new Dictionary<AdNetwork, IAdNetworkState<A>>();
    
    private readonly List<AdWaterfallEntry<A>> waterfall;
    private readonly AdWaterfallControllerConfig config;
    private readonly AdFetchReport report;
    private readonly ILog log;
    
    readonly IRxRef<bool> _hasAd = RxRef.a(false);
    public IRxVal<bool> hasAd => _hasAd;
    public Option<Tpl<AdNetwork, DateTime>> lastRetrievedAd { get; private set; }
    public Option<Tpl<AdNetwork, DateTime>> lastConsumedAd { get; private set; }
    
    readonly IDisposableTracker tracker = new DisposableTracker();
    /// <summary>
    /// One pending promise per network whose fetch is waiting for the next status event;
    /// onAdStatusChange removes and completes it.
    /// </summary>
    readonly IDictionary<AdNetwork, Promise<Option<A>>> requestedFetches = 
      new Dictionary<AdNetwork, Promise<Option<A>>>();
    
    readonly ITimeContext timeContext;
    
    readonly Fn<Option<AdWaterfallController<A>.Ad>> fallbackFunc;
    
    /// <summary>
    /// Time since startup of the last reset, compared against config.resetMinPeriod in
    /// checkStartFetching.
    /// </summary>
    Duration lastReset;
    /// <summary>
    /// Set when retrieveAd hands out a network ad; lets the next reset happen immediately instead
    /// of waiting out resetMinPeriod.
    /// </summary>
    bool retrievedAdInCurrentCycle;
    /// <summary>
    /// Guards against scheduling more than one delayed reset timer at a time.
    /// </summary>
    bool resetScheduled;
    
    public AdWaterfallController(
      IEnumerable<AdWaterfallInit<A>> waterfall, 
      AdWaterfallControllerConfig config,
      AdFetchReport report, [NotNull] ILog log,
      Fn<Option<A>> retrieveFallbackAd, ITiming timing,
      ITimeContext timeContext = null
    ) {
      using (timing.frameScope("initial")) {
        // Also reassigns the parameter, so the lastReset line below reads from the defaulted,
        // non-null context.
        this.timeContext = timeContext = timeContext.orDefault();
        this.config = config;
        this.report = report;
        this.log = log;
        fallbackFunc = retrieveFallbackAd.andThen(aOpt => aOpt.map(result =>
          new AdWaterfallController<A>.Ad(AdNetwork.Fallback, result, () => { })));
        debugAdNetStates = adNetworkStates.asReadOnly();
        lastReset = timeContext.passedSinceStartup;
      }

      using (timing.frameScope("waterfall create")) {
        var subscribedNetworks = new HashSet<AdNetwork>();
        // A network may appear in several entries, but the HashSet makes it subscribe only once;
        // subscriptions belong to tracker.
        this.waterfall = waterfall.Select(init => {
          if (subscribedNetworks.Add(init.network))
            init.adStatusChanged.subscribe(tracker, adStatus => onAdStatusChange(init.network, adStatus));
          return new AdWaterfallEntry<A>(init, AdWaterfallState.Initial);
        }).ToList();
      }

      {
        using (timing.frameScope("tryStartFetching"))
          tryStartFetching();
      }
    }

    /// <summary>
    /// Routes a network status event. If a fetch is pending, it simply completes that promise.
    /// Otherwise it handles an unsolicited expiry, ad or failure against the current network state.
    /// </summary>
    void onAdStatusChange(AdNetwork network, IAdStatus<A> adStatus) {
      if (log.isDebug()) log.debug($"{nameof(onAdStatusChange)}({network}): {adStatus}");
      // Because of the return, the pending-fetch path skips all the handling below; an expiry
      // arriving while a fetch is pending is logged as illegal.
      foreach (var promise in requestedFetches.getAndRemove(network)) {
        if (adStatus.isAdExpired()) logIllegalStateSwitch(network, adStatus);
        foreach (var failure in adStatus.asFailure()) report(network, failure.reportState);
        promise.complete(adStatus.gotAdValue());
        return;
      }
      
      // Expiry is only legal while the network holds a ready ad. In that case the state is
      // dropped, the network's Ongoing entries go back to Initial, and fetching is retried.
      if (adStatus.isAdExpired()) {
        if (!adNetworkHasAd(network)) {
          logIllegalStateSwitch(network, adStatus);
        }
        else {
          report(network, AdFetchReportState.AdExpired);
          adNetworkStates.Remove(network);
          changeWaterfallStateConditionally(
            network, AdWaterfallState.Ongoing, AdWaterfallState.Initial
          );
          tryStartFetching();
        }
      }
      else {
        // An ad arriving without a request is reported as Start and then treated as a completed
        // fetch.
        foreach (var value in adStatus.gotAdValue()) {
          report(network, AdFetchReportState.Start);
          onAdFetchCompleted(network, value);
          return;
        }
        foreach (var failure in adStatus.asFailure()) {
          // A failure is expected only when the network is clean or already NoAd; in that case it
          // is just reported.
          if (adNetworkClean(network) || adNetworkNoAd(network)) {
            report(network, AdFetchReportState.Start);
            report(network, failure.reportState);
          }
          else {
            // this should not happen
            logIllegalStateSwitch(network, adStatus);
            // Forces NoAd and reopens the network's Consumed entries, so tryStartFetching can try
            // that network again.
            setAdNetworkState(network, AdNetworkState<A>.NoAd.instance);
            changeWaterfallStateConditionally(
              network, AdWaterfallState.Consumed, AdWaterfallState.Initial
            );
            tryStartFetching();
          }
          return;
        }
        log.error(new ArgumentOutOfRangeException(
          nameof(adStatus), adStatus.ToString(), "Unknown ad state"
        ));
      }
    }

    void logIllegalStateSwitch(AdNetwork network, IAdStatus<A> adStatus) {
      log.error($"Illegal state switch for {network} from [{adNetworkStates.get(network)}] to [{adStatus}]");
      report(network, AdFetchReportState.IllegalStateSwitch);
    }
    
    /// <summary>
    /// Touches only this network's entries that are currently in requiredPreviousState; its other
    /// entries keep their state.
    /// </summary>
    void changeWaterfallStateConditionally(
      AdNetwork network, AdWaterfallState requiredPreviousState, AdWaterfallState changeTo
    ) {
      for (var idx = 0; idx < waterfall.Count; idx++) {
        var entry = waterfall[idx];
        if (entry.network == network && entry.state == requiredPreviousState) {
          entry.state = changeTo;
        }
      }
    }
    
    /// <summary>
    /// Builds the ad to hand out. A network ad marks its network Retrieved, and its consume
    /// callback drops the network state if that state reports isConsuming. The outer wrapper also
    /// records lastConsumedAd. A fallback ad has a no-op consume of its own.
    /// </summary>
    public Option<AdWaterfallController<A>.Ad> retrieveAd() {
      var anyResult = retrieveNormal().orElse(retrieveOutOfOrder).map(t => t.smap((network, value) => {
        if (log.isDebug()) log.debug($"{nameof(retrieveAd)}({network}): {value}");
        retrievedAdInCurrentCycle = true;
        setAdNetworkState(network, AdNetworkState<A>.Retrieved.instance);
        checkStartFetching();
        // Per-ad flag: a second consume call only logs an error, but checkStartFetching still
        // runs.
        var consumed = false;
        return new AdWaterfallController<A>.Ad(network, value, () => {
          if (consumed)
            log.error($"Trying to consume {network} when it already was consumed");
          else {
            if (log.isDebug()) log.debug($"Consumed {network}");
            consumed = true;
            var stateOpt = adNetworkStates.get(network);
            var removeState = stateOpt.map(st => st.isConsuming()).getOrElse(false);
            if (removeState) { adNetworkStates.Remove(network); }
          }
          
          checkStartFetching();
        });
      }));
      // The fallback is queried only when no network ad was found.
      var anyResultWithFallback = anyResult || fallbackFunc();
      var anyResultWithFallbackAndUpdatedState = anyResultWithFallback.map(ad =>
        new AdWaterfallController<A>.Ad(ad.network, ad.value, () => {
          ad.consumed();
          lastConsumedAd = F.some(F.t(ad.network, DateTime.Now));
        })
      );

      foreach (var result in anyResultWithFallbackAndUpdatedState)
        lastRetrievedAd = F.some(F.t(result.network, DateTime.Now));
      
      return anyResultWithFallbackAndUpdatedState;
    }

    /// <summary>
    /// Marks the first ready, not-yet-consumed entry as Consumed and returns its network and value.
    /// </summary>
    Option<Tpl<AdNetwork, A>> retrieveNormal() =>
      readyIdxAndValue.map(t => t.smap((idx, a) => {
        if (log.isDebug()) log.debug($"{nameof(retrieveNormal)}({nameof(idx)}={idx}): {a}");
        var entry = waterfall[idx];
        entry.state = AdWaterfallState.Consumed;
        return F.t(entry.network, a);
      }));

    /// <summary>
    /// Used when no entry in waterfall order is ready. It considers every network whose state holds
    /// a value, ignores the entry consumed flags, and ranks each network by its first waterfall
    /// index. Example: values on networks at indexes 3 and 1 pick index 1. Networks that are not in
    /// the waterfall are skipped.
    /// </summary>
    Option<Tpl<AdNetwork, A>> retrieveOutOfOrder() {
      var minAdOpt = adNetworkStates.collect(kv =>
        kv.Value.value.flatMap(a =>
          waterfall.indexWhere(e => e.network == kv.Key).map(priority =>
            F.t(a, kv.Key, new AdNetworkPriority(priority))
          )
        )
      ).minBy(Comparable.integer, a => a._3.priority);
      if (log.isDebug()) log.debug($"{nameof(retrieveOutOfOrder)}: {minAdOpt}");
      return minAdOpt.map(t => F.t(t._2, t._1));
    }

    /// <summary>
    /// hasAd is true if any network is in the ready state, even one whose entries are consumed.
    /// </summary>
    void recalculateHasAd() => _hasAd.value = adNetworkStates.Values.Any(s => s.isReady());

    /// <summary>
    /// Starts a new cycle. Entries whose network is fetching or consuming are left untouched. All
    /// others return to Initial, and their network state is removed unless it holds a ready ad, so
    /// that ad survives the reset.
    /// </summary>
    void reset() {
      retrievedAdInCurrentCycle = false;
      for (var idx = 0; idx < waterfall.Count; idx++) {
        var entry = waterfall[idx];
        var noChange = adNetworkStates.get(entry.network)
          .exists(a => a.isFetching() || a.isConsuming());
        if (!noChange) {
          entry.state = AdWaterfallState.Initial;
          var keepReady = adNetworkStates.get(entry.network).exists(a => a.isReady());
          if (!keepReady) adNetworkStates.Remove(entry.network);
        }
      }
      lastReset = timeContext.passedSinceStartup;
      recalculateHasAd();
    }

    /// <summary>
    /// Runs only when no network is Started and none is consuming. When shouldReset holds, it
    /// resets either immediately or after the rest of resetMinPeriod. Example: with a 30s period
    /// and 10s passed, and no ad retrieved this cycle, it schedules a re-check in 20s.
    /// </summary>
    void checkStartFetching() {
      if (!hasUndelayedAdsFetching && !waitingForConsume) {
        if (shouldReset) {
          var passed = timeContext.passedSinceStartup - lastReset;
          if (passed >= config.resetMinPeriod || retrievedAdInCurrentCycle) {
            reset();
          }
          else {
            if (!resetScheduled) {
              resetScheduled = true;
              timeContext.after(config.resetMinPeriod - passed, () => {
                resetScheduled = false;
                checkStartFetching();
              }, AdWaterfallController.ACT_RESET);
            }
          }
        }
        // Runs whether or not a reset happened, so any entry that became eligible starts fetching.
        tryStartFetching();
      }
    }

    /// <summary>
    /// notStartedIdx is an Option, so each call advances at most one entry. If that network already
    /// holds a ready ad, the entry becomes Ongoing without a new fetch.
    /// </summary>
    void tryStartFetching() {
      if (log.isDebug()) log.debug($"{nameof(tryStartFetching)} invoked");
      foreach (var notStartedIdx in this.notStartedIdx) {
        var entry = waterfall[notStartedIdx];
        if (log.isDebug()) log.debug($"{nameof(tryStartFetching)}({nameof(notStartedIdx)}={notStartedIdx}): {entry}");
        entry.state = AdWaterfallState.Ongoing;
        if (adNetworkHasAd(entry.network)) {
          recalculateHasAd();
        }
        else {
          setAdNetworkState(entry.network, AdNetworkState<A>.Started.instance);
          if (log.isDebug()) log.debug($"{nameof(tryStartFetching)} "
                                       + $"starting fetching {nameof(entry)}={waterfall[notStartedIdx]},"
                                       + $" state={adNetworkStates[entry.network]}");
          fetch(notStartedIdx, entry.network, entry.init, () => entry.state.ToString());
        }
      }
    }

    /// <summary>
    /// Registers the promise before calling startFetch, so a status event raised during startFetch
    /// can find it.
    /// </summary>
    void fetch(int idx, AdNetwork network, AdWaterfallInit<A> init, Fn<string> stateStr) {
      // An older pending promise for the same network is replaced in the dictionary after this
      // log.
      if (requestedFetches.ContainsKey(network)) {
        log.error($"Trying to fetch [{network}] " +
                  $"when previous fetch of same network was not completed");
      }
      var fetchF = Future<Option<A>>.async(out var promise);
      requestedFetches[network] = promise;
      
      init.startFetch();
      report(network, AdFetchReportState.Start);
      
      fetchF.onComplete(result => {
        if (log.isDebug()) log.debug($"{nameof(tryStartFetching)} {nameof(fetchF)} callback for ({nameof(notStartedIdx)}={idx}), "
                                     + $"{network}, {stateStr()}), {nameof(result)}={result}");
        onAdFetchCompleted(network, result);
        checkStartFetching();
      });
      
      // The timeout only marks the network delayed. If the fetch later completes, onComplete above
      // still stores the result.
      fetchF.timeout(config.adFetchTimeout, timeContext)
        .onFailure(duration => {
          if (log.isDebug()) log.debug($"{nameof(tryStartFetching)} {nameof(fetchF)} callback timeout {duration} for " +
                                       $"({nameof(notStartedIdx)}={idx}), {network}, {stateStr()})");
          setAdNetworkDelayedState(network);
          checkStartFetching();
        });
    }
    
    /// <summary>
    /// None means the network answered with no ad, so its state becomes NoAd.
    /// </summary>
    void onAdFetchCompleted(AdNetwork network, Option<A> result) {
      if (log.isDebug()) log.debug($"{nameof(onAdFetchCompleted)} for {network}: {nameof(result)}[{result}]");
      foreach (var r in result) {
        onAdFetchCompleted(network, r);
        return;
      }
      setAdNetworkState(network, AdNetworkState<A>.NoAd.instance);
    }

    void onAdFetchCompleted(AdNetwork network, A result) {
      if (log.isDebug()) log.debug($"{nameof(onAdFetchCompleted)} for {network}: {nameof(result)}[{result}]");
      // If the network's state already holds a value, a repeated delivery is ignored and not
      // reported as Done.
      if (getReady(network).isNone) {
        report(network, AdFetchReportState.Done);
        setAdNetworkState(network, AdNetworkState.ready(result));
      }
    }
    
    void setAdNetworkDelayedState(AdNetwork network) {
      report(network, AdFetchReportState.Delayed);
      setAdNetworkState(network, AdNetworkState<A>.StartedDelayed.instance);
    }
    
    /// <summary>
    /// Checks the allowed transitions: delayed only from Started, consuming only from ready, and
    /// ready not over ready. Violations are logged, but the new state is still stored, and hasAd is
    /// recalculated every time.
    /// </summary>
    void setAdNetworkState(AdNetwork network, IAdNetworkState<A> state) {
      if (log.isDebug()) log.debug($"{nameof(setAdNetworkState)}, setting {network} state "
                                   + $"from {adNetworkStates.get(network)} "
                                   + $"to {state}");
      var stateOpt = adNetworkStates.get(network);
      if (state.isDelayed()) {
        if (!stateOpt.exists(s => s.isStarted())) illegalStateChange(network, stateOpt, state);
      }
      else if (state.isConsuming()) {
        if (!stateOpt.exists(s => s.isReady())) illegalStateChange(network, stateOpt, state);
      }
      else if (state.isReady()) {
        if (stateOpt.exists(s => s.isReady())) illegalStateChange(network, stateOpt, state);
      }
      adNetworkStates[network] = state;
      recalculateHasAd();
    }

    void illegalStateChange(AdNetwork network, Option<IAdNetworkState<A>> from, IAdNetworkState<A> to) {
      log.error($"illegal state change: {network} from [{from}] to [{to}]");
    }

    /// <summary>
    /// Picks the first entry not flagged consumed whose network is clean or holds a ready ad.
    /// </summary>
    Option<int> notStartedIdx =>
      waterfall.indexWhere(entry => !entry.consumed && (
                              adNetworkClean(entry.network) || 
                              adNetworkHasAd(entry.network))
      );

    Option<int> readyIdx =>
      waterfall.indexWhere(entry => !entry.consumed
        && adNetworkStates.get(entry.network).exists(a => a.isReady())
      );
    
    /// <summary>
    /// Safe to call .get because readyIdx only matches entries whose network state is ready.
    /// </summary>
    Option<Tpl<int, A>> readyIdxAndValue => 
      readyIdx.map(idx => F.t(idx, adNetworkStates[waterfall[idx].network].value.get));
    
    /// <summary>
    /// Returns the value from any state that carries one, not only ready states.
    /// </summary>
    Option<A> getReady(AdNetwork network) {
      var stateOpt = adNetworkStates.get(network);
      return stateOpt.flatMap(s => s.value);
    }

    /// <summary>
    /// True when every entry is either Consumed with its network not consuming, or has a network
    /// that is delayed or has no ad.
    /// </summary>
    bool shouldReset => waterfall.All(e => {
      var stateOpt = adNetworkStates.get(e.network);
      return (e.state == AdWaterfallState.Consumed && !stateOpt.exists(a => a.isConsuming()))
        || stateOpt.exists(a => a.isDelayed() || a.noAd());
    });
    bool hasUndelayedAdsFetching => adNetworkStates.Any(kv => kv.Value.isStarted());
    bool waitingForConsume => adNetworkStates.Any(kv => kv.Value.isConsuming());
    
    bool adNetworkClean(AdNetwork network) => 
      !adNetworkStates.ContainsKey(network);
    
    bool adNetworkHasAd(AdNetwork network) {
      var stateOpt = adNetworkStates.get(network);
      return stateOpt.exists(s => s.isReady());
    }
    bool adNetworkNoAd(AdNetwork network) {
      var stateOpt = adNetworkStates.get(network);
      return stateOpt.exists(s => s.noAd());
    }

    /// <summary>
    /// Ongoing entries show their waterfall state; other entries show the network state.
    /// </summary>
    public DebugState<A> debugState() => new DebugState<A>(
      hasAd.value,
      waterfall.Select(state => F.t(state.network, 
        Either.opt(
          state.state == AdWaterfallState.Ongoing, 
          state.state, 
          // we can be sure it exists if not ongoing
          () => adNetworkStates.a(state.network)
        ),
        HasAd_.asHasAd(getReady(state.network).isSome)
      )).ToImmutableList()
    );

    /// <summary>
    /// Handed out by retrieveAd; consumed() runs the callback supplied at construction.
    /// </summary>
    public class Ad : AdWaterfallController.Ad<A>, AdWaterfallController.Ad, IEquatable<Ad> {
      readonly Action onConsumed;
      public AdNetwork network { get; }
      public A value { get; }

      public Ad(AdNetwork network, A value, Action onConsumed) {
        this.network = network;
        this.value = value;
        this.onConsumed = onConsumed;
      }

      public override string ToString() => $"{nameof(Ad)}({network}, {value})";
      
      public void consumed() => onConsumed();

      /// <summary>
      /// Equality compares network and value only, so two ads with different consume callbacks can
      /// be equal.
      /// </summary>
      public bool Equals(Ad other) {
        if (ReferenceEquals(null, other)) return false;
        if (ReferenceEquals(this, other)) return true;
        return network == other.network && EqualityComparer<A>.Default.Equals(value, other.value);
      }

      public override bool Equals(System.Object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != this.GetType()) return false;
        return Equals((Ad) obj);
      }

      /// <summary>
      /// Combines the network, cast to ushort and scaled by 397, with the value's hash, matching
      /// the fields Equals compares.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          return ((ushort) network * 397) ^ EqualityComparer<A>.Default.GetHashCode(value);
        }
      }

      public static bool operator ==(Ad left, Ad right) => Object.Equals(left, right);
      public static bool operator !=(Ad left, Ad right) => !Object.Equals(left, right);
    }
  }
}
