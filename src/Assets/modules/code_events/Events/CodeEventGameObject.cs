/*
 * Abstract event variant that receives a GameObject when fired. Its shared empty array is the
 * default for serialized lists of these events.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  public abstract class CodeEventGameObject : CodeEventBase {
    public static CodeEventGameObject[] empty = new CodeEventGameObject[0];
    
    // Called when event is triggered
    public abstract void onEvent(GameObject go);
  }
}
