using System;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.fns {
  // com.beltelor.tlplib.fns.Act1: a Java callback of one argument. It runs on the thread that Java calls it on.
  public class Act1<A> : AndroidJavaProxy {
    readonly Act<A> act;

    public Act1(Act<A> act) : base("com.beltelor.tlplib.fns.Act1") { this.act = act; }

    [UsedImplicitly] void run(A a) => act(a);
  }
}
