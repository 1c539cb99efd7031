/*
 * Finds every ReferenceEvent registered under the configured ID and triggers each one. When there
 * are no matches, it logs a warning if warnings are enabled and returns.
 */
using JetBrains.Annotations;
using Logger = com.beltelor.LORVARELLib.Logger.Log;
using Smooth.Collections;
using Smooth.Pools;
using UnityEngine;
using com.beltelor.LORVARELLib.Logger;
using Assets.modules.code_events.Triggers;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class DoReferenceEvent : CodeEvent {
    [SerializeField] private string ID;

    public override void onEvent() {
      var events = ReferenceEvent.eventsByID(ID);
      if(events.Count == 0) { if (Logger.d.isWarn()) Logger.d.warn($"Could not find any events with ID [{ID}]"); return; }
      // Copies the matches into a pooled list before triggering, so the loop runs over a snapshot
      // that later changes to the returned collection cannot disturb. The list goes back to the
      // pool afterwards.
      var evts = ListPool<ReferenceEvent>.Instance.Borrow();
      evts.AddRange(events);
      foreach(var evt in evts) evt.triggerEvents();
      ListPool<ReferenceEvent>.Instance.Release(evts);
    }
  }
}
