/*
 * Keeps a static registry of enabled components grouped by their string ID. Other code can fetch
 * every live instance that shares an ID and call triggerEvents on each one, which runs that
 * instance's serialized code events.
 */
using System.Collections.Generic;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class ReferenceEvent : MonoBehaviour, IMB_OnEnable, IMB_OnDisable {
    [SerializeField] string ID;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;

    /// <summary>
    /// Shared by all instances. OnEnable adds to it and OnDisable removes from it, so a set holds
    /// only the components that are currently enabled under that ID.
    /// </summary>
    static readonly Dictionary<string, HashSet<ReferenceEvent>> enabled = new Dictionary<string, HashSet<ReferenceEvent>>();

    /// <summary>
    /// Supplies a new empty set when an ID has none yet, so callers never receive null.
    /// </summary>
    public static HashSet<ReferenceEvent> eventsByID(string ID) => enabled.getOrUpdate(ID, () => new HashSet<ReferenceEvent>());

    public void OnEnable() => eventsByID(ID).Add(this);

    public void OnDisable() => eventsByID(ID).Remove(this);

    public void triggerEvents() => codeEvents.invoke();
  }
}
