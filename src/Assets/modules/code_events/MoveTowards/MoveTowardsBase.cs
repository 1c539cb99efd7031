/*
 * Moves the object every frame from OnEnable until disabled or until it is within offset of the
 * target, then fires onFinish once. Subclasses supply each step through run, which gets this
 * frame's delta and the time elapsed before it. Subclasses move the transform t cached in Awake,
 * so Awake must run before the first frame's step.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.MoveTowards {
  /// <summary>
  /// Moves towards a target every frame and triggers events when it gets close enough.
  /// </summary>
  public abstract class MoveTowardsBase : MonoBehaviour, IMB_OnEnable, IMB_OnDisable, IMB_Awake, IMB_OnValidate {
    [SerializeField] [NotNull] [FormerlySerializedAs("target")] private Transform _target;
    [Help(HelpType.Info, "Distance from the target to stop and trigger events")]
    [SerializeField] private float offset;
    [SerializeField] [NotNull] [CreateDerived] private CodeEvent[] onFinish = CodeEvent.empty;

    protected Transform t;
    private IDisposable movement = Subscription.empty;

    protected Transform target => _target;

    protected abstract void run(float deltaTime, float elapsedTime);

    public void Awake() => t = transform;

    public void OnEnable() {
      var elapsedTime = 0f;
      // Each enable restarts elapsedTime at 0. The callback returns false once finished and true
      // to keep going.
      movement = ASync.EveryFrame(this, () => {
        var deltaTime = Time.deltaTime;
        run(deltaTime, elapsedTime);
        elapsedTime += deltaTime;
        // Compares squared distances to avoid a square root. The 0.0001 term means a zero offset
        // still finishes within 0.01 units. An offset of 0.5 finishes within about 0.5001 units.
        if ((t.position - target.position).sqrMagnitude <= 0.0001f + offset * offset) {
          onFinish.invoke();
          return false;
        }
        return true;
      });
    }

    /// <summary>
    /// Disposing the subscription ends the per-frame callback, so the next enable starts a fresh
    /// movement.
    /// </summary>
    public void OnDisable() => movement.Dispose();

    /// <summary>
    /// Clamps negative offsets to zero, since squaring would otherwise treat -0.5 like 0.5.
    /// </summary>
    public void OnValidate() => offset = Math.Max(offset, 0f);
  }
}
