/*
 * Scene-placed code event that, when fired, pushes itself to a static subject shared by every
 * instance. Listeners then read the transform to chase, the smoothing duration and the camera z
 * (zoom, default -40) from the event.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Reactive; 
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.camera_chase {
  [AddComponentMenu("")]
  public class CameraChaseEvent : CodeEvent {
    [SerializeField, NotNull, FormerlySerializedAs("transformToChase")]
    Transform _transformToChase;

    [SerializeField, FormerlySerializedAs("duration")]
    float _duration;
    
    [SerializeField, FormerlySerializedAs("zoom")]
    float _zoom = -40f;

    [PublicAPI]
    public static IObservable<CameraChaseEvent> onEvent_ => eventSubject;

    public override void onEvent() {
      eventSubject.push(this);
    }

    public Transform transformToChase => _transformToChase;

    public float duration => _duration;

    public float zoom => _zoom;

    static readonly ISubject<CameraChaseEvent> eventSubject = new Subject<CameraChaseEvent>();
  }
}
