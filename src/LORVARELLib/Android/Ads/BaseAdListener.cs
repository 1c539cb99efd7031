using com.beltelor.LORVARELLib.Concurrent;
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // A Java ad listener. Each callback raises its event on Unity's main thread; the event is read when it runs there,
  // so only those listening then get it.
  public abstract class BaseAdListener : AndroidJavaProxy {
    protected BaseAdListener(string javaInterface) : base(javaInterface) {
      // The calls are queued from Java's threads: the behaviour that runs them is made now, on the main thread.
      _ = ASync.behaviour;
    }

    protected void invoke(Fn<Action> evt) => ASync.OnMainThread(() => evt()?.Invoke());
    protected void invoke<A>(Fn<Act<A>> evt, A a) => ASync.OnMainThread(() => evt()?.Invoke(a));
    protected void invoke<A, B>(Fn<Act<A, B>> evt, A a, B b) => ASync.OnMainThread(() => evt()?.Invoke(a, b));
  }
}
