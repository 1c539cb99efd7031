/*
 * Types for a controller that picks ads from several networks: enums for waterfall progress, ad
 * presence and fetch report states, a per-network state view, and the controller interface.
 * Callers observe hasAd, take an ad with retrieveAd, and can inspect timestamps of the last
 * retrieved and consumed ads plus per-network debug states.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Smooth.Collections;
using Smooth.Pools;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public enum AdWaterfallState : byte { Initial, Ongoing, Consumed }

  public enum HasAd : byte { HasAd, NoAd }

  public enum AdFetchReportState : byte { Start, Delayed, Done, Fail, NoFill, AdExpired, IllegalStateSwitch }

  /// <summary>
  /// Reports one fetch state for one network.
  /// </summary>
  public delegate void AdFetchReport(AdNetwork network, AdFetchReportState state);

  public interface IAdNetworkState<A> {
    Option<A> value { get; }
    bool finished { get; }
  }

  public interface IAdWaterfallController<A> {
    IRxVal<bool> hasAd { get; }
    Option<Tpl<AdNetwork, DateTime>> lastRetrievedAd { get; }
    Option<Tpl<AdNetwork, DateTime>> lastConsumedAd { get; }
    /// <summary>
    /// None means no ad could be handed out.
    /// </summary>
    Option<AdWaterfallController<A>.Ad> retrieveAd();
    DebugState<A> debugState();
    IReadOnlyDictionary<AdNetwork, IAdNetworkState<A>> debugAdNetStates { get; }
  }
}
