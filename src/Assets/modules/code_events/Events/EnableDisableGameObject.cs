/*
 * When the event fires, activates or deactivates the assigned GameObject with SetActive, using the
 * configured flag.
 */
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [AddComponentMenu("")]
  public class EnableDisableGameObject : CodeEvent {
    [SerializeField] private GameObject _gameObject;
    [SerializeField] private bool _enabled;
    public override void onEvent() => _gameObject.SetActive(_enabled);
  }
}
