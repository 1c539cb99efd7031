// Not an SDK's API: the base of the ad SDK stand-ins' host objects, which answer on the engine stand-in's frames.
using System;
using System.Collections;
using UnityEngine;

public abstract class AdSdkFake : MonoBehaviour {
  // After the delay (at least the next frame), each step on a frame of its own; null steps are left out.
  internal void run(float delay, params Action[] steps) => StartCoroutine(running(delay, steps));
  internal static IEnumerator running(float delay, Action[] steps) {
    var until = Time.realtimeSinceStartup + delay;
    do yield return null; while (Time.realtimeSinceStartup < until);
    foreach (var step in steps) {
      if (step == null) continue;
      try { step(); } catch (Exception e) { Debug.LogException(e); }
      yield return null;
    }
  }
}
