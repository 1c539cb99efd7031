/*
 * Chains a subsystem onto another one: the new subsystem uses the parent's tryInit as its source.
 * Each attempt on the child first tries the parent, and the parent's result feeds mapFunc.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Init {
  public static class IDelayedInitSubsystemExts {
    public static IDelayedInitSubsystem<B> map<A, B>(
      this IDelayedInitSubsystem<A> obj, string nameOfNewSubsystem, Fn<A, Option<B>> mapFunc
    ) => new DelayedInitSubsystem<A, B>(
      obj.tryInit, mapFunc,
      $"{obj.name}MappedTo{nameOfNewSubsystem}",
      obj.log, obj.analytics
    );
  }
}
