/*
 * Detaches the target from its parent when fired. Optionally destroys the target's GameObject
 * together with this component, because a detached target no longer goes away with its former
 * hierarchy.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class CodeEventSetNullParent : CodeEvent, IMB_OnDestroy {
    [SerializeField] private Transform target;
    [SerializeField] private bool destroyTargetWhenThisGetsDestroyed;

    public override void onEvent() => target.parent = null;

    public void OnDestroy() {
      if(destroyTargetWhenThisGetsDestroyed && target) Destroy(target.gameObject);
    }
  }
}
