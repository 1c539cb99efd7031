// Stand-in for Unity's engine: coroutines and yield instructions, for running the SDK off-device.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class YieldInstruction {}
  public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float m_Seconds;
    public WaitForSeconds(float seconds) => m_Seconds = seconds;
  }
  public sealed class WaitForFixedUpdate : YieldInstruction {}
  public sealed class WaitForEndOfFrame : YieldInstruction {}

  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() {}
  }

  public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour m_Owner;
    internal readonly Stack<IEnumerator> m_Stack = new();
    internal object m_Wait;
    internal int m_Kind;
    internal long m_Stamp;
    internal double m_Until;
    internal bool m_Done;
    internal Coroutine() {}
  }

  // The scheduler: each coroutine waits in one phase of the frame (Update, fixed step, end of frame) or on another coroutine.
  static class Coroutines {
    const int OnUpdate = 0, OnFixed = 1, OnEnd = 2, OnCoroutine = 3;
    static readonly List<Coroutine> s_Running = new();
    static long s_FixedSteps, s_EndPasses;

    internal static void clear() { s_Running.Clear(); s_FixedSteps = s_EndPasses = 0; }

    internal static Coroutine start(MonoBehaviour owner, IEnumerator routine) {
      if (routine == null) throw new NullReferenceException("no routine to start");
      if (!owner.gameObject.activeInHierarchy) {
        Debug.LogError($"{owner.name} is inactive: it cannot start a coroutine", owner);
        return null;
      }
      var c = new Coroutine { m_Owner = owner };
      c.m_Stack.Push(routine);
      s_Running.Add(c);
      step(c);
      return c;
    }

    internal static void stop(MonoBehaviour owner, Func<Coroutine, bool> match) {
      foreach (var c in s_Running.ToArray()) if (ReferenceEquals(c.m_Owner, owner) && !c.m_Done && match(c)) c.m_Done = true;
    }

    static void step(Coroutine c) {
      while (!c.m_Done) {
        var e = c.m_Stack.Peek();
        bool more;
        try { more = e.MoveNext(); }
        catch (Exception ex) { Debug.LogException(ex, c.m_Owner); finish(c); return; }
        if (c.m_Done) return;
        if (!more) {
          c.m_Stack.Pop();
          if (c.m_Stack.Count == 0) { finish(c); return; }
          continue;
        }
        var y = e.Current;
        if (y is IEnumerator sub) { c.m_Stack.Push(sub); continue; }
        c.m_Wait = y;
        if (y is Coroutine other) {
          if (other.m_Done) continue;
          c.m_Kind = OnCoroutine;
          return;
        }
        c.m_Kind = y is WaitForFixedUpdate ? OnFixed : y is WaitForEndOfFrame ? OnEnd : OnUpdate;
        c.m_Stamp = c.m_Kind == OnFixed ? s_FixedSteps : c.m_Kind == OnEnd ? s_EndPasses : Time.frameCount;
        if (y is WaitForSeconds w) c.m_Until = Time.now + w.m_Seconds;
        return;
      }
    }

    static void finish(Coroutine c) {
      c.m_Done = true;
      foreach (var w in s_Running.ToArray()) if (!w.m_Done && w.m_Kind == OnCoroutine && ReferenceEquals(w.m_Wait, c)) step(w);
    }

    static void pass(int kind, Func<Coroutine, bool> ready) {
      foreach (var c in s_Running.ToArray()) if (!c.m_Done && c.m_Kind == kind && ready(c)) step(c);
      s_Running.RemoveAll(c => c.m_Done);
    }

    internal static void updatePass() {
      pass(OnCoroutine, c => ((Coroutine)c.m_Wait).m_Done);
      pass(OnUpdate, c => Time.frameCount > c.m_Stamp && (c.m_Wait is not WaitForSeconds || Time.s_Time >= c.m_Until));
    }
    internal static void fixedPass() { s_FixedSteps++; pass(OnFixed, c => s_FixedSteps > c.m_Stamp); }
    internal static void endOfFramePass() { s_EndPasses++; pass(OnEnd, c => s_EndPasses > c.m_Stamp); }
  }
}
