// Stand-in for Unity's engine: UnityEvent and the uGUI components (no layout or drawing), for running the SDK off-device.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
  public delegate void UnityAction();

  [Serializable]
  public class UnityEvent {
    /// <summary>
    /// This stub keeps only runtime listeners, whereas Unity also invokes persistent ones set in
    /// the Inspector.
    /// </summary>
    [NonSerialized] readonly List<UnityAction> m_Calls = new();
    public void AddListener(UnityAction call) => m_Calls.Add(call);
    public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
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
    [SerializeField] float m_FillAmount = 1f;
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
  }

  public class Text : MaskableGraphic {
    [SerializeField] string m_Text = "";
    public virtual string text { get => m_Text; set => m_Text = value; }
  }

  public class Button : Behaviour, IPointerClickHandler {
    [Serializable] public class ButtonClickedEvent : UnityEvent {}
    [SerializeField] ButtonClickedEvent m_OnClick = new();
    public ButtonClickedEvent onClick => m_OnClick;

    public virtual void OnPointerClick(PointerEventData eventData) {
      // Unlike Unity's Button, there is no interactable check.
      if (eventData.button != PointerEventData.InputButton.Left || !isActiveAndEnabled) return;
      m_OnClick.Invoke();
    }
  }
}
