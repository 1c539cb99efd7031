using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.ObroVia.FallbackAds.views {
  /// <summary>
  /// All three serialized fields must be set in the prefab; Awake dereferences the canvas directly.
  /// </summary>
  public abstract class FallbackAdView : MonoBehaviour, IMB_Awake {
    [SerializeField, NotNull] private Canvas _canvas;
    public Canvas canvas { get { return _canvas; } }

    [SerializeField, NotNull] private UIClickForwarder _downloadGameButton;
    public UIClickForwarder downloadGameButton { get { return _downloadGameButton; } }

    [SerializeField, NotNull] private RawImage _image;
    public RawImage image { get { return _image; } }

    public void Awake() {
      /** There's no need to create new FallbackView instance for each new Ad Controller
        * because we can reuse one. **/
      canvas.gameObject.SetActive(false);
      // The canvas survives scene loads, so the one cloned view can be reused. It starts hidden.
      DontDestroyOnLoad(canvas.gameObject);
    }
  }
}
