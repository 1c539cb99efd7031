/*
 * Code event that broadcasts itself on a static subject common to all instances; listeners read
 * duration from it to time the camera's return after a chase.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Reactive; 
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.modules.camera_chase {
  [AddComponentMenu("")]
  public class CameraResetChaseEvent : CodeEvent {
    [SerializeField, FormerlySerializedAs("duration")]
    float _duration;
    
    [PublicAPI]
    public static IObservable<CameraResetChaseEvent> onEvent_ => eventSubject;

    public override void onEvent() {
      eventSubject.push(this);
    }

    public float duration => _duration;

    static readonly ISubject<CameraResetChaseEvent> eventSubject = new Subject<CameraResetChaseEvent>();
  }
}
