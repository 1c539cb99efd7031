/*
 * Once start is called, fires code events and a UnityEvent on a schedule until stop is called or a
 * non-looping pass ends. Each interval is waited out in turn before one firing, and the sequence
 * repeats while loop is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Extensions;
using Assets.modules.code_events.Events;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventRepeatedly : MonoBehaviour {
    [FormerlySerializedAs("onInterval")][SerializeField] private UnityEvent unityEvent = null;
    [SerializeField] [NotNull] [AdvancedInspector.CreateDerived] private CodeEvent[] codeEvent = CodeEvent.empty;
    [SerializeField] private float[] intervals = {1};
    [SerializeField] private bool loop = true;
    private WaitForSeconds[] cachedIntervals;

    public void start() {
      // The WaitForSeconds objects are built once, on the first start, and reused. Later edits to
      // intervals are not picked up.
      if(cachedIntervals == null) cachedIntervals = intervals.map(f => new WaitForSeconds(f));
      if(cachedIntervals.Length == 0) { Debug.LogError(string.Format("{0} must contain at least one element", nameof(cachedIntervals))); return; }

      // Stopping first keeps a second start from running two schedules at once. It also stops any
      // other coroutine on this component.
      stop();
      StartCoroutine(run());
    }

    public void stop() => StopAllCoroutines();

    private IEnumerator run() {
      while(true) {
        foreach(var wait in cachedIntervals) {
          yield return wait;
          // With intervals {1, 2} and looping, firings happen at 1, 3, 4 and 6 seconds, and so on.
          codeEvent.invoke(); unityEvent.Invoke();
        }
        if(!loop) break;
      }
    }
  }
}
