// Stand-in for Unity's engine: UnityEvent and the uGUI components (no layout or drawing), for running the SDK off-device.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  [Serializable]
  public abstract class UnityEventBase {
    public abstract void RemoveAllListeners();
  }

  [Serializable]
  public class UnityEvent : UnityEventBase {
    [NonSerialized] readonly List<UnityAction> m_Calls = new();
    public void AddListener(UnityAction call) => m_Calls.Add(call);
    public void RemoveListener(UnityAction call) => m_Calls.RemoveAll(c => c == call);
    public override void RemoveAllListeners() => m_Calls.Clear();
    public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
  }

  [Serializable]
  public class UnityEvent<T0> : UnityEventBase {
    [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new();
    public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
    public void RemoveListener(UnityAction<T0> call) => m_Calls.RemoveAll(c => c == call);
    public override void RemoveAllListeners() => m_Calls.Clear();
    public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
  }
}

namespace UnityEngine.UI {
  using UnityEngine.Events;

  [RequireComponent(typeof(RectTransform))]
  public abstract class Graphic : Behaviour {
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] bool m_RaycastTarget = true;
    public virtual Color color { get => m_Color; set => m_Color = value; }
    public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
    public RectTransform rectTransform => transform as RectTransform;
  }

  public abstract class MaskableGraphic : Graphic {}

  public class Image : MaskableGraphic {
    public enum Type { Simple, Sliced, Tiled, Filled }
    [SerializeField] Sprite m_Sprite;
    [SerializeField] Type m_Type;
    [SerializeField] float m_FillAmount = 1f;
    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public Type type { get => m_Type; set => m_Type = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
  }

  public class Text : MaskableGraphic {
    [SerializeField] string m_Text = "";
    [SerializeField] int m_FontSize = 14;
    public virtual string text { get => m_Text; set => m_Text = value; }
    public int fontSize { get => m_FontSize; set => m_FontSize = value; }
  }

  public class Selectable : Behaviour {
    [SerializeField] bool m_Interactable = true;
    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
  }

  public class Button : Selectable, IPointerClickHandler {
    [Serializable] public class ButtonClickedEvent : UnityEvent {}
    [SerializeField] ButtonClickedEvent m_OnClick = new();
    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

    public virtual void OnPointerClick(PointerEventData eventData) {
      if (eventData.button != PointerEventData.InputButton.Left || !isActiveAndEnabled || !interactable) return;
      m_OnClick.Invoke();
    }
  }
}
