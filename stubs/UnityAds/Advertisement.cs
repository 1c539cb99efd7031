// Stand-in for Unity Ads 2.x (UnityEngine.Advertisements): placements that load by themselves once initialized and show on the engine's frame clock.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements {
  public enum PlacementState { Ready, NotAvailable, Disabled, Waiting, NoFill }
  public enum ShowResult { Failed, Skipped, Finished }

  public class ShowOptions {
    public Action<ShowResult> resultCallback { get; set; }
  }

  public static class Advertisement {
    static UnityAdsFake s => UnityAdsFake.session;

    public static void Initialize(string gameId, bool testMode) => s.gameId = gameId;

    // A placement starts loading when first asked about, and again after each show.
    public static PlacementState GetPlacementState(string placementId) {
      if (s.gameId == null) return PlacementState.NotAvailable;
      if (!s.placements.ContainsKey(placementId)) load(placementId);
      return s.placements[placementId];
    }
    public static bool IsReady(string placementId) => GetPlacementState(placementId) == PlacementState.Ready;

    public static void Show(string placementId, ShowOptions showOptions) {
      if (!IsReady(placementId)) {
        s.run(0, () => showOptions?.resultCallback?.Invoke(ShowResult.Failed));
        return;
      }
      var result = UnityAdsFake.userSkips ? ShowResult.Skipped : ShowResult.Finished;
      s.placements[placementId] = PlacementState.Waiting;
      s.run(0, () => showOptions?.resultCallback?.Invoke(result), () => load(placementId));
    }

    static void load(string placementId) {
      s.placements[placementId] = PlacementState.Waiting;
      s.run(UnityAdsFake.loadDelay, () => s.placements[placementId] = UnityAdsFake.noFill ? PlacementState.NoFill : PlacementState.Ready);
    }
  }

  // Not Unity Ads API: the host's side of the stand-in. The settings stay until changed; what the SDK was told and has
  // loaded lives on a hidden object, made on first use, that EngineHost.reset() destroys.
  public sealed class UnityAdsFake : AdSdkFake {
    public static bool noFill;           // placements end in PlacementState.NoFill
    public static float loadDelay = .5f; // seconds on the frame clock a placement waits before it is ready
    public static bool userSkips;        // shows end in ShowResult.Skipped

    static UnityAdsFake s_Session;
    public static UnityAdsFake session { get {
      if (!s_Session) { var go = new GameObject("UnityAds (stand-in)"); DontDestroyOnLoad(go); s_Session = go.AddComponent<UnityAdsFake>(); }
      return s_Session;
    } }

    public string gameId { get; internal set; }
    internal readonly Dictionary<string, PlacementState> placements = new();

  }
}
