/*
 * Each subscriber gets its own looping coroutine started through ASync, which pushes unit once per
 * frame. Disposing the subscription disposes the handle that StartCoroutine returned.
 */
using System;
using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  public static partial class Observable {
    class EveryFrame : IObservable<Unit> {
      public Subscription subscribe(Act<Unit> onEvent) => new Subscription(ASync.StartCoroutine(frames(onEvent)).Dispose);

      static IEnumerator frames(Act<Unit> onEvent) {
        while (true) {
          // The first event comes one frame after subscribing, not at once.
          yield return null;
          onEvent(F.unit);
        }
      }
    }

    // Pushes once a frame for as long as it is subscribed.
    public static readonly IObservable<Unit> everyFrame = new EveryFrame();
  }
}
