/*
 * Extension helpers that fire each event in an array in order, treating a null array as nothing to
 * do. isSet reports whether an event array exists and has any entries.
 */
using com.beltelor.LORVARELLib.Extensions;

namespace Assets.modules.code_events.Events {
  public static class CodeEventExts {
    public static void invoke(this CodeEvent[] evts) {
      if (evts == null) return;
      foreach (var evt in evts) evt.onEvent();
    }

    public static void invoke(this CodeEventGameObject[] evts, UnityEngine.GameObject go) {
      if (evts == null) return;
      foreach(var evt in evts) evt.onEvent(go);
    }

    public static bool isSet(this CodeEventBase[] evts) => evts != null && evts.nonEmpty();
  }
}
