/*
 * Abstract event that takes no arguments and is fired through onEvent. The shared empty array is
 * the default for serialized event lists.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public abstract class CodeEvent : CodeEventBase {
    [HideInInspector]
    public static readonly CodeEvent[] empty = new CodeEvent[0];

    // Called when event is triggered
    public abstract void onEvent();
  }
}
