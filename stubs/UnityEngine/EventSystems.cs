// Stand-in for Unity's engine: the EventSystem, pointer event data and ExecuteEvents dispatch, for running the SDK off-device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems {
  public interface IEventSystemHandler {}
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
  public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

  public class BaseEventData {
    public BaseEventData(EventSystem eventSystem) {}
  }

  public class PointerEventData : BaseEventData {
    /// <summary>
    /// Only the left button exists here; Unity also has Right and Middle.
    /// </summary>
    public enum InputButton { Left }
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) {}
    public Vector2 position { get; set; }
    public InputButton button { get; set; }
  }

  public class EventSystem : MonoBehaviour {
    public static EventSystem current { get; set; }
    internal override void onEnabled() => current = this;
    internal override void onDisabled() { if (ReferenceEquals(current, this)) current = null; }

    // The raycast targets under the point, topmost first: canvases by sorting order, then the last drawn in each canvas.
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
      raycastResults.Clear();
      // Hits are found by walking every enabled canvas directly, with no raycaster components
      // involved, unlike Unity, which asks each active raycaster.
      foreach (var canvas in EngineHost.components.OfType<Canvas>().Where(c => c.isActiveAndEnabled).OrderByDescending(c => c.sortingOrder))
        foreach (var g in canvas.GetComponentsInChildren<UI.Graphic>().Reverse()) {
          if (!g.raycastTarget || !g.isActiveAndEnabled || g.GetComponentInParent<Canvas>() != canvas) continue;
          if (RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, eventData.position, canvas.worldCamera, out var local)
              && g.rectTransform.rect.Contains(local))
            raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }
    }
  }

  /// <summary>
  /// Carries only the hit object; Unity's result also holds the raycaster, distance, depth, sorting
  /// data and screen position.
  /// </summary>
  public struct RaycastResult {
    public GameObject gameObject { get; set; }
  }

  public static class ExecuteEvents {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

    public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(d as PointerEventData);
    public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(d as PointerEventData);
    public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(d as PointerEventData);
    public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(d as PointerEventData);
    public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(d as PointerEventData);

    static List<T> handlers<T>(GameObject target) where T : IEventSystemHandler {
      var list = new List<T>();
      if (target == null || !target.activeInHierarchy) return list;
      foreach (var c in target.GetComponents<Component>())
        if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled)) list.Add(h);
      return list;
    }

    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
      var list = handlers<T>(target);
      foreach (var h in list) {
        try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
      }
      return list.Count > 0;
    }

    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
      for (var t = root != null ? root.transform : null; t != null; t = t.parent)
        if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
      return null;
    }
  }
}
