/*
 * Runs its code events and then its UnityEvent once, in Start. When neither is set, it logs a
 * warning that names the game object and does nothing else.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Exts;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using AdvancedInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class UnityEventOnStart : MonoBehaviour, IMB_Start
  {
    [FormerlySerializedAs("runOnStart")]
    [SerializeField] UnityEvent unityEvent;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvent = CodeEvent.empty;

    public void Start()
    {
      if (unityEvent == null && !codeEvent.isSet()) {
        if (Log.d.isWarn()) Log.d.warn($"{nameof(UnityEventOnStart)} events are not set on game object '{name}'!");
        return;
      }

      // Code events run before the UnityEvent, and a null UnityEvent is skipped.
      codeEvent.invoke();
      unityEvent?.Invoke();
    }
  }
}
