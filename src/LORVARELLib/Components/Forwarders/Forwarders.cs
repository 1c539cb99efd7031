/*
 * Expose Unity messages as observables: OnWillRenderObject pushes the camera about to render the
 * object, and OnDestroy pushes a Unit when the object is destroyed.
 */
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.Forwarders {
  public class OnWillRenderObjectForwarder : MonoBehaviour {
    readonly Subject<Camera> subject = new Subject<Camera>();
    public IObservable<Camera> onEvent => subject;

    void OnWillRenderObject() => subject.push(Camera.current);
  }

  public class OnDestroyForwarder : MonoBehaviour {
    readonly Subject<Unit> subject = new Subject<Unit>();
    public IObservable<Unit> onEvent => subject;

    void OnDestroy() => subject.push(Unit.instance);
  }

}
