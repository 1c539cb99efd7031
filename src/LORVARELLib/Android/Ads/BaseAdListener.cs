using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // A Java ad listener. Each callback raises its event on Unity's main thread; the event is read when it runs there,
  // so only those listening then get it.
  public abstract class BaseAdListener : AndroidJavaProxy {
    protected BaseAdListener(string javaInterface) : base(javaInterface) { MainThread.start(); }

    protected void invoke(Fn<Action> evt) => MainThread.run(() => evt()?.Invoke());
    protected void invoke<A>(Fn<Act<A>> evt, A a) => MainThread.run(() => evt()?.Invoke(a));
    protected void invoke<A, B>(Fn<Act<A, B>> evt, A a, B b) => MainThread.run(() => evt()?.Invoke(a, b));
  }
}
