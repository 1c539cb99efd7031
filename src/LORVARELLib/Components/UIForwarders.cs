/*
 * Bridge pointer events to observables: a click pushes a Unit, and a drag pushes movement counted
 * in whole tickDistance steps.
 */
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.beltelor.LORVARELLib.Components {
  public class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> subject = new Subject<Unit>();
    public IObservable<Unit> onClick => subject;

    public void OnPointerClick(PointerEventData eventData) => subject.push(Unit.instance);
  }

  // Turns a drag over the object into ticks: one for each tickDistance the pointer slid.
  public class SlideTickerForwarder : MonoBehaviour, IBeginDragHandler, IDragHandler {
    [SerializeField] float tickDistance = 50;

    readonly Subject<Vector2Int> subject = new Subject<Vector2Int>();
    public IObservable<Vector2Int> onSlideTick => subject;

    Vector2 lastTick;

    public void OnBeginDrag(PointerEventData eventData) => lastTick = eventData.position;

    public void OnDrag(PointerEventData eventData) {
      // Worked case: with tickDistance 50, a drag start at (0,0) and the pointer at (120,-30),
      // delta is (2.4,-0.6); the int cast truncates toward zero, so ticks are (2,0).
      var delta = (eventData.position - lastTick) / tickDistance;
      var ticks = new Vector2Int((int) delta.x, (int) delta.y);
      if (ticks.x == 0 && ticks.y == 0) return;
      // Moves the anchor by whole ticks only, so the leftover 20 pixels count toward the next
      // tick.
      lastTick += new Vector2(ticks.x, ticks.y) * tickDistance;
      subject.push(ticks);
    }
  }
}
